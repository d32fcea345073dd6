/*
 * Defines global quests as ordered chains of quest ids, each with a location, an order, transition
 * data and drops. Init wraps the drop array in Drops and writes a back-link to this item into each
 * listed quest in QuestLibrary, also flagging the chain's final quest. QuestLibrary must therefore
 * already hold its items when this Init runs. The library side finds global quests by id, by
 * location, by a member quest, or by order. It also offers a list sorted by order, cached until
 * Clear, and the item with the highest order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GlobalQuestLibItem : BaseLibItem
{
    public string description;
    public int[] quests;
    public int order;
    public int locationId;
    public int transitionLocationID;
    public int transitionDelay;

    /// <summary>
    /// The raw array is exposed through DropData, and the Drops wrapper through Drop.
    /// </summary>
    [SerializeField] 
    private DropData[] drop;

    public DropData[] DropData
    {
        get { return drop; }
    }

    Drops _drop;

    /// <summary>
    /// Drop stays null until Init runs. quests.Length is read here, so quests must not be null.
    /// </summary>
    public override void Init()
    {
        _drop = new Drops(drop);
        for (var i = 0; i < quests.Length; i++)
        {
            // Ids with no QuestLibrary entry are skipped without error and receive no back-link.
            var questLibItem = QuestLibrary.Instance.GetItem(quests[i]);

            if (questLibItem != null)
            {
                questLibItem.GlobalQuest = this;
            }

            // Only the id at the last index is flagged. With quests {10, 11, 12}, quest 12 gets
            // IsLastForGlobal. If 12 is missing from QuestLibrary, no quest in this chain is
            // flagged, because 11 is not at the last index.
            if (i == quests.Length - 1 && questLibItem != null)
            {
                questLibItem.IsLastForGlobal = true;
            }
        }
    }

    public Drops Drop => this._drop;

    /// <summary>
    /// Gives the zero-based position in quests, or -1 when the id is absent, using the first
    /// occurrence for duplicates. With {10, 11, 12}, quest 11 gives 1.
    /// </summary>
    public int GetQuestOrder(int questId)
    {
        return Array.IndexOf(quests, questId);
    }

    /// <summary>
    /// Only locationId 1 counts here; any other value, including 2, gives false.
    /// </summary>
    public bool IsGarden()
    {
        return locationId == 1;
    }

    /// <summary>
    /// Only locationId 2 counts here; IsGarden and IsHouse can both be false for other values.
    /// </summary>
    public bool IsHouse()
    {
        return locationId == 2;
    }
}

[Serializable]
public class GlobalQuestLibrary : BaseLibrary
{
    public static readonly GlobalQuestLibrary Instance = new GlobalQuestLibrary();

    /// <summary>
    /// There is one entry for each key from 1 to 300. Reading through the indexer outside that
    /// range throws KeyNotFoundException, and TryGetValue does not. readonly only fixes the
    /// reference, so entries can still be added or changed at runtime.
    /// </summary>
    public static readonly Dictionary<int, int> _questLevelAccordance = new Dictionary<int, int>
    {
        {1, 121},
        {2, 122},
        {3, 124},
        {4, 124},
        {5, 125},
        {6, 126},
        {7, 127},
        {8, 128},
        {9, 129},
        {10, 130},
        {11, 130},
        {12, 131},
        {13, 132},
        {14, 132},
        {15, 133},
        {16, 133},
        {17, 134},
        {18, 135},
        {19, 135},
        {20, 136},
        {21, 136},
        {22, 137},
        {23, 137},
        {24, 138},
        {25, 139},
        {26, 139},
        {27, 140},
        {28, 140},
        {29, 141},
        {30, 141},
        {31, 142},
        {32, 142},
        {33, 143},
        {34, 143},
        {35, 143},
        {36, 144},
        {37, 144},
        {38, 145},
        {39, 145},
        {40, 146},
        {41, 146},
        {42, 147},
        {43, 147},
        {44, 148},
        {45, 148},
        {46, 149},
        {47, 149},
        {48, 149},
        {49, 150},
        {50, 150},
        {51, 151},
        {52, 151},
        {53, 152},
        {54, 152},
        {55, 152},
        {56, 153},
        {57, 153},
        {58, 153},
        {59, 154},
        {60, 155},
        {61, 155},
        {62, 156},
        {63, 156},
        {64, 157},
        {65, 157},
        {66, 158},
        {67, 158},
        {68, 159},
        {69, 159},
        {70, 160},
        {71, 160},
        {72, 160},
        {73, 161},
        {74, 161},
        {75, 162},
        {76, 163},
        {77, 163},
        {78, 163},
        {79, 164},
        {80, 164},
        {81, 164},
        {82, 164},
        {83, 165},
        {84, 166},
        {85, 166},
        {86, 167},
        {87, 167},
        {88, 167},
        {89, 168},
        {90, 168},
        {91, 169},
        {92, 169},
        {93, 170},
        {94, 170},
        {95, 170},
        {96, 171},
        {97, 171},
        {98, 171},
        {99, 172},
        {100, 172},
        {101, 173},
        {102, 173},
        {103, 173},
        {104, 174},
        {105, 174},
        {106, 175},
        {107, 175},
        {108, 175},
        {109, 176},
        {110, 176},
        {111, 176},
        {112, 177},
        {113, 177},
        {114, 178},
        {115, 179},
        {116, 179},
        {117, 180},
        {118, 180},
        {119, 180},
        {120, 181},
        {121, 181},
        {122, 181},
        {123, 182},
        {124, 182},
        {125, 183},
        {126, 183},
        {127, 184},
        {128, 184},
        {129, 185},
        {130, 185},
        {131, 185},
        {132, 186},
        {133, 186},
        {134, 187},
        {135, 187},
        {136, 187},
        {137, 188},
        {138, 188},
        {139, 188},
        {140, 189},
        {141, 189},
        {142, 190},
        {143, 190},
        {144, 191},
        {145, 191},
        {146, 192},
        {147, 193},
        {148, 193},
        {149, 194},
        {150, 194},
        {151, 194},
        {152, 195},
        {153, 195},
        {154, 196},
        {155, 196},
        {156, 196},
        {157, 197},
        {158, 197},
        {159, 197},
        {160, 198},
        {161, 198},
        {162, 198},
        {163, 199},
        {164, 200},
        {165, 200},
        {166, 201},
        {167, 201},
        {168, 201},
        {169, 202},
        {170, 202},
        {171, 203},
        {172, 204},
        {173, 204},
        {174, 205},
        {175, 205},
        {176, 206},
        {177, 206},
        {178, 206},
        {179, 207},
        {180, 208},
        {181, 208},
        {182, 208},
        {183, 209},
        {184, 209},
        {185, 209},
        {186, 209},
        {187, 209},
        {188, 210},
        {189, 210},
        {190, 211},
        {191, 211},
        {192, 212},
        {193, 212},
        {194, 212},
        {195, 213},
        {196, 213},
        {197, 214},
        {198, 214},
        {199, 215},
        {200, 215},
        {201, 216},
        {202, 216},
        {203, 217},
        {204, 217},
        {205, 217},
        {206, 218},
        {207, 218},
        {208, 218},
        {209, 219},
        {210, 220},
        {211, 220},
        {212, 221},
        {213, 221},
        {214, 221},
        {215, 222},
        {216, 223},
        {217, 223},
        {218, 224},
        {219, 224},
        {220, 225},
        {221, 225},
        {222, 226},
        {223, 226},
        {224, 226},
        {225, 227},
        {226, 227},
        {227, 227},
        {228, 228},
        {229, 229},
        {230, 229},
        {231, 232},
        {232, 232},
        {233, 232},
        {234, 233},
        {235, 233},
        {236, 234},
        {237, 234},
        {238, 235},
        {239, 235},
        {240, 236},
        {241, 236},
        {242, 237},
        {243, 237},
        {244, 238},
        {245, 238},
        {246, 239},
        {247, 240},
        {248, 240},
        {249, 241},
        {250, 241},
        {251, 241},
        {252, 242},
        {253, 242},
        {254, 243},
        {255, 243},
        {256, 244},
        {257, 244},
        {258, 245},
        {259, 245},
        {260, 246},
        {261, 246},
        {262, 247},
        {263, 247},
        {264, 248},
        {265, 248},
        {266, 249},
        {267, 249},
        {268, 250},
        {269, 250},
        {270, 250},
        {271, 251},
        {272, 252},
        {273, 252},
        {274, 253},
        {275, 253},
        {276, 253},
        {277, 254},
        {278, 254},
        {279, 255},
        {280, 255},
        {281, 256},
        {282, 256},
        {283, 257},
        {284, 257},
        {285, 258},
        {286, 258},
        {287, 258},
        {288, 259},
        {289, 259},
        {290, 259},
        {291, 260},
        {292, 260},
        {293, 260},
        {294, 261},
        {295, 261},
        {296, 261},
        {297, 262},
        {298, 262},
        {299, 262},
        {300, 263}
    };

    /// <summary>
    /// Filled on the first read of Items and reused until the library is cleared.
    /// </summary>
    private List<GlobalQuestLibItem> _list;

    /// <summary>
    /// Dropping the cache matters: otherwise Items would keep returning the sorted list built from
    /// data loaded before the clear.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        _list = null;
    }

    public GlobalQuestLibItem GetItem(int id)
    {
        return (GlobalQuestLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// Returns library keys, not items, in itemsDict enumeration order; the result is an empty list
    /// when no item has that location.
    /// </summary>
    public List<int> GetForLocation(int locationId)
    {
        List<int> result = new List<int>();
        foreach (var kvp in itemsDict)
        {
            // The direct cast throws InvalidCastException if itemsDict holds anything other than a
            // GlobalQuestLibItem.
            if (((GlobalQuestLibItem)kvp.Value).locationId == locationId)
            {
                result.Add(kvp.Key);
            }
        }

        return result;
    }

    public GlobalQuestLibItem GetItemByQuest(int id)
    {
        foreach (var kvp in itemsDict)
        {
            var item = (GlobalQuestLibItem)kvp.Value;
            // Contains is the LINQ linear search over the int array. If a quest id appears in more
            // than one chain, whichever item itemsDict enumerates first wins.
            if (item.quests.Contains(id))
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans every item and returns the first with an equal order, or null if there is none.
    /// </summary>
    public GlobalQuestLibItem GetByOrder(int order)
    {
        foreach (var kvp in itemsDict)
        {
            var item = (GlobalQuestLibItem)kvp.Value;
            if (item.order == order)
            {
                return item;
            }
        }

        return null;
    }

    public List<GlobalQuestLibItem> Items
    {
        get
        {
            if (_list == null)
            {
                _list = GetItems<GlobalQuestLibItem>();
                // Sorts ascending by order. List.Sort is not stable, so items that share an order
                // may come back in any relative order. Callers receive the cached list itself, so
                // changing it changes what later reads see.
                _list.Sort((x, y) => x.order - y.order);
            }

            return _list;
        }
    }

    public GlobalQuestLibItem GetLast()
    {
        // Keeps o1 only when its order is strictly greater, so on a tie the later element wins.
        // With orders 3, 7, 7 the second 7 is returned. Aggregate without a seed throws
        // InvalidOperationException when the library is empty.
        GlobalQuestLibItem lastGlobalQuest = (GlobalQuestLibItem)itemsDict.Values.Aggregate((o1, o2) => (o1 as GlobalQuestLibItem).order > (o2 as GlobalQuestLibItem).order ? o1 : o2);
        return lastGlobalQuest;
    }
}
