/// <summary>
/// Summed currency amounts that Drops fills from currency ids 1, 2 and 3.
/// </summary>
public class CurrencyDrop
{
    public int paw;
    public int crystal;
    public int key;
}
