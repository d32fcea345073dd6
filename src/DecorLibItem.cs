/*
 * Decor entry that Init turns into Drops and Price summaries and that serves as an
 * IBundleLoadable, giving its id, asset link and local flag. GetAssetName builds the asset name
 * from the decor's own style or from the style of a linked decor stored in UserData.
 */
using System;
[Serializable]
public class DecorLibItem : AssetLibItem, IBundleLoadable
{
    public int[] pet;
    public string actionDescription;
    public int order;
    public DropData[] drop;
    public bool preSet;
    public int[] location;
    public bool canInteract;
    public bool decorSelect;
    public int[] examples;
    public PriceData[] price;
    public int linkedDecor;
    public bool isLocal;

    public Drops Drop { get; private set; }
    public Price Price { get; private set; }

    public override void Init()
    {
        // Drops iterates its argument, so a null drop array throws here.
        Drop = new Drops(drop);
        // Price is built only when price data exists and otherwise stays null.
        if (price != null) { Price = new Price(price); }
    }

    internal bool CheckForLocation(int locIDToCheck)
    {
        // location must be non-null; unlike DecorLibrary.GetForLocation, nothing here skips a
        // missing array.
        foreach (var loc in location)
        {
            if (loc == locIDToCheck)
            {
                return true;
            }
        }
        return false;
    }

    public string GetAssetName()
    {
        var assetName = "decor.prefab";
        if (decorSelect)
        {
            assetName = $"{id}_{UserData.Instance.decor.GetStyle(id)}";
        }

        // A linked decor wins over decorSelect: with id 40, linkedDecor 12 and GetStyle(12) giving
        // 3, the name is "40_3". With neither set, the name stays "decor.prefab".
        if (linkedDecor != 0)
        {
            assetName = $"{id}_{UserData.Instance.decor.GetStyle(linkedDecor)}";
        }

        return assetName;
    }

    public int GetID()
    {
        return id;
    }

    public string GetLink()
    {
        return asset;
    }

    public bool IsLocal()
    {
        return isLocal;
    }
}
