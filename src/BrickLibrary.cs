/*
 * Singleton catalog of brick entries with fixed ids that other code, such as BoostLibrary's brick
 * mapping, refers to by name. GetItem casts the base lookup result to BrickLibItem.
 */
using System;
[Serializable]
public class BrickLibrary : BaseLibrary
{
    public const int ID_SIMPLE = 1;
    public const int ID_LINE = 12;
    public const int ID_BOMB = 5;
    public const int ID_COLOR_BOMB = 4;
    public const int ID_PIE = 8;
    public const int ID_TIMER_BOMB = 3;
    public const int ID_BOOMERANG = 9;
    public const int ID_GARBAGE = 10;
    public const int ID_ANTILINE = 11;
    public const int ID_FALL_GUIDABLE = 7;
    public const int ID_CATERPILLAR = 6;
    public const int ID_LOCUST = 2;
    public const int ID_FISH = 13;
    public const int ID_SPRAWLER = 14;
    public const int ID_SWISSKNIFE = 15;
    public const int ID_BAILER = 17;
    public static readonly BrickLibrary Instance = new BrickLibrary();

    public BrickLibrary()
    {
    }

    public BrickLibItem GetItem(int id)
    {
        // A stored entry of another type makes the cast throw InvalidCastException; a null result
        // stays null.
        return (BrickLibItem)GetBaseItem(id);
    }
}
