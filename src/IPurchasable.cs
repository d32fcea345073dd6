/// <summary>
/// A catalogue item that can be bought: bank and market items.
/// </summary>
public interface IPurchasable
{
}
