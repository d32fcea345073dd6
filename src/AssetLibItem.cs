/// <summary>
/// Base for library items that carry an asset reference in asset.
/// </summary>
public abstract class AssetLibItem : BaseLibItem
{
    public string asset;
}
