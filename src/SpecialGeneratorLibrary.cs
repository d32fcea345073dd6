/*
 * Singleton library of special generator entries, looked up by id and cast to
 * SpecialGeneratorLibItem, with named constants for the generator ids.
 */
using UnityEngine;

[System.Serializable]
public class SpecialGeneratorLibrary : BaseLibrary
{
    public readonly static SpecialGeneratorLibrary Instance = new SpecialGeneratorLibrary();

    /// <summary>
    /// An entry of another type makes the cast throw InvalidCastException.
    /// </summary>
    public SpecialGeneratorLibItem GetItem(int id) {
        return (SpecialGeneratorLibItem)GetBaseItem(id);
    }

    public const int ID_TIME_BOMB = 1;
    public const int ID_GARBAGE = 2;
    public const int ID_ANTILINE = 3;
    public const int ID_RUNE = 4;
    public const int ID_STAR = 5;
    public const int ID_LOCUST = 6;
    public const int ID_FLY = 7;
    public const int ID_ADDITIONAL_TIME = 8;
    public const int ID_FISH = 9;
    public const int ID_NUTS = 14;
    public const int ID_BAILER = 15;
}
