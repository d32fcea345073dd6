/*
 * Picks at most one news item per call. It walks the news library's dictionary in enumeration
 * order and returns the first item that passes the platform, date-window and user-targeting
 * checks. The item shown last is skipped while its newsInterval has not yet elapsed. Returning an
 * item records it as last seen, so every call that returns an item counts as showing it.
 */
using System;
using UnityEngine;

public class NewsManager
{
    private static NewsManager _instance;

    public static NewsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NewsManager();
            }
            return _instance;
        }
    }

    public NewsLibItem GetAvailableNews()
    {
        foreach (var item in NewsLibrary.Instance.itemsDict)
        {
            var news = (NewsLibItem)item.Value;
            if (!CheckPlatform(news))
            {
                continue;
            }
            if (!CheckDateInterval(news))
            {
                continue;
            }
            if (!UserData.Instance.CheckTargeting(news))
            {
                continue;
            }

            // Only the last shown item is throttled. If it was seen at 1000 and newsInterval is
            // 3600, it is skipped until the timestamp reaches 4600, while other items are returned
            // at once.
            if (UserData.Instance.news.lastNewsId == news.id &&
                UserData.Instance.news.lastseenTime + SettingsLibrary.Instance.client.newsInterval > ZalmeNex.PFExtension.GetTimestamp())
            {
                continue;
            }
            UserData.Instance.news.lastNewsId = news.id;
            UserData.Instance.news.lastseenTime = ZalmeNex.PFExtension.GetTimestamp();
            return (news);
        }
        return (null);
    }

    private bool CheckPlatform(NewsLibItem lib)
    {
        foreach (NewsPlatform platform in lib.platforms)
        {
            // True if any platform entry matches the device platform and is active; an empty
            // platform list rejects the item.
            if (platform.platform == Garmerel.Native.Crossplatform.DeviceInfo.Platform && platform.active)
            {
                return (true);
            }
        }
        return (false);
    }

    private bool CheckDateInterval(NewsLibItem lib)
    {
        var curr = UnbiasedTime.Instance.Now();
        DateTime start;
        // When TryParse fails, start becomes DateTime.MinValue, so an unreadable start date never
        // blocks the item.
        DateTime.TryParse(lib.dateStart, out start);
        if (curr < start)
        {
            return (false);
        }
        DateTime end;
        // An unreadable end date also becomes DateTime.MinValue, so the current time is always
        // after it and the item is rejected.
        DateTime.TryParse(lib.dateEnd, out end);
        if (curr > end)
        {
            return (false);
        }
        return (true);
    }
}
