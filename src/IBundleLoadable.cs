/// <summary>
/// A catalogue item whose art comes in an asset bundle: pets, pet skins and decor.
/// </summary>
public interface IBundleLoadable
{
    string GetAssetName();
    int GetID();
    string GetLink();
    bool IsLocal();
}
