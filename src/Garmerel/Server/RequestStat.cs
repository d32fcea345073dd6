/*
 * Sends the gameplay statistics log to the server as one request. Log stores the given log in a
 * static field. GetLogQuery reads that field, wraps each log list in a labelled message and joins
 * their JSON into one array string. The finished query is handed to the server only inside the
 * callback given to SharedPrefs.GenerateUniqueId. The static field must be assigned before
 * GetLogQuery runs, which is why Log sets it first.
 */
using UnityEngine;
using Garmerel.Native.Crossplatform;


namespace Garmerel.Server
{
    public class RequestStat : Request
    {
        /// <summary>
        /// Each request class declares its own static method field; Log reads this one and appends
        /// ".log", producing "stat.log".
        /// </summary>
        protected static string method = "stat";

        /// <summary>
        /// Shared by all calls; each Log call replaces it, and GetLogQuery takes no parameter, so
        /// it reads whichever log was stored last.
        /// </summary>
        private static LogTable _log;
    
        public RequestStat()
        {}
        
        /// <summary>
        /// callback may be null and is forwarded unchanged to TrySendRequest, along with the
        /// CanvasResponse type expected back.
        /// </summary>
        public static void Log(LogTable log, System.Action<ResponseStatus, CanvasResponse> callback = null)
        {
            _log = log;

            // The whole message string is serialized here, before the deferred send, so later
            // changes to the log lists do not alter what this request carries.
            var query = GetLogQuery();
            query.platform = DeviceInfo.Platform;            
            query.method = method + ".log";
            
            // Only the send waits on SharedPrefs.GenerateUniqueId; the query captured by the
            // lambda is already complete, including the platform and method set above.
            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Server.Instance.TrySendRequest(query, callback);
            });
        }   

        /// <summary>
        /// Every field of the log goes into every request: a type whose list is empty still appears
        /// as an entry, so the server always receives the same set of labels.
        /// </summary>
        protected static Query GetLogQuery()
        {                        
            var query = new Query();

            // Sessions use their own message class because their entries are SessionLogTable
            // rather than ActionLogTable.
            var session = new SessionMessage()
            {
                type = "sessions",
                data = _log.sessions,
            };

            var boostBuy = new ActionMessage()
            {
                type = "boost_buy",
                data = _log.boostBuy
            };

            var boostSpend = new ActionMessage()
            {
                type = "boost_spend",
                data = _log.boostSpend
            };

            var viral = new ActionMessage()
            {
                type = "virality",
                data = _log.virality
            };

            var buff = new ActionMessage()
            {
                type = "buff",
                data = _log.buff
            };

            var quest = new ActionMessage()
            {
                type = "quest",
                data = _log.quest
            };

            var level = new ActionMessage()
            {
                type = "level",
                data = _log.level
            };

            var eventLevel = new ActionMessage()
            {
                type = "event",
                data = _log.eventLevel
            };

            var autoEventLevel = new ActionMessage()
            {
                type = "last_level_event",
                data = _log.autoEventLevel
            };

            var superLevel = new ActionMessage()
            {
                type = "super_level",
                data = _log.superLevel
            };

            var clickEvent = new ActionMessage()
            {
                type = "click_event_button",
                data = _log.clickEventButton
            };

            var clickSuperEvent = new ActionMessage()
            {
                type = "super_event_click_button",
                data = _log.clickSuperEventButton
            };

            var daily = new ActionMessage()
            {
                type = "daily",
                data = _log.daily
            };

            var chest = new ActionMessage()
            {
                type = "chest",
                data = _log.chest
            };

            var tutorial = new ActionMessage()
            {
                type = "tutorial",
                data = _log.tutorial
            };

            var freeBoostBuy = new ActionMessage()
            {
                type = "free_boost_buy",
                data = _log.freeBoostBuy
            };

            var freeBoostSpend = new ActionMessage()
            {
                type = "free_boost_spend",
                data = _log.freeBoostSpend
            };

            var interaction = new ActionMessage()
            {
                type = "interaction",
                data = _log.interaction
            };

            var feed = new ActionMessage()
            {
                type = "feed",
                data = _log.feed
            };
            
            var notifications = new ActionMessage()
            {
                type = "notification",
                data = _log.notifications
            };
            
            var popup = new ActionMessage()
            {
                type = "popup",
                data = _log.popup
            };

            var achievement = new ActionMessage()
            {
                type = "achievement",
                data = _log.achievement
            };

            var authorize = new ActionMessage()
            {
                type = "authorize",
                data = _log.authorize
            };

            // Payments likewise need PaymentMessage for their PaymentLogTable entries.
            var payments = new PaymentMessage()
            {
                type = "payments",
                data = _log.payments
            };

            // Here the JSON label "rename_window" carries the petRename list, so the type string
            // and the LogTable field name differ.
            var renameWindow = new ActionMessage()
            {
                type = "rename_window",
                data = _log.petRename
            };
            
            
            var decor = new ActionMessage()
            {
                type = "decor",
                data = _log.decor
            };
            
            var pig = new ActionMessage()
            {
                type = "pig",
                data = _log.pig
            };
            
            var skinChest = new ActionMessage()
            {
                type = "skin_chest",
                data = _log.skinChest
            };

            var skin = new ActionMessage()
            {
                type = "skin",
                data = _log.skin
            };

            var ads = new ActionMessage()
            {
                type = "ads",
                data = _log.advertisment
            };

            // JsonUtility serializes one object at a time, so the array is assembled by hand: each
            // message becomes {"type":...,"data":[...]} and they are joined with commas inside
            // brackets. The array order follows this concatenation, not the declarations above;
            // quest, for example, comes after chest.
            query.Add("message", "[" 
                                 + JsonUtility.ToJson(session) + "," 
                                 + JsonUtility.ToJson(boostBuy) + "," 
                                 + JsonUtility.ToJson(boostSpend) + "," 
                                 + JsonUtility.ToJson(viral) + "," 
                                 + JsonUtility.ToJson(buff) + ","
                                 + JsonUtility.ToJson(level) + ","
                                 + JsonUtility.ToJson(eventLevel) + ","
                                 + JsonUtility.ToJson(autoEventLevel) + ","
                                 + JsonUtility.ToJson(superLevel) + ","
                                 + JsonUtility.ToJson(clickEvent) + ","
                                 + JsonUtility.ToJson(clickSuperEvent) + ","
                                 + JsonUtility.ToJson(daily) + ","
                                 + JsonUtility.ToJson(chest) + ","
                                 + JsonUtility.ToJson(quest) + ","
                                 + JsonUtility.ToJson(tutorial) + ","
                                 + JsonUtility.ToJson(freeBoostBuy) + ","
                                 + JsonUtility.ToJson(freeBoostSpend) + ","
                                 + JsonUtility.ToJson(interaction) + ","
                                 + JsonUtility.ToJson(feed) + ","
                                 + JsonUtility.ToJson(notifications) + ","
                                 + JsonUtility.ToJson(popup) + ","
                                 + JsonUtility.ToJson(achievement) + ","
                                 + JsonUtility.ToJson(authorize) + ","
                                 + JsonUtility.ToJson(payments) + ","
                                 + JsonUtility.ToJson(renameWindow) + ","
                                 + JsonUtility.ToJson(decor) + ","
                                 + JsonUtility.ToJson(pig) + ","
                                 + JsonUtility.ToJson(skinChest) + ","
                                 + JsonUtility.ToJson(skin) + ","
                                 + JsonUtility.ToJson(ads) + 
                                 "]");
            
            // Runs after the message is added; the query it leaves is what Log sends.
            AddRequiredFields(ref query);

            return query;
        }
    }

    /// <summary>
    /// Serialized by JsonUtility through its public fields: type becomes the label and data the
    /// list of entries.
    /// </summary>
    public class SessionMessage
    {
        public string type;
        public System.Collections.Generic.List<LogTable.SessionLogTable> data;
    }

    /// <summary>
    /// Shared shape for every action statistic; only the type label tells one list from another.
    /// </summary>
    public class ActionMessage
    {
        public string type;
        public System.Collections.Generic.List<LogTable.ActionLogTable> data;
    }

    public class PaymentMessage
    {
        public string type;
        public System.Collections.Generic.List<LogTable.PaymentLogTable> data;
    }
}
