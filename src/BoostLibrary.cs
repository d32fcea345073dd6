/*
 * Singleton boost catalog: fixed boost ids, shortcut properties for three start boosts, and a
 * mapping from four start boosts to brick ids in BrickLibrary. The mapping works through two
 * parallel lists that must stay equal in length and order.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class BoostLibrary : BaseLibrary
{
    public static readonly BoostLibrary Instance = new BoostLibrary();

    public const int ID_ACTION_HIT = 12;
    public const int ID_ACTION_TRANSFORM_TO_LINE = 10;
    public const int ID_ACTION_FREE_SWAP = 7;
    public const int ID_EXTRA_TURNS = 15;
    public const int ID_EXTRA_TURNS_AFTER_LOSE = 25;

    public const int ID_SHUFFLE = 17;
    public const int ID_FAN = 4;
    public const int ID_SHOVEL = 9;
    public const int ID_SWATTER = 5;
    public const int ID_ROCKET = 11;
    public const int ID_FREEZE_TIME = 6;
    public const int ID_ADDITIONAL_TIME = 16;
    public const int ID_ADDITIONAL_TIMERBOMB_TURNS = 18;
    public const int ID_LOCUST_SPRAY = 19;
    public const int ID_ADDITIONAL_TURNS_BEFORE_FAILURE = 20;
    public const int ID_ADDITIONAL_TIME_BEFORE_FAILURE = 21;
    public const int ID_SPRAWL_LINE = 22;
    public const int ID_PROFITABLE_DEAL = 23;
    public const int ID_DISTILLATION = 24;
    public const int ID_REWIND = 25;
    public const int ID_DARTS = 26;
    public const int ID_LANTERN = 27;
    public const int ID_SWISSKNIFE = 28;
    public const int ID_CUTCHAINS = 29;

    /// <summary>
    /// Each of these properties calls GetItem on every read rather than caching the entry.
    /// </summary>
    public BoostLibItem StarElixirItem { get { return GetItem(ID_STAR_ELIXIR); } }
    public BoostLibItem AdditionalTurnsAtStart { get { return GetItem(ID_ADDITIONAL_TURNS_AT_START); } }
    public BoostLibItem AdditionalTimeAtStart { get { return GetItem(ID_ADDITIONAL_TIME_AT_START); } }
    public const int ID_ADDITIONAL_TURNS_AT_START = 1;
    public const int ID_ADDITIONAL_TIME_AT_START = 14;
    public const int ID_BOOMERANG = 2;
    public const int ID_PIE = 3;
    public const int ID_COLOR_BOMB = 8;

    public const int ID_STAR_ELIXIR = 13;

    public const int START_TYPE = 1;

    /// <summary>
    /// Position i here pairs with position i in CorrespondingBricks; reordering one list without
    /// the other changes the mapping.
    /// </summary>
    public static readonly List<int> BrickStartBoosts = new List<int>()
    {
        ID_SWISSKNIFE, //28
        ID_BOOMERANG, //2
        ID_PIE, //3
        ID_COLOR_BOMB //8
    };

    private static readonly List<int> CorrespondingBricks = new List<int>()
    {
        BrickLibrary.ID_SWISSKNIFE,
        BrickLibrary.ID_BOOMERANG,
        BrickLibrary.ID_PIE,
        BrickLibrary.ID_COLOR_BOMB
    };

    public BoostLibrary()
    {
    }

    public BoostLibItem GetItem(int id)
    {
        return (BoostLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// Finds the boost's index and reads the brick at that index: ID_PIE (3) is at index 2, giving
    /// BrickLibrary.ID_PIE (8). An id not in BrickStartBoosts makes IndexOf return -1, and the
    /// indexer then throws ArgumentOutOfRangeException.
    /// </summary>
    public static int BrickIdByBoostId(int id)
    {
        return CorrespondingBricks[BrickStartBoosts.IndexOf(id)];
    }
}
