/*
 * Event entry with start and end values, targeting, per-level drops, a type string and
 * per-platform activation. Init prepares each level's Drops summary, which GetLevelByLevelId later
 * hands out, so Init must run before any level's Drop is read. IsActive checks the entry for the
 * current DeviceInfo.Platform.
 */
using System;
using System.Collections.Generic;
using Garmerel.Native.Crossplatform;
using UnityEngine.UI;
[Serializable]
public class EventLibItem : BaseLibItem
{
    public int start;
    public int end;
    public int targeting;
    public List<EventLevels> levels;
    public int iteration;
    public string type;
    public List<DropData> eventAdditionalDrop;
    public List<PlatformsInfo> platforms;

    public bool IsSimple
    {
        get
        {
            // "undefined" counts as simple; any string other than these and "super" is neither
            // simple nor super.
            return type == "simple" || type == "undefined";
        }
    }
    public bool IsSuper
    {
        get
        {
            return type == "super";
        }
    }
    public bool IsActive
    {
        get
        {
            // No entry for the current platform means inactive; a null platforms list throws.
            var plaformInfo = platforms.Find(o => o.platform == DeviceInfo.Platform);
            return plaformInfo != null && plaformInfo.active;
        }
    }

    public override void Init()
    {
        // levels must be non-null, and so must each level's drop array, since Drops iterates it.
        foreach (var level in levels)
        {
            level.Init();
        }
    }

    public EventLevels GetLevelByLevelId(int levelId)
    {
        // Returns the first level whose level field matches, or null.
        foreach (var eventLevel in levels)
        {
            if (eventLevel.level == levelId)
            {
                return eventLevel;
            }
        }
        return null;
    }

    [Serializable]
    public class PlatformsInfo
    {
        public string platform;
        public bool active;
    }

    [Serializable]
    public class EventLevels
    {
        public int level;
        public DropData[] drop;
        private Drops _drop;
        public Drops Drop { get { return _drop; } }

        /// <summary>
        /// Drop is null until this runs.
        /// </summary>
        public void Init()
        {
            _drop = new Drops(drop);
        }
    }
}
