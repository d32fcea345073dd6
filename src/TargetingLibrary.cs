/*
 * Singleton library of targeting entries, with a typed lookup by id and the list of condition
 * kinds.
 */
using UnityEngine;

[System.Serializable]
public class TargetingLibrary : BaseLibrary
{
    public readonly static TargetingLibrary Instance = new TargetingLibrary();

    /// <summary>
    /// Each member name, from online as 0 to balance as 20, matches a TargetingLibItem.Condition
    /// field in declaration order.
    /// </summary>
    public enum ConditionType
    {
        online = 0,
        level = 1,
        paid = 2,
        maxPaid = 3,
        avgPaid = 4,
        paidCount = 5,
        lastPaid = 6,
        age = 7,
        time = 8,
        lastSeen = 9,
        lastSeenHour = 10,
        creation = 11,
        lastSeenRelative = 12,
        city = 13,
        country = 14,
        winStreak = 15,
        failStreak = 16,
        boostTotal = 17,
        pet = 18,
        justRegistered = 19,
        balance = 20
    }

    public TargetingLibItem GetItem(int id)
    {
        return (TargetingLibItem)GetBaseItem(id);
    }
}
