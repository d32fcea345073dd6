/*
 * Maps a numeric element id to a new cell element instance and reports whether an id is one of the
 * portal ids. Several ids share a class: 14 and 15 both yield PortalCED, and 16 and 17 both yield
 * ColorPortalCED. Id 8 yields null, which AddElement and RemoveElement ignore, and any id not
 * listed throws.
 */
using System;
using System.Linq;

public sealed class CellElementFactory
{
    /// <summary>
    /// The same four ids that create PortalCED and ColorPortalCED in GetElement; IsPortalElement
    /// checks against this array.
    /// </summary>
    private static readonly int[] portalIDs =
    {
        14,
        15,
        16,
        17
    };

    /// <summary>
    /// Each call returns a new instance; Init is not called here, so the caller still has to set
    /// the element up with a cell.
    /// </summary>
    public static BaseCellElementData GetElement(int id)
    {
        switch (id)
        {
            case 9:
                return new ChameleonCED();
            case 10:
                return new FogCED();
            case 12:
                return new RotatorCED();
            case 18:
                return new ShellCED();
            case 19:
                return new TrashCED();
            case 13:
                return new WebCED();
            case 1:
                return new RuneReceiverCED();
            case 20:
                return new LocustGeneratorCED();
            case 11:
                return new LocustReceiverCED();
            case 6:
                return new FlyCED();
            case 23:
                return new GeneratorCED();
            case 2:
                return new FloorCED();
            case 14:
                return new PortalCED();
            case 15:
                return new PortalCED();
            case 21:
                return new ColorShellCED();
            case 7:
                return new SpiderCED();
            case 1002:
                return new SpiderLegCED();
            case 16:
                return new ColorPortalCED();
            case 17:
                return new ColorPortalCED();
            case 8:
                return null;
            case 5:
                return new TreasureCED();
            case 22:
                return new CaterpillarReceiverCED();
            case 25:
                return new CatCED();
            case 1003:
                return new CatBodyCED();
            case 26:
                return new SprawlerCED();
            case 27:
                return new WhaleCED();
            case 1004:
                return new WhaleBodyCED();
            case 28:
                return new ShellLeafCED();
            case 30:
                return new BelkaCED();
            case 1005:
                return new BelkaBodyCED();
            case 31:
                return new PregeneratedNutCED();
            case 33:
                return new EmptyCED();
            case 34:
                return new CaterpillarRoadCED();
            case 35:
                return new JugCED();
            case 37:
                return new CrystalCED();
            case 36:
                return new HoneyCED();
            
            default:
                // Throwing keeps an unknown id apart from id 8, which returns null.
                throw new Exception("This type of cell element is not supported.");
        }
    }

    public static bool IsPortalElement(int id)
    {
        return portalIDs.Contains(id);
    }
}
