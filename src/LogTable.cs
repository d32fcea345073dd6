/*
 * Collects analytics entries for the game in per-category lists and asks the log manager to send
 * after they are recorded. Each Add method builds one entry from the nested log table types and
 * appends it to its own list; nearly all of them then call LogManager.Instance.TrySend(). The base
 * constructor of every entry snapshots device, account, currency and level state when the entry is
 * created, so each entry describes the player at the moment the event was logged. IsEmpty reports
 * whether any list still holds entries, and GetPlace maps the current scene to a numeric place
 * code.
 */
using Garmerel.Native.Crossplatform;
using ZalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable with public list fields, so the whole table and every pending entry can be
/// serialized as one object; each list starts empty rather than null, so the Add methods and
/// IsEmpty never meet a null list.
/// </summary>
[Serializable]
public class LogTable
{
    /// <summary>
    /// Session entries use their own type, which adds inactivity, duration and boost inventory
    /// fields to the shared snapshot.
    /// </summary>
    public List<SessionLogTable> sessions = new List<SessionLogTable>();

    /// <summary>
    /// All action categories share ActionLogTable; each Add method fills only the fields its event
    /// needs and leaves the others at 0, null or status "none".
    /// </summary>
    public List<ActionLogTable> boostBuy = new List<ActionLogTable>();
    public List<ActionLogTable> boostSpend = new List<ActionLogTable>();
    public List<ActionLogTable> virality = new List<ActionLogTable>();
    public List<ActionLogTable> buff = new List<ActionLogTable>();
    public List<ActionLogTable> level = new List<ActionLogTable>();
    public List<ActionLogTable> eventLevel = new List<ActionLogTable>();
    public List<ActionLogTable> autoEventLevel = new List<ActionLogTable>();
    public List<ActionLogTable> superLevel = new List<ActionLogTable>();
    public List<ActionLogTable> clickEventButton = new List<ActionLogTable>();
    public List<ActionLogTable> clickSuperEventButton = new List<ActionLogTable>();
    public List<ActionLogTable> daily = new List<ActionLogTable>();
    public List<ActionLogTable> quest = new List<ActionLogTable>();
    public List<ActionLogTable> chest = new List<ActionLogTable>();
    public List<ActionLogTable> tutorial = new List<ActionLogTable>();
    public List<ActionLogTable> freeBoostBuy = new List<ActionLogTable>();
    public List<ActionLogTable> freeBoostSpend = new List<ActionLogTable>();
    public List<ActionLogTable> interaction = new List<ActionLogTable>();
    public List<ActionLogTable> feed = new List<ActionLogTable>();
    public List<ActionLogTable> notifications = new List<ActionLogTable>();
    public List<ActionLogTable> popup = new List<ActionLogTable>();
    public List<ActionLogTable> achievement = new List<ActionLogTable>();
    public List<ActionLogTable> authorize = new List<ActionLogTable>();
    /// <summary>
    /// Payments are the one category stored as PaymentLogTable rather than ActionLogTable.
    /// </summary>
    public List<PaymentLogTable> payments = new List<PaymentLogTable>();
    public List<ActionLogTable> petRename = new List<ActionLogTable>();
    public List<ActionLogTable> decor = new List<ActionLogTable>();
    public List<ActionLogTable> pig = new List<ActionLogTable>();
    public List<ActionLogTable> skinChest = new List<ActionLogTable>();
    public List<ActionLogTable> skin = new List<ActionLogTable>();
    public List<ActionLogTable> advertisment = new List<ActionLogTable>();

    /// <summary>
    /// A sessionId of -1 keeps the session counter that the base constructor reads from user data;
    /// any value of 0 or more replaces it. No send is requested here.
    /// </summary>
    public void AddSession(int sessionId = -1)
    {
        sessions.Add(new SessionLogTable(sessionId));
    }

    /// <summary>
    /// Drops the most recently added session entry; with no sessions it does nothing, so calling it
    /// twice cannot throw.
    /// </summary>
    public void RemoveSession()
    {
        if (sessions.Count > 0)
        {
            sessions.RemoveAt(sessions.Count - 1);
        }
    }

    /// <summary>
    /// boostPlace is stored by its enum name, so renaming a BoostBuyPlace member changes the text
    /// that is logged. levelId and levelOrder go to level_id and level, overwriting the values the
    /// base constructor took from the level screen.
    /// </summary>
    public void AddBoostBuy(int levelId, int levelOrder, int boostId, int spentPaws, int spentCrystals, ActionLogTable.BoostBuyPlace boostPlace, int turns, int[] conditionID, int[] conditionProgress)
    {
        boostBuy.Add(new ActionLogTable()
        {
            level_id = levelId,
            level = levelOrder,
            boost_id = boostId,
            soft_spend = spentPaws,
            hard_spend = spentCrystals,
            boost_place = boostPlace.ToString(),
            turns = turns,
            condition_id = conditionID,
            condition_progress = conditionProgress
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// turns defaults to 0 for callers that have no turn count; level_id and level are overwritten
    /// with the values passed in.
    /// </summary>
    public void AddBoostSpend(int levelId, int levelOrder, int boostId, int spentPaws, int spentCrystals, int turns = 0, int[] conditionID = null, int[] conditionProgress = null)
    {
        boostSpend.Add(new ActionLogTable()
        {
            level_id = levelId,
            level = levelOrder,
            boost_id = boostId,
            soft_spend = spentPaws,
            hard_spend = spentCrystals,
            turns = turns
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Free boost entries carry no level fields, so level_id and level keep the base snapshot of
    /// the level screen.
    /// </summary>
    public void AddFreeBoostSpend(int boostId, int spentPaws, int spentCrystals, int turns, int[] conditionID, int[] conditionProgress)
    {
        freeBoostSpend.Add(new ActionLogTable()
        {
            boost_id = boostId,
            soft_spend = spentPaws,
            hard_spend = spentCrystals,
            turns = turns
        });
        LogManager.Instance.TrySend();
    }

    public void AddFreeBoostBuy(int boostId, int spentPaws, int spentCrystals, int turns, int[] conditionID, int[] conditionProgress)
    {
        freeBoostBuy.Add(new ActionLogTable()
        {
            boost_id = boostId,
            soft_spend = spentPaws,
            hard_spend = spentCrystals,
            turns = turns
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Only the level id and order are set; everything else comes from the base snapshot.
    /// </summary>
    public void AddVirality(int levelId, int levelOrder)
    {
        virality.Add(new ActionLogTable()
        {
            level_id = levelId,
            level = levelOrder
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Spending is split into soft_spend for paws and hard_spend for crystals, the same split the
    /// boost methods use.
    /// </summary>
    public void AddBuff(int levelId, int levelOrder, int buffId, int spentPaws, int spentCrystals)
    {
        buff.Add(new ActionLogTable()
        {
            level_id = levelId,
            level = levelOrder,
            buff_id = buffId,
            soft_spend = spentPaws,
            hard_spend = spentCrystals
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Only isFirstWin pulls in extra data: when true, key holds the currency drop of the first-win
    /// event, read at call time; otherwise key is 0. The condition and boost arrays default to null
    /// and are stored as given.
    /// </summary>
    public void AddLevel(ActionLogTable.ActionLogTableStatus status, int duration = 0, int gainPaws = 0, int gainCrystals = 0, int turns = 0, int[] conditionsId = null, int[] conditionsPercentage = null, int hardSpend = 0, int[] boostIds = null, int[] boostCount = null, bool isFirstWin = false)
    {
        ActionLogTable levelProgress = new ActionLogTable()
        {
            status = status.ToString(),
            duration = duration,
            soft_gain = gainPaws,
            hard_gain = gainCrystals,
            turns = turns,
            condition_id = conditionsId,
            condition_progress = conditionsPercentage,
            hard_spend = hardSpend,
            event_boost_ids = boostIds,
            event_boost_count = boostCount,
            key = isFirstWin == true ? UserData.Instance.events.FirstWinEvent.GetCurrencyDrop() : 0
        };

        level.Add(levelProgress);
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// dropKey is stored in key; the boost and condition arrays default to null when not passed.
    /// </summary>
    public void AddEventLevel(ActionLogTable.ActionLogTableStatus status, int duration = 0, int gainPaws = 0, int gainCrystals = 0, int turns = 0, int[] eventBoostIds = null, int[] eventBoostCount = null, int dropKey = 0, int[] conditionsId = null, int[] conditionsPercentage = null)
    {
        eventLevel.Add(new ActionLogTable()
        {
            status = status.ToString(),
            duration = duration,
            soft_gain = gainPaws,
            hard_gain = gainCrystals,
            turns = turns,
            event_boost_ids = eventBoostIds,
            event_boost_count = eventBoostCount,
            key = dropKey,
            condition_id = conditionsId,
            condition_progress = conditionsPercentage
        });

        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Same fields as AddEventLevel, plus step, which holds the order passed in.
    /// </summary>
    public void AddAutoEventLevel(ActionLogTable.ActionLogTableStatus status, int order, int duration = 0, int gainPaws = 0, int gainCrystals = 0, int turns = 0, int[] eventBoostIds = null, int[] eventBoostCount = null, int dropKey = 0, int[] conditionsId = null, int[] conditionsPercentage = null)
    {
        autoEventLevel.Add(new ActionLogTable()
        {
            status = status.ToString(),
            step = order,
            duration = duration,
            soft_gain = gainPaws,
            hard_gain = gainCrystals,
            turns = turns,
            event_boost_ids = eventBoostIds,
            event_boost_count = eventBoostCount,
            key = dropKey,
            condition_id = conditionsId,
            condition_progress = conditionsPercentage
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// turns_start and the three crystal arrays are used only by this category; the arrays are
    /// stored by reference as passed.
    /// </summary>
    public void AddSuperLevel(ActionLogTable.ActionLogTableStatus status, int startTurns = 0, int[] crystalIDs = null, int[] crystalCounts = null, int duration = 0, int gainPaws = 0, int gainCrystals = 0, int turns = 0, int[] crystalCollecteds = null)
    {
        superLevel.Add(new ActionLogTable()
        {
            status = status.ToString(),
            duration = duration,
            soft_gain = gainPaws,
            hard_gain = gainCrystals,
            turns = turns,
            turns_start = startTurns,
            crystals_id = crystalIDs,
            crystals_count = crystalCounts,
            crystals_collected = crystalCollecteds
        });
        LogManager.Instance.TrySend();
    }

    public void AddClickEventButton()
    {
        // Stays 0 when there is no usual event item, so an event_ended of 0 marks a click with no
        // active event; otherwise it holds the item's end value multiplied by 1000.
        long lifetime = 0;
        EventLibItem eventItem = UserData.Instance.events.UsualEvent.EventItem;

        if (eventItem != null)
        {
            lifetime = eventItem.end * 1000;
        }


        clickEventButton.Add(new ActionLogTable()
        {
           event_ended  = lifetime       
        });
        LogManager.Instance.TrySend();
    }

    public void AddClickSuperEventButton()
    {
        // Same as AddClickEventButton, but reads the super level event; it also stays 0 when that
        // event has no item.
        long lifetime = 0;

        EventLibItem superItem = UserData.Instance.events.SuperLevelEvent.EventItem;
        if (superItem != null)
        {
            lifetime = superItem.end * 1000;
        }

        clickSuperEventButton.Add(new ActionLogTable()
        {
            event_ended = lifetime
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// The day goes into step and the daily item id into substep, reusing the generic fields.
    /// </summary>
    public void AddDaily(int day, int dailyItemId)
    {
        daily.Add(new ActionLogTable()
        {
            step = day,
            substep = dailyItemId
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// The boost id and the soft and hard amounts are the chest's rewards, so they use the gain
    /// fields rather than the spend fields.
    /// </summary>
    public void AddChest(int boostId, int earnedPaws, int earnedCrystals)
    {
        chest.Add(new ActionLogTable()
        {
            boost_id = boostId,
            soft_gain = earnedPaws,
            hard_gain = earnedCrystals
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// A quest entry can hold spending and rewards together; each amount goes to its own soft or
    /// hard, spend or gain field.
    /// </summary>
    public void AddQuest(int questId, int objectId, int spentPaws, int spentCrystals, int earnedPaws, int earnedCrystals)
    {
        quest.Add(new ActionLogTable()
        {
            quest_id = questId,
            object_id = objectId,
            soft_spend = spentPaws,
            hard_spend = spentCrystals,
            soft_gain = earnedPaws,
            hard_gain = earnedCrystals
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Stores only the tutorial step number in step.
    /// </summary>
    public void AddTutorial(int step)
    {
        tutorial.Add(new ActionLogTable()
        {
            step = step
        });
    }

    /// <summary>
    /// The four ids are stored as passed; key here is the caller's value, not a currency drop.
    /// </summary>
    public void AddInteraction(int decorId, int feedId, int animalId, int key)
    {
        interaction.Add(new ActionLogTable()
        {
            decor_id = decorId,
            feed_id = feedId,
            animal_id = animalId,
            key = key
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// The crystals received from feeding go into hard_recieve, a field that no other Add method
    /// here fills.
    /// </summary>
    public void AddFeed(int feedId, int hardRecieve, int animalId)
    {
        feed.Add(new ActionLogTable()
        {
            feed_id = feedId,
            hard_recieve = hardRecieve,
            animal_id = animalId
        });
        LogManager.Instance.TrySend();
    }
    
    /// <summary>
    /// Unlike the enum-based methods, status here is a string from the caller, written as is.
    /// </summary>
    public void AddNotification(int id, int subId, string state)
    {
        notifications.Add(new ActionLogTable(){
            push_id = id,
            sub_push_id = subId,
            status = state
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// The bank id is logged in object_id; place defaults to an empty string rather than null.
    /// </summary>
    public void AddPopup(ActionLogTable.PopupWindow window, int bankId, ActionLogTable.ActionLogTableStatus status, string place = "")
    {
        popup.Add(new ActionLogTable()
        {
            window = window.ToString(),
            object_id = bankId,
            status = status.ToString(),
            place = place,
        });
        LogManager.Instance.TrySend();
    }
    
    /// <summary>
    /// The achievement id reuses the step field.
    /// </summary>
    public void AddAchievement(int id)
    {
        achievement.Add(new ActionLogTable() { step = id });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// place and eventLevelId are 0 when the caller does not pass them.
    /// </summary>
    public void AddPayment(int bankId, int currencyCount, int place = 0, int eventLevelId = 0)
    {
        payments.Add(new PaymentLogTable()
        {
            bank_id = bankId,
            currency = currencyCount,
            event_level_id = eventLevelId,
            place = place
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Sets no event-specific fields; the base snapshot of ids and device data is the whole record.
    /// </summary>
    public void AddAuthorize()
    {
        authorize.Add(new ActionLogTable());
        LogManager.Instance.TrySend();
    }   

    /// <summary>
    /// The window status is stored by its enum name, and the duration is stored as passed.
    /// </summary>
    public void AddRenameWindow(ActionLogTable.ActionLogTableStatus _status, int _duration)
    {
        petRename.Add(new ActionLogTable() 
        {
            status  = _status.ToString(),
            duration = _duration
        });
        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// decorStyleId is stored in decor_id_old, and quest_id comes from the last completed quest at
    /// call time, not from an argument.
    /// </summary>
    public void AddDecor(int decorId, int decorStyleId, int softSpent = 0)
    {
        decor.Add(new ActionLogTable()
        {
            decor_id = decorId,
            decor_id_old = decorStyleId,
            quest_id = UserData.Instance.quest.GetLastCompleted(),
            soft_spend = softSpent,
        });

        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Almost every field is read from the money box offer at call time: step holds the offer item
    /// id, animal_id the pig counter, duration the offer's TimeOfAction(true), and
    /// crystals_collected the current crystal count as a one-element array.
    /// </summary>
    public void AddPig(string status, bool isEnded, int hardGain = 0)
    {
        // event_ended is the current millisecond timestamp only when isEnded is true, and 0
        // otherwise. crystals_count holds the minimum crystal limit when the pig substep is 1 and
        // the maximum limit for any other substep.
        pig.Add(new ActionLogTable()
        {
            activation_stamp = UserData.Instance.moneyBoxOffer.ActivationStamp,
            hard_gain = hardGain,
            step = UserData.Instance.moneyBoxOffer.OfferItem.id,
            substep = UserData.Instance.moneyBoxOffer.GetPigSubstep(),
            status = status,
            animal_id = UserData.Instance.moneyBoxOffer.PigCounter,
            duration = UserData.Instance.moneyBoxOffer.TimeOfAction(true),
            event_ended = isEnded == true ? PFExtension.GetTimestampInMilliseconds() : 0,
            crystals_count = UserData.Instance.moneyBoxOffer.GetPigSubstep() == 1 ? new int[] { UserData.Instance.moneyBoxOffer.GetMinCrystalLimit() } : new int[] { UserData.Instance.moneyBoxOffer.GetMaxCrystalLimit() },
            crystals_collected = new int[] { UserData.Instance.moneyBoxOffer.CrystalCount }
        });

        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// The reward totals come from the drop: currency as hard_gain, keys as key, and skin and boost
    /// ids as arrays. substep is the user's counter for this chest id, read when the entry is
    /// logged.
    /// </summary>
    public void AddSkinChest(VisualizeDrop drop, int chestId, string status)
    {
        skinChest.Add(new ActionLogTable()
        {
            hard_gain = drop.CurrencyCount,
            step = chestId,
            substep = UserData.Instance.chestSkin.GetCounter(chestId),
            status = status,
            petskins_id = drop.GetSkinsIds().ToArray(),
            event_boost_ids = drop.GetBoostsIds().ToArray(),
            key = drop.KeysCount
        });

        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// status is always the literal "set". petskins_id lists the skin ids returned by the user's
    /// pet skin data at this moment, not just the applied one.
    /// </summary>
    public void AddSkin(PetSkinLibItem libItem)
    {
        skin.Add(new ActionLogTable()
        {
            object_id = libItem.id,
            status = "set",
            animal_id = libItem.pet,
            petskins_id = UserData.Instance.petSkin.GetSkinIds().ToArray()
        });

        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// The status picks two fields. An end_watch entry gets hard_gain from the hard currency of the
    /// first ad drop in settings, and any other status gets 0. A closed entry takes step from the
    /// window-opens counter, and every other status takes it from the shows counter.
    /// </summary>
    public void AddAdvertisment(UserAdsData.Status status)
    {
        advertisment.Add(new ActionLogTable()
        {
            status = status.ToString(),
            hard_gain = status == UserAdsData.Status.end_watch == true ? SettingsLibrary.Instance.client.unityAds.drop[0].GetCurrencyCount(CurrencyManager.Currency.Hard) : 0,
            step = status == UserAdsData.Status.closed ? UserData.Instance.ads.WindowOpensCounter : UserData.Instance.ads.ShowsCounter
        });

        LogManager.Instance.TrySend();
    }

    /// <summary>
    /// Returns true only when all thirty lists are empty. A list added to the class needs its own
    /// check here, or its entries will not count toward this test.
    /// </summary>
    public bool IsEmpty()
    {
        if (sessions.Count > 0) return false;
        if (boostBuy.Count > 0) return false;
        if (boostSpend.Count > 0) return false;
        if (virality.Count > 0) return false;
        if (buff.Count > 0) return false;
        if (level.Count > 0) return false;
        if (eventLevel.Count > 0) return false;
        if (autoEventLevel.Count > 0) return false;
        if (superLevel.Count > 0) return false;
        if (clickEventButton.Count > 0) return false;
        if (clickSuperEventButton.Count > 0) return false;
        if (daily.Count > 0) return false;
        if (quest.Count > 0) return false;
        if (chest.Count > 0) return false;
        if (tutorial.Count > 0) return false;
        if (freeBoostBuy.Count > 0) return false;
        if (freeBoostSpend.Count > 0) return false;
        if (interaction.Count > 0) return false;
        if (feed.Count > 0) return false;
        if (notifications.Count > 0) return false;
        if (popup.Count > 0) return false;
        if (achievement.Count > 0) return false;
        if (authorize.Count > 0) return false;
        if (payments.Count > 0) return false;
        if (petRename.Count > 0) return false;
        if (decor.Count > 0) return false;
        if (pig.Count > 0) return false;
        if (skinChest.Count > 0) return false;
        if (skin.Count > 0) return false;
        if (advertisment.Count > 0) return false;

        return true;
    }

    /// <summary>
    /// Returns 1 on a location scene, 3 on a level scene whose level is finished, and 2 for
    /// everything else, including an unfinished level. The &amp;&amp; short-circuits, so
    /// LevelScreen.Instance is read only when the current scene is a level scene.
    /// </summary>
    public int GetPlace()
    {
        if (ScenesInfo.CurrentScene.IsLocation == true)
        {
            return 1;
        }
        else if (ScenesInfo.CurrentScene.IsLevelScene == true && LevelScreen.Instance.Level.isFinished == true)
        {
            return 3;
        }
        
        return 2;
    }

    /// <summary>
    /// Shared header of every entry. All values are captured in this constructor, which runs before
    /// any derived constructor and before the caller's object initializer.
    /// </summary>
    [Serializable]
    public class BaseLogTable
    {
        public long client_date;
        public long client_stamp;
        public string platform;
        public string subplatform;
        public string platform_id;
        public string auth_id;
        public string social_id;
        public int session_id;
        public string country;
        public string sex;
        public int age;
        public string lang;
        public string device;
        public string os;
        public string os_version;
        public string resolution;
        public string tf_dxt5;
        public string tf_etc2;
        public string tf_pvrtc;
        public string tf_astc;
        public int system_memory_size; 
        public string graphics_device_name;
        public string graphics_device_vendor;
        public string graphics_device_version;
        public int graphics_memory_size;
        public int graphics_shader_level;
        public string client_version;
        public int soft;
        public int hard;
        public int level;
        public int keys;
        public int level_id;
        public int level_max;
        public int level_id_max;

        public BaseLogTable()
        {
            // The two timestamps come from separate calls, so they can differ slightly.
            client_date = PFExtension.GetTimestampInMilliseconds();
            client_stamp = PFExtension.GetTimestampInMilliseconds();

            platform = DeviceInfo.Platform;
            // The platform value "local" is logged as an empty subplatform; any other value is
            // copied as is.
            subplatform = SettingsManager.GetPlatform() == "local" ? string.Empty : SettingsManager.GetPlatform();
            platform_id = SharedPrefs.UniqueId;
            auth_id = SettingsManager.GetId();

            // SessionLogTable may overwrite this afterwards with an explicit id.
            session_id = UserData.Instance.session.counter;

            lang = SettingsManager.GetLanguage();
            device = SystemInfo.deviceModel;
            // Reduces the OS string to a family name: any string containing "iPhone" becomes
            // "iPhone OS", any containing "Android" becomes "Android OS", and any other string
            // stays whole.
            os = SystemInfo.operatingSystem.Contains("iPhone") ? "iPhone OS" : (SystemInfo.operatingSystem.Contains("Android") ? "Android OS" : SystemInfo.operatingSystem);
            // Strips the family prefix to leave only the version, e.g. "Android OS 13" gives "13".
            // This test needs "iPhone OS " with a trailing space, so a string that matched
            // "iPhone" above but lacks that prefix keeps its full text here.
            os_version = SystemInfo.operatingSystem.Contains("iPhone OS ") ? SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty) : (SystemInfo.operatingSystem.Contains("Android OS ") ? SystemInfo.operatingSystem.Replace("Android OS ", string.Empty) : SystemInfo.operatingSystem);
            resolution = Screen.currentResolution.width.ToString() + "x" + Screen.currentResolution.height.ToString();
            // Each format flag is the bool's ToString, so it is stored as "True" or "False".
            tf_dxt5 = SystemInfo.SupportsTextureFormat(TextureFormat.DXT5).ToString();
            tf_etc2 = SystemInfo.SupportsTextureFormat(TextureFormat.ETC2_RGBA8).ToString();
            tf_pvrtc = SystemInfo.SupportsTextureFormat(TextureFormat.PVRTC_RGBA4).ToString();
            tf_astc = SystemInfo.SupportsTextureFormat(TextureFormat.ASTC_RGBA_12x12).ToString();
            system_memory_size = SystemInfo.systemMemorySize;
            graphics_device_name = SystemInfo.graphicsDeviceName;
            graphics_device_vendor = SystemInfo.graphicsDeviceVendor;
            graphics_device_version = SystemInfo.graphicsDeviceVersion;
            graphics_memory_size = SystemInfo.graphicsMemorySize;
            graphics_shader_level = SystemInfo.graphicsShaderLevel;
            client_version = DeviceInfo.BundleVersion + "." + DeviceInfo.VersionCode;
            soft = UserData.Instance.money.GetCount(CurrencyManager.Currency.Soft);
            hard = UserData.Instance.money.GetCount(CurrencyManager.Currency.Hard);
            keys = UserData.Instance.money.GetCount(CurrencyManager.Currency.Key);
            // level_max and level_id_max describe the user's current progress level, while
            // level_id and level below describe the level that the level screen holds.
            level_max = UserData.Instance.levelProgress.GetCurrentLevel().order;
            level_id_max = UserData.Instance.levelProgress.GetCurrentLevel().id;
            level_id = LevelScreen.levelId;

            LevelLibItem currentLevelLibItem = LevelLibrary.Instance.GetItem(LevelScreen.levelId);
            // level is 0 when the level library has no item for that id.
            level = currentLevelLibItem != null ? currentLevelLibItem.order : 0;

            social_id = FacebookManager.Instance.UserId;
            sex = FacebookManager.Instance.Gender;

            // age stays 0 when no birthday is available.
            if (string.IsNullOrEmpty(FacebookManager.Instance.Birthday) == false)
            {
                DateTime born = DateTime.Parse(FacebookManager.Instance.Birthday);
                age = DateTime.Today.Year - born.Year;
                // Subtracts a year if this year's birthday has not come yet, e.g. someone born in
                // June with a year difference of 24, checked in March, gets 23.
                if (born > DateTime.Today.AddYears(-age)) age--;
            }
        }
    }

    [Serializable]
    public class SessionLogTable : BaseLogTable
    {
        public long inactivity;
        public long duration;
        public string boost_id;
        public string boost_count;
        public float boost_price;

        public SessionLogTable(int sessionId = -1)
        {
            // Only an explicit id of 0 or more replaces the counter set by the base constructor.
            if (sessionId > -1)
            {
                session_id = sessionId;
            }
            inactivity = UserData.Instance.session.inactivity;
            duration = UserData.Instance.session.duration;

            // Keys and values of the boost collection are joined separately into comma lists, e.g.
            // a collection holding 3→2 and 7→1 gives "3,7" and "2,1".
            boost_id = string.Join(",", Array.ConvertAll(UserData.Instance.boost.GetAll().Keys.ToArray(), x => x.ToString()));
            boost_count = string.Join(",", Array.ConvertAll(UserData.Instance.boost.GetAll().Values.ToArray(), x => x.ToString()));
            boost_price = 0;

            // Estimates the inventory's worth in crystals: each boost's pack price is divided by
            // the number of that boost in the pack, using integer division, then multiplied by the
            // owned count. E.g. a 100-crystal pack of 3 gives 33 per boost, and owning 2 adds 66.
            foreach (var item in UserData.Instance.boost.GetAll())
            {
                MarketLibItem marketLibItem = MarketLibrary.Instance.FindItemWithDropBoost(item.Key);
                int priceOfOneBooster = marketLibItem.Price.GetCrystals() / marketLibItem.GetDropBoostCount(item.Key);
                boost_price += priceOfOneBooster * item.Value;
            }
        }
    }

    [Serializable]
    public class ActionLogTable : BaseLogTable
    {
        /// <summary>
        /// Members are logged by name through ToString, so these names are the stored status
        /// strings.
        /// </summary>
        public enum ActionLogTableStatus
        {
            none = 0,
            start = 1,
            complete = 2,
            fail = 3,
            close = 4,
            buy = 5,
            apply = 6
        }

        public enum BoostBuyPlace
        {
            in_level_boost_buy,
            pre_level_boost_buy,
            lives_out_modal,
            INGAME,
            EXIT_WINDOW
        }

        public enum PopupWindow
        {
            Bank,
            MoneyBox,
            SkinChest,
            SkinEventOffer,
            FirstPayOffer,
            FailOffer,
            NewOffer,
            Offer
        }
        
        public int quest_id;

        public int boost_id;
        public string boost_ids;
        public string boost_count;

        public int buff_id;
        public int object_id;
        public int soft_gain;
        public int hard_gain;
        public int soft_spend;
        public int hard_spend;
        public int lives_count;
        public int step;
        public int substep;
        public string status;
        
        public int decor_id;
        public int feed_id;
        public int animal_id;
        public int hard_recieve;
        public int push_id;
        public int sub_push_id;
        public string window;

        public string boost_place;
        public int duration;
        public string place;
        public int turns;
        public int[] event_boost_ids;
        public int[] event_boost_count;
        public int key;
        public long event_ended;

        public long activation_stamp;

        public int[] condition_id;
        public int[] condition_progress;
        public int turns_start;
        public int[] crystals_id;
        public int[] crystals_count;
        public int[] crystals_collected;
        public int decor_id_old;

        public int[] petskins_id;

        /// <summary>
        /// Runs before the caller's object initializer, so status "none" is replaced whenever an
        /// Add method sets status. The boost id and count lists are snapshotted the same way as in
        /// SessionLogTable.
        /// </summary>
        public ActionLogTable()
        {
            status = ActionLogTableStatus.none.ToString();
            boost_ids = string.Join(",", Array.ConvertAll(UserData.Instance.boost.GetAll().Keys.ToArray(), x => x.ToString()));
            boost_count = string.Join(",", Array.ConvertAll(UserData.Instance.boost.GetAll().Values.ToArray(), x => x.ToString()));
        }
    }

    /// <summary>
    /// Adds bank id, currency amount, event level id and a numeric place to the base snapshot.
    /// </summary>
    [Serializable]
    public class PaymentLogTable : BaseLogTable
    {
        public int bank_id;
        public int currency;
        public int event_level_id;
        public int place;

    }
}
