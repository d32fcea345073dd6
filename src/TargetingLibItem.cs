/*
 * Targeting entry whose properties array lists conditions. Each condition names a type and carries
 * one field per condition kind, mostly as gt/lt bounds.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TargetingLibItem : BaseLibItem
{
    [Serializable]
    public struct Condition
    {
        [Serializable]
        public struct RngFloat
        {
            public float gt;
            public float lt;
        }

        [Serializable]
        public struct RngInt
        {
            public int gt;
            public int lt;
        }

        /// <summary>
        /// Same bound pair as RngInt but with 64-bit long bounds, used by time and lastSeen.
        /// </summary>
        [Serializable]
        public struct RngTime
        {
            public long gt;
            public long lt;
        }

        /// <summary>
        /// Stored as text; the field names below match, in order, the members of
        /// TargetingLibrary.ConditionType.
        /// </summary>
        public string type;
        public bool online;
        public RngInt level;
        public RngFloat paid;
        public RngFloat maxPaid;
        public RngFloat avgPaid;
        public RngInt paidCount;
        public RngInt lastPaid;
        public RngInt age;
        public RngTime time;
        public RngTime lastSeen;
        public int lastSeenHour;
        public RngInt creation;
        public int lastSeenRelative;
        public string city;
        public string country;
        public int winStreak;
        public int failStreak;
        public int boostTotal;
        public int[] pet;
        public bool justRegistered;
        public RngInt balance;
    }

    public Condition[] properties;

    public override void Init()
    {

    }
}
