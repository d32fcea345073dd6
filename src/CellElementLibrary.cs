/*
 * Singleton catalog of cell element entries with fixed ids for each element kind, looked up
 * through GetItem, which casts the base result to CellElementLibItem.
 */
using System;
[Serializable]
public class CellElementLibrary : BaseLibrary
{
    public const int ID_WEB = 13;
    public const int ID_SHELL = 18;

    public const int ID_CHAMELEON = 9;
    public const int ID_ROTATOR = 12;

    public const int ID_FOG = 10;

    public const int ID_TRASH = 19;

    public const int ID_RUNE_RECEIVER = 1;

    public const int ID_LOCUST_GENERATOR = 20;

    public const int ID_LOCUST_RECEIVER = 11;

    public const int ID_FLY = 6;

    public const int ID_GENERATOR = 23;

    public const int ID_FLOOR = 2;

    public const int ID_PORTAL_IN = 14;

    public const int ID_PORTAL_OUT = 15;

    public const int ID_SPIDER = 7;

    public const int ID_COLOR_SHELL = 21;

    public const int ID_COLOR_PORTAL_OUT = 17;

    public const int ID_COLOR_PORTAL_IN = 16;

    public const int ID_TREASURE = 5;

    public const int ID_RUNE_GENERATOR = 8;

    public const int ID_STAR = 4;

    public const int ID_MARKER = 3;

    public const int ID_ADDITIONAL_TIME = 24;

    public const int ID_CATERPILLAR_RECEIVER = 22;

    public const int ID_CAT = 25;

    public const int ID_SPRAWLER = 26;

    public const int ID_WHALE = 27;

    public const int ID_SHELL_LEAF = 28;

    public const int ID_BELKA = 30;

    public const int ID_PREGNENERATED_NUT = 31;

    /// <summary>
    /// Ids 1001 to 1005 lie apart from the 1 to 37 range used for the other elements.
    /// </summary>
    public const int ID_SPIDER_BODY = 1001;

    public const int ID_SPIDER_LEG = 1002;

    public const int ID_CAT_BODY = 1003;

    public const int ID_WHALE_BODY = 1004;

    public const int ID_BELKA_BODY = 1005;

    public const int ID_EMPTY = 33;

    public const int ID_CATERPILLAR_ROAD = 34;

    public const int ID_JUG = 35;

    public const int ID_HONEY = 36;

    public const int ID_CRYSTAL = 37;
    /// <summary>
    /// Declared after the constants; being const, they are available regardless of field order.
    /// </summary>
    public static readonly CellElementLibrary Instance = new CellElementLibrary();

    public CellElementLibrary()
    {
    }

    public CellElementLibItem GetItem(int id)
    {
        // A stored entry of another type makes the cast throw InvalidCastException.
        return (CellElementLibItem)GetBaseItem(id);
    }
}
