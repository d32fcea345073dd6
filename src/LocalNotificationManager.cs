/*
 * Builds the full schedule of local notifications from game state and hands it to
 * LocalNotification in one batch. CreateAll clears the shared NotifiesToSent buffer and then runs
 * the lives, decor and daily bonus builders. Each of these appends entries and records its
 * intervals in listOfUsefulIntervals. The spam builder must run after them: it starts its chain
 * after the largest of those intervals and clears the list. Each scheduled entry is also saved
 * with an absolute time in user data through AddToList.
 */
using ZalmeNex;
using System.Collections.Generic;
using System.Linq;

public class LocalNotificationManager
{
    /// <summary>
    /// Parallel lists in which index i across all eight lists describes one notification. Entries
    /// must be added only through Add and removed only through Clear to keep the lists aligned.
    /// </summary>
    private class NotifiesToSent
    {
        public List<int> id = new List<int>();
        public List<int> subId = new List<int>();
        public List<string> notifyBar = new List<string>();
        public List<string> title = new List<string>();
        public List<string> description = new List<string>();
        public List<int> interval = new List<int>();
        public List<string> images = new List<string>();
        public List<string> categories = new List<string>();


        /// <summary>
        /// MissNightTime runs before storing, so the lists hold the adjusted interval. The caller
        /// gets that value back through the ref parameter, which lets it chain further
        /// notifications.
        /// </summary>
        public void Add(int _id, int _subId, string _notifyBar, string _title, string _description, ref int _interval, string image, string category = "")
        {
            PFExtension.MissNightTime(ref _interval);

            id.Add(_id);
            subId.Add(_subId);
            notifyBar.Add(_notifyBar);
            title.Add(_title);
            description.Add(_description);
            interval.Add(_interval);
            images.Add(image);
            categories.Add(category);
        }

        public void Clear()
        {
            id.Clear();
            subId.Clear();
            notifyBar.Clear();
            title.Clear();
            description.Clear();
            interval.Clear();
            images.Clear();
            categories.Clear();
        }
    }
    /// <summary>
    /// Intervals in seconds of the lives, decor and daily bonus entries; emptied each time the spam
    /// chain reads its maximum.
    /// </summary>
    private static List<int> listOfUsefulIntervals = new List<int>();

    private static NotifiesToSent notifiesToSent = new NotifiesToSent();

    /// <summary>
    /// Next ids for the joke, history and decoy chains. They are reset to 4000, 3000 and 5000 at
    /// the start of every spam run and raised by one per entry.
    /// </summary>
    private static int JokeCurrentID;
    private static int HistoryCurrentID;
    private static int DecoyCurrentID;

    /// <summary>
    /// Schedules item 2 when exactly one life is missing, and items 1 then 2 when more are missing.
    /// Nothing is scheduled when lives are full.
    /// </summary>
    public static void CreateLivesRespawnNotifications(bool instant = false)
    {
        if (UserData.Instance.lives.CountToFull() == 1)//one notification OUT OF LIVES
        {
            var item = NotificationLibrary.Instance.GetItem(2);
            if (item == null) return;

            // instant schedules at 1 second instead of waiting for the next life.
            int interval = instant ? 1 : UserData.Instance.lives.GetTimeToNextAutoIncrement();
            var content = item.text.GetRandomElement();
            notifiesToSent.Add(2, content.uniqId, Macros.Pet(content.shortMessage), Macros.Pet(content.title), Macros.Pet(content.message), ref interval, "ic_stat_01_6");
            listOfUsefulIntervals.Add(interval);

            AddToList(2, content.uniqId, interval);
        }
        else if (UserData.Instance.lives.CountToFull() > 1)//two notification
        {
            var item = NotificationLibrary.Instance.GetItem(1);
            if (item == null) return;

            int interval = instant ? 1 : UserData.Instance.lives.GetTimeToNextAutoIncrement();
            var content = item.text.GetRandomElement();
            notifiesToSent.Add(1, content.uniqId, Macros.Pet(content.shortMessage), Macros.Pet(content.title), Macros.Pet(content.message), ref interval, "ic_stat_01_6");
            listOfUsefulIntervals.Add(interval);

            AddToList(1, content.uniqId, interval);

            item = NotificationLibrary.Instance.GetItem(2);
            if (item == null) return;

            // The second notification follows the remaining respawns, counted from the interval as
            // MissNightTime left it. For example, with 3 lives missing, the first at 600 seconds
            // and respawnTime 1800, it fires at 600 + 2 × 1800 = 4200 seconds.
            interval += instant ? 1 : (UserData.Instance.lives.CountToFull() - 1) * SettingsLibrary.Instance.client.health.respawnTime;
            content = item.text.GetRandomElement();
            notifiesToSent.Add(2, content.uniqId, Macros.Pet(content.shortMessage), Macros.Pet(content.title), Macros.Pet(content.message), ref interval, "ic_stat_01_6");
            listOfUsefulIntervals.Add(interval);

            AddToList(2, content.uniqId, interval);
        }
    }

    public static void CreateDecorIsRipe(bool instant = false)
    {
        var item = NotificationLibrary.Instance.GetItem(7);
        if (item == null) return;

        int interval = instant ? 1 : UserData.Instance.feedTimings.GetTimeToNextAutoIncrement();
        // A zero interval means nothing is pending, so no notification is made.
        if (interval == 0) return;
        var content = item.text.GetRandomElement();
        notifiesToSent.Add(7, content.uniqId, Macros.Pet(content.shortMessage), Macros.Pet(content.title), Macros.Pet(content.message), ref interval, "ic_stat_01_5", "DecorRipeCategory");
        listOfUsefulIntervals.Add(interval);
        AddToList(7, content.uniqId, interval);
    }

    public static void CreateDailyBonus(bool instant = false)
    {
        var item = NotificationLibrary.Instance.GetItem(12);
        if (item == null || item.text == null) return;

        int interval = instant ? 1 : DailyBonusManager.Instance.GetSecondsForNextDrop();
        // As with decor, zero seconds to the next drop skips the notification.
        if (interval == 0) return;
        var content = item.text.GetRandomElement();
        notifiesToSent.Add(12, content.uniqId, Macros.Pet(content.shortMessage), Macros.Pet(content.title), Macros.Pet(content.message), ref interval, "ic_stat_01_5", "DailyBonusCategory");
        listOfUsefulIntervals.Add(interval);
        AddToList(12, content.uniqId, interval);
    }

    /// <summary>
    /// History, joke and decoy ids occupy separate thousand-blocks, the same bases that
    /// CancelAllSent passes to the plugin.
    /// </summary>
    private static void SetStandartIDs()
    {
        JokeCurrentID = 4000;
        HistoryCurrentID = 3000;
        DecoyCurrentID = 5000;
    }

    /// <summary>
    /// Chains filler notifications after the last useful one until the chain reaches
    /// notificationLine whole days beyond it.
    /// </summary>
    public static void CreateSpamNotifications(bool instant = false)
    {
        SetStandartIDs();

        int oneDay = 24 * 3600;
        int expectedSpamLine = SettingsLibrary.Instance.client.notificationLine;

        int lastInterval = CalculateLastUsefulNotification();
        // Example: notificationLine 7 and a last useful interval of 90000 seconds give 1 day, so
        // the loop runs until the chain reaches 8 whole days.
        expectedSpamLine += lastInterval / oneDay;
        int createdSpamCount = 0;
        int misses = 0;

        while ((lastInterval / oneDay) < expectedSpamLine && misses < 100) // until we don't reach the target count to have for spam notification
        {
            // Each pass picks history, joke or decoy at random. The chosen builder pushes
            // lastInterval forward by its item's interval, or by one day if that is not positive.
            // 100 passes in a row with no advance end the loop.
            int before = lastInterval;
            // create one more time some notification
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0:
                    CreateHistorySpamNotification(ref lastInterval, instant);
                    createdSpamCount += 3; // HARD CODE, our history notification created per three units
                    break;
                case 1: CreateSpamNotification(ref lastInterval, ref JokeCurrentID, (int)NotificationType.JOKES, instant); ++createdSpamCount; break;
                case 2: CreateSpamNotification(ref lastInterval, ref DecoyCurrentID, (int)NotificationType.DECOY, instant); ++createdSpamCount; break;
            }
            // Without filler items (3, 4, 5 with texts) nothing advances: stop instead of hanging.
            misses = lastInterval == before ? misses + 1 : 0;
        }
    }
    /// <summary>
    /// Returns the largest useful interval, or 0 if there is none, and empties the list so the next
    /// CreateAll starts fresh.
    /// </summary>
    private static int CalculateLastUsefulNotification()
    {
        int res = (listOfUsefulIntervals.Count > 0) ? listOfUsefulIntervals.Max() : 0;
        listOfUsefulIntervals.Clear(); // after analyzing we don't have due to store one
        return res;
    }

    /// <summary>
    /// Library texts are grouped in threes: one group is picked at random and its three texts are
    /// scheduled one step apart. Example: 9 texts give groups 0 to 2, and group 1 schedules texts
    /// 3, 4 and 5. An item with fewer than 3 texts adds nothing, which the caller counts as a miss.
    /// </summary>
    private static void CreateHistorySpamNotification(ref int interval, bool instant = false)
    {
        var item = NotificationLibrary.Instance.GetItem((int)NotificationType.HISTORY);
        if (item == null || item.text == null || item.text.Length < 3) return;

        int notificationToCreate = 3;
        int historyId = UnityEngine.Random.Range(0, item.text.Length / notificationToCreate); // we coded history as group by 3 notification
        int beginHistoryIndex = notificationToCreate * historyId;

        if (item == null) return;

        for (int i = beginHistoryIndex; i < beginHistoryIndex + notificationToCreate; ++i)
        {
            // Each step adds to the previous, possibly night-adjusted, interval, so the three
            // entries stay in order.
            int newInterval = interval + (item.interval > 0 ? item.interval : 3600 * 24);
            var content = item.text[i];
            notifiesToSent.Add(HistoryCurrentID, content.uniqId, Macros.Pet(content.shortMessage), Macros.Pet(content.title), Macros.Pet(content.message), ref newInterval, "ic_stat_01_4");
            interval = newInterval;
            AddToList(HistoryCurrentID, content.uniqId, newInterval);
            ++HistoryCurrentID;
        }
    }

    /// <summary>
    /// Schedules one random text of the item one step after interval. It takes its id from the
    /// chain counter passed by ref and advances both.
    /// </summary>
    private static void CreateSpamNotification(ref int interval, ref int notificationCurrentID, int notifID, bool instant = false)
    {
        var item = NotificationLibrary.Instance.GetItem(notifID);
        if (item == null || item.text == null || item.text.Length == 0) return;

        int newInterval = interval + (item.interval > 0 ? item.interval : 3600 * 24);
        var content = item.text.GetRandomElement();
        notifiesToSent.Add(notificationCurrentID, content.uniqId, Macros.Pet(content.shortMessage), Macros.Pet(content.title), Macros.Pet(content.message), ref newInterval, "ic_stat_01_4");
        interval = newInterval;
        AddToList(notificationCurrentID, content.uniqId, newInterval);
        ++notificationCurrentID;
    }

    /// <summary>
    /// Order matters: the three useful builders fill listOfUsefulIntervals before the spam chain
    /// reads it.
    /// </summary>
    public static void CreateAll(bool instant = false)
    {
        notifiesToSent.Clear();
        CreateLivesRespawnNotifications(instant);
        CreateDecorIsRipe(instant);
        CreateDailyBonus(instant);
        CreateSpamNotifications(instant);

        // The whole buffer goes to the plugin in a single call and stays in place until the next
        // CreateAll clears it.
        LocalNotification.CreateAll(notifiesToSent.id.ToArray(),
            notifiesToSent.subId.ToArray(),
            notifiesToSent.notifyBar.ToArray(),
            notifiesToSent.title.ToArray(),
            notifiesToSent.description.ToArray(),
            notifiesToSent.interval.ToArray(),
            notifiesToSent.images.ToArray(),
            notifiesToSent.categories.ToArray());
    }

    /// <summary>
    /// Pairs each base id with a count for the plugin. Single notifications get 1, and the history,
    /// joke and decoy blocks get 450, 150 and 150.
    /// </summary>
    public static void CancelAllSent()
    {
        Dictionary<int, int> keyValuePairs = new Dictionary<int, int>();

        keyValuePairs.Add(1, 1);
        keyValuePairs.Add(2, 1);
        keyValuePairs.Add(6, 1);
        keyValuePairs.Add(7, 1);

        keyValuePairs.Add(3000, 450);
        keyValuePairs.Add(4000, 150);
        keyValuePairs.Add(5000, 150);

        LocalNotification.CancelSentAll(keyValuePairs.Keys.ToArray(), keyValuePairs.Values.ToArray());
    }

    #region HelpFunc
    /// <summary>
    /// Records a notification event in the log table, with the state "send" by default.
    /// </summary>
    private static void AddLog(int id, int subId, string state = "send")
    {
        LogManager.Instance.Table.AddNotification(id, subId, state);
    }

    /// <summary>
    /// Converts a delay in seconds to an absolute time by adding the current timestamp before
    /// saving.
    /// </summary>
    private static void AddToList(int id, int subId, long time)
    {
        time += PFExtension.GetTimestamp();
        UserData.Instance.notification.AddNotification(id, subId, time);
    }
    #endregion
}
