/*
 * Singleton library of quest entries, plus fixed quest ids and lookup tables keyed by quest id
 * that let code single out particular quests. GetItem casts the base lookup to QuestLibItem.
 * GetPrevQuestID walks back through the global quest ordering from GlobalQuestLibrary to find the
 * quest before a given one. The tables are static fields set up during type initialization.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;

[System.Serializable]
public class QuestLibrary : BaseLibrary {

    public readonly static QuestLibrary Instance = new QuestLibrary();

    public const int PLACE_BUTTERFLIES = 4;
    public const int PLACE_ROAD = 7;

    public const int DIRTY_OVEN = 12;
    public const int CLEAN_OVEN = 13;

    public const int ROOF_FLOOD_BEGIN = 21;

    public const int DRY_CAT_WITH_OVEN = 24;

    public const int SINK_FLOOD_BEGIN = 41;

    public const int PAINT_DOG_HOUSE = 49;

    public const int PAINT_KITCHEN_WALLPAPER = 57;

    public const int PAINT_ROOM_WALLPAPER = 155;

    public const int BUY_CAT = 1;
    public const int BUY_CAT_BED = 2;
    public const int BUY_CAT_FEEDER = 3;
    public const int CAT_WASH_QUEST = 15;

    public const int BUY_DOG = 52;

    public const int BUY_RABBIT = 95;

    public const int DOG_WASH_QUEST = 127;

    public const int RABBIT_WASH_QUEST = 217;

    public const int CAT_HAIRDRYER_QUEST = 16;
    public const int DOG_HAIRDRYER_QUEST = 128;
    public const int RABBIT_HAIRDRYER_QUEST = 218;

    public const int DOG_PRODIGY_QUEST = 169;

    public const int GARDEN_ELECTRICITY_QUEST = 167;

    public const int CAT_FIND = 159;

    public const int BALLOON_1 = 246;
    public const int BALLOON_2 = 247;

    public const int DOG_TRAVEL = 184;
    public const int CAT_TRAVEL = 197;
    public const int RABBIT_TRAVEL = 190;

    public const int DOG_BROKE_FENCE = 136;

    public const int CAT_SMOKE_QUEST = 255;
    public const int DOG_SMOKE_QUEST = 256;
    public const int RABBIT_SMOKE_QUEST = 257;

    // HOUSE QUESTS
    public const int BUY_HAMSTER = 72;
    public const int HOUSE_HAMSTER_FEEDER_QUEST = 74;
    public const int HOUSE_ELECTRICITY_QUEST = 77;
    public const int HOUSE_DOG_BITE_MOUSE = 79;
    public const int HOUSE_TEAPARTY = 87;

    public const int STORM = 102;

    public const int HOUSE_COOKIEPARTY = 123;
    public const int HOUSE_JUICEPARTY = 129;

    public const int HOUSE_FALLING_CORNICE = 106;
    public const int HOUSE_SECOND_ROOM_OPEN = 132;

    public const int HOUSE_LAMPS_ON_FIREPLACE = 174;
    public const int HOUSE_FIRE_IN_FIREPLACE = 182;

    public const int HOUSE_ROCKING_CHAIR = 184;

    public const int BEE_TO_PETS = 197;

    public const int BEEHIVE = 201;
    public const int TV_RECEIVER = 208;

    /// <summary>
    /// The WATER_PLANTS constants are declared further down, which works because const values are
    /// fixed at compile time rather than by static field initialization order.
    /// </summary>
    public static ReadOnlyCollection<int> QUESTS_WATER_PLANTS = new ReadOnlyCollection<int>(new[] {
        WATER_PLANTS_1,
        WATER_PLANTS_2,
        WATER_PLANTS_3
    });

    /// <summary>
    /// Unlike QUESTS_WATER_PLANTS, this list holds literal ids; 72 equals BUY_HAMSTER.
    /// </summary>
    public static ReadOnlyCollection<int> QUESTS_HAMSTER_HIDE_AND_SEEK = new ReadOnlyCollection<int>(new[] {
        69,
        70,
        71,
        72
    });

    public const int WATER_PLANTS_1 = 209;
    public const int WATER_PLANTS_2 = 210;
    public const int WATER_PLANTS_3 = 211;

    public const int FIX_CLOCKS = 225;
    public const int RABBIT_FALL = 230;

    /// <summary>
    /// Maps a quest id to an int value; a repeated key would make the initializer throw and fail
    /// type initialization of QuestLibrary.
    /// </summary>
    public static readonly Dictionary<int, int> QUESTS_TO_INTERACT_WITH_PETS =
        new Dictionary<int, int>()
    {
        { CAT_PILLOW_HOUSE, 125 },
        { HOUSE_HAMSTER_FEEDER_QUEST, 250 },
        { HOUSE_ELECTRICITY_QUEST, 253 },
        { HOUSE_TEAPARTY, 153 },
        { 98, 168 },
        { 100, 171 },
        { 111, 169 },
        { HOUSE_COOKIEPARTY, 153 },
        { HOUSE_JUICEPARTY, 153 },
        { 130, 178 },
        { 131, 150 },
        { 144, 230 },
        { TV_RECEIVER, 191 },
        { 226, 224 }
    };

    /// <summary>
    /// Keyed by quest id, each entry lists ints that include a SkinLibrary smoke constant (22, 23
    /// or 24). The lists are read-only wrappers, but the dictionary itself can still be modified.
    /// </summary>
    public static readonly Dictionary<int, ReadOnlyCollection<int>> QUESTS_NOT_REMOVE_SKIN =
        new Dictionary<int, ReadOnlyCollection<int>>()
    {
        {
            198,
            new ReadOnlyCollection<int>(new[] {
                13,
                SkinLibrary.CAT_SMOKE
            })
        },
        {
            199,
            new ReadOnlyCollection<int>(new[] {
                14,
                SkinLibrary.DOG_SMOKE
            })
        },
        {
            200,
            new ReadOnlyCollection<int>(new[] {
                15,
                SkinLibrary.RABBIT_SMOKE
            })
        }
    };

    /// <summary>
    /// Holds a single entry, keyed by CAT_TRAVEL (197).
    /// </summary>
    public static readonly Dictionary<int, ReadOnlyCollection<int>> QUESTS_NOT_PLACE_SKIN =
    new Dictionary<int, ReadOnlyCollection<int>>()
    {
        {
            CAT_TRAVEL,
            new ReadOnlyCollection<int>(new []
            {
                13,
                14,
                15
            })
        }
    };

    /// <summary>
    /// Holds a single mapping, from 65 to 125.
    /// </summary>
    public static readonly Dictionary<int, int> QUESTS_TO_HIDE_REMINDER =
    new Dictionary<int, int>()
    {
        {
            65, 125
        }
    };

    /// <summary>
    /// A null base result passes through the cast as null, while an entry of another type throws
    /// InvalidCastException.
    /// </summary>
    public QuestLibItem GetItem(int id)
	{
		return (QuestLibItem)GetBaseItem(id);
	}

	/// <summary>
	/// Example: if GetQuestOrder gives 2, quests[1] of the same global quest is returned; if it
	/// gives 0, the last quest of the global quest whose order is one less is returned instead.
	/// </summary>
	public int GetPrevQuestID(int questID)
	{
		var globalQuest = GlobalQuestLibrary.Instance.GetItemByQuest(questID);
        var questOrder = globalQuest.GetQuestOrder(questID);
		// Within one global quest, the previous quest is simply the preceding array element.
		if (questOrder > 0)
			return globalQuest.quests[questOrder - 1];
        var globalQuestOrder = globalQuest.order;
        globalQuest = GlobalQuestLibrary.Instance.GetByOrder(globalQuestOrder - 1);
        return globalQuest.quests[globalQuest.quests.Length - 1];
	}

    public const int CAT_PILLOW_HOUSE = 64;
    public const int CAT_AND_BUTTERFLIES = 4;
    
    public const int SHIP = 250;
}
