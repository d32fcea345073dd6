/*
 * Singleton catalog of decor entries with named ids for specific decor and fixed id groups.
 * Lookups return entries by id, by location or by order, and GetPetIdByDecorId resolves a decor to
 * one of its pet ids. Scans run over itemsDict in its enumeration order, so when two entries share
 * an order value the one met first wins.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;
using System.Collections.ObjectModel;
[Serializable]
public class DecorLibrary : BaseLibrary
{
    public const int CATS_PILLOW = 14;

    public const int LEFT_ARK_LAMP = 30;

    public const int RIGHT_ARK_LAMP = 72;

    public const int CATS_BROKEN_PILLOW = 75;

    public const int PAINTED_DOG_HOUSE = 31;

    public const int UNPAINTED_DOG_HOUSE = 74;

    public const int PAINTED_KITCHEN_WALLPAPER = 139;

    public const int UNPAINTED_KITCHEN_WALLPAPER = 138;

    public const int UNPAINTED_ROOM_WALLPAPER = 255;

    public const int PAINTED_ROOM_WALLPAPER = 256;

    public const int WINDOW_HOLE = 140;

    public const int BUTTERFLIES_HOUSE = 11;

    public const int CHIMNEY = 115;

    public const int OVEN_SMOKE = 118;

    public const int BAG = 77;

    public const int UMBRELLA = 109;

    public const int BALLOON = 91;

    public const int BROKEN_FENCE = 78;

    public const int FENCE = 23;

    public const int BATH_HOUSE = 120;

    public const int BATH_GARDEN = 67;

    public const int CAT_MOUSE = 19;

    public const int CAT_BROKEN_MOUSE = 76;

    public const int TABLE_TEA_PARTY = 153;

    public const int OLD_CORNICE = 144;

    public const int BROKEN_OLD_CORNICE = 145;

    public const int BROKEN_FLOWERBED_WITH_VASE = 88;

    public const int FLOWERBED_WITH_VASE = 15;

    public const int HOOP_FOR_DOG = 28;

    public const int BROKEN_HOOP_FOR_DOG = 79;

    public const int WITHERED_PLANT_1 = 81;

    public const int WITHERED_PLANT_2 = 82;

    public const int WITHERED_PLANT_3 = 83;

    public const int WATERED_PLANT_1 = 8;

    public const int WATERED_PLANT_2 = 20;

    /// <summary>
    /// Several names share an id: 23 is FENCE, WATERED_PLANT_3 and BUSH_23; 138 is
    /// UNPAINTED_KITCHEN_WALLPAPER and NEW_WALLPERS; 139 is PAINTED_KITCHEN_WALLPAPER and
    /// PAINTED_WALLPERS.
    /// </summary>
    public const int WATERED_PLANT_3 = 23;

    public const int OLD_WALLPERS = 136;
    public const int WALLS_WITHOUT_WALLPERS = 137;
    public const int NEW_WALLPERS = 138;
    public const int PAINTED_WALLPERS = 139;

    public const int TV = 191;
    public const int GRANDFATHER_CLOCK = 200;

    public const int SHIP = 242;

    public const int BUSH_23 = 23;


    /// <summary>
    /// Read-only views over fixed id arrays; their contents cannot be changed through these
    /// collections.
    /// </summary>
    public static ReadOnlyCollection<int> PARENTPETS_BOWLS = new ReadOnlyCollection<int>(new[] { 36, 37, 38 });
    public static ReadOnlyCollection<int> NONEFFECT_HIDE = new ReadOnlyCollection<int>(new[] { 75, 114, 277, 279, 127, 128, 215, 216, 217, 247, 279, 132, 133, 220, 137, 184 });
    /// <summary>
    /// BUSH_23 equals WATERED_PLANT_3, so BUSHES holds ids 20, 8 and 23.
    /// </summary>
    public static ReadOnlyCollection<int> BUSHES = new ReadOnlyCollection<int>(new[] {WATERED_PLANT_2, WATERED_PLANT_1, BUSH_23});
    /// <summary>
    /// FADING_BUSHES holds ids 81, 82 and 83.
    /// </summary>
    public static ReadOnlyCollection<int> FADING_BUSHES = new ReadOnlyCollection<int>(new[] {WITHERED_PLANT_1, WITHERED_PLANT_2, WITHERED_PLANT_3});
    public static readonly DecorLibrary Instance = new DecorLibrary();

    public DecorLibrary()
    {
    }

    public DecorLibItem GetItem(int id)
    {
        return (DecorLibItem)GetBaseItem(id);
    }


    /// <summary>
    /// Returns 0 when the decor is unknown or lists no pets; otherwise one of its pet ids, chosen
    /// by the GetRandomElement extension.
    /// </summary>
    public int GetPetIdByDecorId(int decorId)
    {
        var decorItem = GetItem(decorId);
        if (decorItem == null)
        {
            return 0;
        }

        if (decorItem.pet == null || decorItem.pet.Length == 0)
        {
            return 0;
        }

        var petId = decorItem.pet.GetRandomElement();
        return petId;
    }

    public List<DecorLibItem> GetForLocation(int id)
    {
        var decorItems = new List<DecorLibItem>();
        foreach (var decorItem in itemsDict)
        {
            var decorLibItem = (DecorLibItem)decorItem.Value;
            // Entries without a location array are skipped rather than throwing.
            if (decorLibItem.location == null)
            {
                continue;
            }
            // An entry listing several locations appears in the result for each of them.
            if (Array.IndexOf(decorLibItem.location, id) >= 0)
            {
                decorItems.Add(decorLibItem);
            }
        }
        return decorItems;
    }

    /// <summary>
    /// Returns the first entry with the given order, or null when none has it.
    /// </summary>
    public DecorLibItem GetByOrder(int order)
    {
        foreach (var decorItem in itemsDict)
        {
            var d = (DecorLibItem)decorItem.Value;
            if (d.order == order)
            {
                return d;
            }
        }
        return null;
    }
}
