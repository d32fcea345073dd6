/*
 * Keeps the player's whole game state in one object: a set of per-area sub-objects plus private
 * billing, geo and timing fields, reachable through the static Instance. State comes in from a
 * local JSON save (LoadFromSave) or from a server sync response (LoadFromSync). Each first clears
 * state and then passes the pieces on to the sub-objects. Save writes a SaveData snapshot to
 * PlayerPrefs. Rewards go through ApplyDrop into money, boosts, feed, pets and the first-pay
 * offer. Targeting checks test configured conditions against this state, and completed quests
 * decide which animations, skins and decor are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmerel.Native.Tracker;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

/// <summary>
/// User data instance
/// </summary>
public class UserData
{
    /// <summary>
    /// Player id, set from the save or from the sync response; TotalClear resets it to 0.
    /// </summary>
    public int id;

    public UserLivesData lives;
    public UserMoneyData money;
    public UserLevelProgressData levelProgress;
    public UserBoostData boost;
    /// <summary>
    /// Filled only through its own methods; Clear empties it, but neither load path restores it.
    /// </summary>
    public UserBoostData boostsFromPets;
    public UserPetData pets;
    /// <summary>
    /// Restored from the local save only; LoadFromSync does not touch it.
    /// </summary>
    public UserPetData petsOldNames;
    public UserSessionData session;
    public UserQuestData quest;
    /// <summary>
    /// LoadFromSave replaces this whole object with the deserialized one instead of loading into
    /// the existing instance.
    /// </summary>
    public UserFeedData feed;
    public UserFeedTimingsData feedTimings;
    public UserTutorialData tutorial;
    public NotificationAllData notification;
    public SimpleSpecialOfferData specialOffer;
    public FailSpecialOfferData failSpecialOffer;
    public FirstPaySpecialOFferData firstPaySpecialOffer;
    public MoneyBoxOfferData moneyBoxOffer;
    /// <summary>
    /// Not created in the constructor; only LoadFromSave assigns it.
    /// </summary>
    public LastSpecialOfferType lastSpecialOfferType;
    public UserDailyBonusData dailyBonus;
    public AchievementsData achievements;
    public UserFacebookRewardsData facebookRewards;
    public EventData events;
    public UserNewsData news;
    public UserRateData rate;
    public UserDecorData decor;
    public UserPetSkinData petSkin;
    public UserSkinChestData chestSkin;
    public UserPurchaesData purchases;
    public UserAdsData ads;

    #region LoadFromServer data
    /// <summary>
    /// user name
    /// </summary>
    private string _userName = "Default";
    
    /// <summary>
    /// id of pet for first job pet
    /// </summary>
    private int _petForLevel;
    /// <summary>
    /// Total amount paid. Set by either load path, raised by SetNonSyncBilling and zeroed by Clear;
    /// the targeting ranges and the Paid property read it.
    /// </summary>
    private float _paid;
    /// <summary>
    /// Of the billing fields, LoadFromSave restores only _paid, so this and the next three come
    /// only from a sync or from SetNonSyncBilling.
    /// </summary>
    private float _max;
    /// <summary>
    /// Average payment, _paid divided by the payment count; for example 30 paid over 3 payments
    /// gives 10.
    /// </summary>
    private float _avg;
    private int _paidCount;
    /// <summary>
    /// Treated as a millisecond timestamp: the lastPaid targeting case divides it by 1000 for a
    /// date and by 60000 for minutes.
    /// </summary>
    private long _lastPaid;
    /// <summary>
    /// Country, city, age, creation and last-seen are filled only by LoadFromSync and are read only
    /// by the targeting conditions.
    /// </summary>
    private string _country;
    private string _city;
    private int _age;
    private string _type;
    private long _creation;
    private long _lastSeen;
    #endregion

    /// <summary>
    /// Set to true by EndIntro, which also saves.
    /// </summary>
    public bool introWas;
    public bool needShowQuestComplete;

    /// <summary>
    /// Restored only from the local save here.
    /// </summary>
    public int autoQuestCrystalCompensation;

    /// <summary>
    /// constructor
    /// </summary>
    public UserData()
    {
        // Creates every sub-object so none is null before a load; the load methods then fill them.
        lives = new UserLivesData();
        money = new UserMoneyData();
        levelProgress = new UserLevelProgressData();
        boost = new UserBoostData();
        boostsFromPets = new UserBoostData();
        pets = new UserPetData();
        petsOldNames = new UserPetData();
        session = new UserSessionData();
        quest = new UserQuestData();
        feed = new UserFeedData();
        feedTimings = new UserFeedTimingsData();
        tutorial = new UserTutorialData();
        notification = new NotificationAllData();
        specialOffer = new SimpleSpecialOfferData();
        failSpecialOffer = new FailSpecialOfferData();
        firstPaySpecialOffer = new FirstPaySpecialOFferData();
        moneyBoxOffer = new MoneyBoxOfferData();
        dailyBonus = new UserDailyBonusData();
        facebookRewards = new UserFacebookRewardsData();
        achievements = new AchievementsData();
        events = new EventData();
        news = new UserNewsData();
        rate = new UserRateData();
        decor = new UserDecorData();
        petSkin = new UserPetSkinData();
        chestSkin = new UserSkinChestData();
        purchases = new UserPurchaesData();
        ads = new UserAdsData();
    }

    /// <summary>
    /// Static settable holder; nothing in this class assigns it.
    /// </summary>
    public static UserData Instance { set; get; }

    #region LoadingMethods
    /// <summary>
    /// Raised through OpenPetAnimation with the animation id; it is only invoked when there is at
    /// least one subscriber.
    /// </summary>
    public delegate void OnOpenPetAnimationDelegate(int id);
    public event OnOpenPetAnimationDelegate OnOpenPetAnimation;
    /// <summary>
    /// First-start setup. The early return means a player past level order 1 keeps their state and
    /// gets no start drops again.
    /// </summary>
    public void Init()
    {
        if (levelProgress.GetCurrentLevelOrder() > 1) return;
        _userName = "Default";
        levelProgress.Init();

        // Start drops are applied with visualization on, since ApplyDrops defaults needVisualize
        // to true.
        ApplyDrops(SettingsLibrary.Instance.client.dropOnStart);

    }

    /// <summary>
    /// Load user data from savedJson
    /// </summary>
    /// <param name="json"></param>
    public void LoadFromSave(string json)
    {
        // Null or empty json returns before Clear, so the current state stays as it is.
        if (string.IsNullOrEmpty(json))
            return;

        // Clear without forSync also empties lives and session, which the save then restores
        // below.
        Clear();
        SaveData data = JsonUtility.FromJson<SaveData>(json);

        id = data.id;
        _type = data.type;
        _userName = data.name;
        _paid = data.paid;
        needShowQuestComplete = data.showQuestComplete;
        // Goes through the PetForLevel property, which only stores the value.
        PetForLevel = data.petIdForLevel;
        autoQuestCrystalCompensation = data.autoQuestsCompensationCrystalCount;

        introWas = data.introWas;

        levelProgress.LoadFromSave(data.level, data.levelProgress);
        pets.LoadFromSave(data.pets);
        petsOldNames.LoadFromSave(data.petsOldNames);
        boost.LoadFromSave(data.boosts);
        money.LoadFromSave(data.money);
        lives.LoadFromSave(data.lives);
        session.LoadFromSave(data.session);
        // Quest state needs four saved values: the current quest, the new quest, the quest count
        // and the received-chest count.
        quest.LoadFromSave(data.quest, data.newQuest, data.questCount, data.chestReceivedCount);
        feed = data.feed;
        feedTimings.LoadFromSave(data.feedTimings);
        tutorial.LoadFromSave(data.tutorial);
        notification.LoadFromSave(data.notifications);
        specialOffer.LoadFromSave(data.specialOffer);
        failSpecialOffer.LoadFromSave(data.failSpecialOffer);
        // The first-pay offer is restored from the save field named birdSpecialOffer.
        firstPaySpecialOffer.LoadFromSave(data.birdSpecialOffer);
        moneyBoxOffer.LoadFromSave(data.moneyBoxOffer);
        dailyBonus.LoadFromSave(data.dailyBonus);
        facebookRewards.LoadFromSave(data.facebookRewards);
        achievements.LoadFromSave(data.achievements);
        events.LoadFromSave(data.events);
        lastSpecialOfferType = data.lastSpecialOfferType;
        news.LoadFromSave(data.news);
        rate.LoadFromSave(data.rate);
        decor.LoadFromSave(data.decor);
        petSkin.LoadFromSave(data.petSkin);
        chestSkin.LoadFromSave(data.chestSkin);
        purchases.LoadFromSave(data.purchasesSaveDatas);
        ads.LoadFromSave(data.ads);
    }

    /// <summary>
    /// Method from synchronization 
    /// </summary>
    /// <param name="data"></param>
    public void LoadFromSync(SyncResponse data)
    {
        // Clear(true) keeps lives and session, because the sync response does not carry them.
        Clear(true);
        id = data._id;
        _userName = data.game.name;
        _type = data.type;
        _paid = data.billing.paid;
        _max = data.billing.max;
        // The guard keeps a count of 0 from dividing by zero and gives an average of 0; paid 50
        // over 4 payments gives 12.5.
        _avg = data.billing.count > 0 ? _paid / data.billing.count : 0;
        _paidCount = data.billing.count;
        _lastPaid = data.billing.lastPaid;
        _country = data.geoIp.country;
        _city = data.geoIp.city;
        _age = data.platform.age;
        _creation = data.creation;
        _lastSeen = data.lastSeen;
        // Feed, lives, session, notifications, news, rate and the fail offer are not part of the
        // sync response and keep their current values.
        levelProgress.LoadFromSync(data.game.level);
        pets.LoadFromSync(data.game.animal);
        boost.LoadFromSync(data.game.boost);
        money.LoadFromSync(data.game.currency);
        quest.LoadFrom(data.game.quest, data.game.newQuest, data.game.questCompleteCount, data.game.chestReceivedCount);
        achievements.LoadFromSync(data.game.achievements);
        firstPaySpecialOffer.LoadFromSync(data.game.specialOffers.firstPay, data.game.birdSpecialOfferPurchased);
        specialOffer.LoadFromSync(data.game.specialOffers.simple);
        moneyBoxOffer.LoadFromSync(data.game.specialOffers.moneyBox);
        events.LoadFromSync(data.game.events);
        decor.LoadFromSync(data.game.decor);
        petSkin.LoadFromSync(data.game.petSkin.aquiredIds, data.game.petSkin.notAppliedIds);
        dailyBonus.LoadFromSync(data.game.dailyBonus.lastDay, data.game.dailyBonus.lastDropTime, data.game.dailyBonus.roundCount);
        chestSkin.LoadFromSync(data.game.skinChest);
        tutorial.LoadFromSync(data.game.tutorial);

        // Server gifts are applied after the synced state is loaded, so they add on top of it,
        // with visualization on.
        if (data.game.gift != null)
        {
            foreach (DropData dropData in data.game.gift)
            {
                ApplyDrop(dropData);
            }
        }
        // Persists the synced and gifted state right away, so a later LoadFromSave sees it.
        Save();
    }
    
    /// <summary>
    /// Method from synchronization only for billing data
    /// </summary>
    /// <param name="data"></param>
    public void LoadBillingFromSync(SyncResponse data)
    {
        // Refreshes only the billing fields, using the same average rule as LoadFromSync; nothing
        // else changes, and it does not save.
        Debug.Log("BILLING BEFORE SYNC UPDATE: paid " + _paid + ", _max " + _max + ", _avg " + _avg + ", _paidCount " + _paidCount + ", _lastPaid " + _lastPaid);

        _paid = data.billing.paid;
        _max = data.billing.max;
        _avg = data.billing.count > 0 ? _paid / data.billing.count : 0;
        _paidCount = data.billing.count;
        _lastPaid = data.billing.lastPaid;

        Debug.Log("BILLING AFTER SYNC UPDATE: paid " + _paid + ", _max " + _max + ", _avg " + _avg + ", _paidCount " + _paidCount + ", _lastPaid " + _lastPaid);
    }
    #endregion
    
    #region SavingMethods
    /// <summary>
    /// Adds one purchase to the local billing totals without waiting for a sync. With paid 10, max
    /// 10 and count 1, a price of 5 gives paid 15, max 10, count 2 and average 7.5.
    /// </summary>
    public void SetNonSyncBilling(BankLibItem bankItem)
    {
        if (bankItem == null)
        {
            // A null bank item leaves the billing totals unchanged.
            return;
        }
        
        _paid += bankItem.price;
        _max = _max > bankItem.price ? _max : bankItem.price;
        // The count goes up before the average is computed, so the division below never divides by
        // zero.
        _paidCount++;
        _avg = _paid / _paidCount;
        
    }
    
    /// <summary>
    /// Save user data to playerPrefs
    /// </summary>
    public void Save()
    {
        // CreateSave fills the new SaveData; the JSON is stored under a key made of the platform
        // and the id, joined by an underscore.
        SaveData save = new SaveData();
        save.CreateSave();
        PlayerPrefs.SetString($"{SettingsManager.GetPlatform()}_{SettingsManager.GetId()}", JsonUtility.ToJson(save));
        // Flushes PlayerPrefs to disk right away instead of waiting for the application to quit.
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// clear all user data
    /// </summary>
    public void Clear(bool forSync = false)
    {
        // Lives and session are kept when forSync is true, because a sync does not resend them.
        if (forSync == false)
        {
            lives.Clear();
            session.Clear();
        }

        money.Clear();
        levelProgress.Clear();
        boost.Clear();
        boostsFromPets.Clear();
        pets.Clear();
        
        quest.Clear();
        achievements.Clear();
        // Only _paid is zeroed; max, average, count, last-paid and the geo fields keep their
        // values.
        _paid = 0;
    }

    /// <summary>
    /// A full Clear, plus resetting identity, feed, feed timings and tutorial; it does not save.
    /// </summary>
    public void TotalClear()
    {
        Clear();
        id = 0;
        _userName = "Default";
        PetForLevel = 0;
        feed.Clear();
        feedTimings.Clear();

        tutorial.Clear();
    }
    #endregion
    
    /// <summary>
    /// Apply drops from server
    /// </summary>
    /// <param name="drops"></param>
    public void ApplyDrops(DropData[] drops, bool needVisualize = true)
    {
        // A null array returns at once, and null entries inside it are skipped.
        if (drops == null)
            return;

        foreach (DropData drop in drops)
        {
            if (drop != null)
                ApplyDrop(drop, needVisualize);
        }
            
    }
    
    /// <summary>
    /// Apply drop from server
    /// </summary>
    /// <param name="drop"></param>
    public void ApplyDrop(DropData drop, bool needVisualize = true)
    {
        // Each Add method returns early when its part of the drop is empty, so a drop may hold any
        // mix of rewards. The drop itself must not be null.
        AddCurrency(drop, needVisualize);
        AddBoosts(drop);
        AddFeed(drop);
        AddPet(drop);
        AddBird(drop);
    }

    /// <summary>
    /// Apply drop from invitation system
    /// </summary>
    /// <param name="drop"></param>
    public void ApplyDrop(Drops drop, bool needVisualize = true)
    {
        if(drop.currency.paw > 0)
            money.AddCount(1, drop.currency.paw, needVisualize, 0.01f, true);
        if (drop.currency.crystal > 0)
            money.AddCount(2, drop.currency.crystal, needVisualize, 0.01f, true);
        if (drop.currency.key > 0)
            money.AddCount(3, drop.currency.key, needVisualize, 0.01f, true);
        
        foreach (KeyValuePair<int, int> dropBoost in drop.boosts)
            boost.AddBoost(dropBoost.Key, dropBoost.Value, needVisualize);

        // The pet is added with its library default name; needVisualize is not passed on to pets
        // or feed.
        if (drop.petId > 0)
            pets.Add(drop.petId, PetLibrary.Instance.GetItem(drop.petId).defaultName);
        foreach (KeyValuePair<int, int> dropFeed in drop.feed)
            feed.AddFeed(dropFeed.Key, dropFeed.Value);

        // Requests a server sync after the local changes so the server gets the new rewards.
        Garmerel.Server.RequestSync.Default(null);
    }

    #region ApplyDrop
    /// <summary>
    /// An index of -1 applies every currency entry; any other index applies only that one entry.
    /// </summary>
    public void AddCurrency(DropData drop, bool needActionCall = true, int index = -1)
    {
        if (drop.data.currency == null)
            return;

        if (index == -1)
        {
            foreach (DropData.Data.DropDataCurrency dropCurrency in drop.data.currency)
            {
                money.AddCount((int) dropCurrency.currency, dropCurrency.count, needActionCall, 0.01f, true);
            }
        }
        else
        {
            money.AddCount((int)drop.data.currency[index].currency, drop.data.currency[index].count, needActionCall, 0.01f, true);
        }
    }

    /// <summary>
    /// Same index rule as AddCurrency: -1 applies every boost entry, any other value applies only
    /// that one.
    /// </summary>
    public void AddBoosts(DropData drop, bool needActionCall = true, int index = -1)
    {
        if (drop.data.boost == null)
            return;
        
        if (index == -1)
        {
            foreach (DropData.Data.DropDataBoost dropBoost in drop.data.boost)
            {
                boost.AddBoost(dropBoost.boostID, dropBoost.count, needActionCall);
            }
        }
        else
        {
            boost.AddBoost(drop.data.boost[index].boostID, drop.data.boost[index].count, needActionCall);
        }
    }

    /// <summary>
    /// Same index rule for feed; feed gets no visualization flag.
    /// </summary>
    public void AddFeed(DropData drop, int index = -1)
    {
        if (drop.data.feed == null)
            return;

        if (index == -1)
        {
            foreach (DropData.Data.DropDataFeed dropFeed in drop.data.feed)
            {
                feed.AddFeed(dropFeed.feedID, dropFeed.count);
            }
        }
        else
        {
            feed.AddFeed(drop.data.feed[index].feedID, drop.data.feed[index].count);
        }
    }

    /// <summary>
    /// The index is not used; a smallpet of 0 means the drop has no pet.
    /// </summary>
    public void AddPet(DropData drop, int index = -1)
    {
        if (drop.data.smallpet == 0)
            return;

        Debug.LogFormat("Add small pet {0}", drop.data.smallpet);
        pets.Add(drop.data.smallpet, PetLibrary.Instance.GetItem(drop.data.smallpet).defaultName);
    }

    /// <summary>
    /// The index is not used; any non-zero bird value marks the bird as bought through the
    /// first-pay offer.
    /// </summary>
    public void AddBird(DropData drop, int index = -1)
    {
        if (drop.data.bird == 0)
            return;

        firstPaySpecialOffer.PurchaseBird();
        Debug.Log("Add bird");
    }

    /// <summary>
    /// The skin is added to both the not-applied list and the acquired list.
    /// </summary>
    public void AddSkinPet(int skinId)
    {
        petSkin.AddNotAppliedSkin(skinId);
        petSkin.AddSkin(skinId);    
        Debug.LogFormat("Add skin {0}", skinId);
    }
    #endregion

    #region CheckTargeting

    /// <summary>
    /// A bank item whose targeting id has no library entry logs an error and is hidden by returning
    /// false.
    /// </summary>
    public bool CheckTargeting(BankLibItem bank)
    {
        var tagetingItem = TargetingLibrary.Instance.GetItem(bank.targeting);
        if (tagetingItem != null)
            return CheckTargeting(tagetingItem);

        Debug.LogErrorFormat("CheckTargeting bank {0} ({1})", bank.title, bank.id);
        return false;
    }

    /// <summary>
    /// Unlike the other overloads, a missing targeting entry still passes when the event's
    /// targeting id is 0, so events without targeting are allowed.
    /// </summary>
    public bool CheckTargeting(EventLibItem eventItem)
    {
        var tagetingItem = TargetingLibrary.Instance.GetItem(eventItem.targeting);
        if (tagetingItem != null)
            return CheckTargeting(tagetingItem);

        return eventItem.targeting == 0;
    }
    /// <summary>
    /// A missing targeting entry logs an error and returns false, the same as for bank items.
    /// </summary>
    public bool CheckTargeting(DailyItemLibItem daily)
    {
        var tagetingItem = TargetingLibrary.Instance.GetItem(daily.targeting);
        if (tagetingItem != null)
            return CheckTargeting(tagetingItem);

        Debug.LogErrorFormat("CheckTargeting daily {0} ({1})", daily.title, daily.id);
        return false;
    }

    /// <summary>
    /// The log names the rule by its luck value, since this overload has no title or id to print.
    /// </summary>
    public bool CheckTargeting(LevelRuleStruct levelRule)
    {
        var tagetingItem = TargetingLibrary.Instance.GetItem(levelRule.targeting);
        if (tagetingItem != null)
            return CheckTargeting(tagetingItem);

        Debug.LogErrorFormat("CheckTargeting levelRule (luck {0})", levelRule.luck);
        return false;
    }

    /// <summary>
    /// A missing targeting entry logs an error and returns false.
    /// </summary>
    public bool CheckTargeting(NewsLibItem news)
    {
        var tagetingItem = TargetingLibrary.Instance.GetItem(news.targeting);
        if (tagetingItem != null)
            return CheckTargeting(tagetingItem);

        Debug.LogErrorFormat("CheckTargeting news {0} ({1}))", news.title, news.id);
        return false;
    }

    /// <summary>
    /// Logical AND over all conditions. It stops at the first one that fails, and null properties
    /// count as a pass.
    /// </summary>
    bool CheckTargeting(TargetingLibItem lib)
    {
        if (lib.properties != null)
        {
            foreach (TargetingLibItem.Condition item in lib.properties)
            {
                if (!CheckCondition(item))
                    return false;
            }
        }

        return true;
    }
    bool CheckCondition(TargetingLibItem.Condition condition)
    {
        // The condition type is a string parsed by enum name; a name that is not in ConditionType
        // makes Enum.Parse throw.
        switch ((TargetingLibrary.ConditionType) Enum.Parse(typeof(TargetingLibrary.ConditionType), condition.type))
        {

            case TargetingLibrary.ConditionType.online:
                return condition.online == Garmerel.Native.Crossplatform.DeviceInfo.LastCheckInternet;

            case TargetingLibrary.ConditionType.level:
                var levelOrder = levelProgress.GetCurrentLevelOrder();
                // Range bounds are inclusive despite the names gt and lt: gt 3 and lt 10 accept
                // level orders 3 through 10.
                return levelOrder >= condition.level.gt && levelOrder <= condition.level.lt;

            case TargetingLibrary.ConditionType.paid:
                return _paid >= condition.paid.gt && _paid <= condition.paid.lt;
                
            case TargetingLibrary.ConditionType.maxPaid:
                return _max >= condition.maxPaid.gt && _max <= condition.maxPaid.lt;

            case TargetingLibrary.ConditionType.avgPaid:
                return _avg >= condition.avgPaid.gt && _avg <= condition.avgPaid.lt;

            case TargetingLibrary.ConditionType.paidCount:
                return _paidCount >= condition.paidCount.gt && _paidCount <= condition.paidCount.lt;

            case TargetingLibrary.ConditionType.lastPaid:
            {
                long now = ZalmeNex.PFExtension.GetTimestampInMilliseconds();
                DateTime dateTime = ((long) _lastPaid/1000).TimestampToDateTime();
                // Whole minutes since the last payment; a payment two hours ago gives 120. The
                // DateTime is only used for the log.
                long diff = (ZalmeNex.PFExtension.GetTimestampInMilliseconds() - _lastPaid) / 60000;
                Debug.LogFormat("ConditionType.lastPaid: lastPaid {0} ({2}) now {1} = {3} condition [{4}:{5}]", _lastPaid, now, dateTime, diff, condition.lastPaid.lt, condition.lastPaid.gt );
                return diff >= condition.lastPaid.gt && diff <= condition.lastPaid.lt;
            }

            case TargetingLibrary.ConditionType.age:
                return _age >= condition.age.gt && _age <= condition.age.lt;

            case TargetingLibrary.ConditionType.time:
            {
                long now = ZalmeNex.PFExtension.GetTimestampInMilliseconds();
                Debug.LogFormat("ConditionType.time: now {0} condition [{1}:{2}]", now, condition.time.gt, condition.time.lt );
                // Compares the current millisecond time with an absolute window.
                return now >= condition.time.gt && now <= condition.time.lt;
            }

            case TargetingLibrary.ConditionType.lastSeen:
            {
                Debug.LogFormat("ConditionType.lastSeen: lastSeen {0} condition [{1}:{2}]", _lastSeen, condition.lastSeen.lt, condition.lastSeen.gt );
                // Compares the raw last-seen timestamp with the bounds, with no conversion.
                return _lastSeen >= condition.lastSeen.gt && _lastSeen <= condition.lastSeen.lt;
            }

            case TargetingLibrary.ConditionType.lastSeenHour:
            {
                long now = ZalmeNex.PFExtension.GetTimestampInMilliseconds();
                DateTime dateTime = (_lastSeen/1000).TimestampToDateTime();

                // Whole hours from now to lastSeen, truncated toward zero; a lastSeen five hours
                // before now gives -5.
                long diff = (_lastSeen - now) / 60000 / 60;
                Debug.LogFormat("ConditionType.lastSeenHour: lastSeen {0} ({3}) now {1} = {2} condition <={4}", _lastSeen, now, diff, dateTime, condition.lastSeenHour);

                return diff <= condition.lastSeenHour;
            }

            case TargetingLibrary.ConditionType.creation:
            {
                long now = ZalmeNex.PFExtension.GetTimestampInMilliseconds();
                DateTime dateTime = (_creation/1000).TimestampToDateTime();
                // Whole days since account creation; 3.5 days gives 3.
                long diff = (now - _creation) / 60000 / 60 / 24;
                Debug.LogFormat("ConditionType.creation: create {0} ({2}) now {1} = {3} condition [{4}:{5}]", _creation, now, dateTime, diff, condition.creation.lt, condition.creation.gt);
                return diff >= condition.creation.gt && diff <= condition.creation.lt;
            }

            case TargetingLibrary.ConditionType.lastSeenRelative:
            {
                long now = ZalmeNex.PFExtension.GetTimestampInMilliseconds();
                DateTime dateTime = (_lastSeen/1000).TimestampToDateTime();

                // Whole days from creation to last-seen; the current time is used only in the log.
                long diff = (_lastSeen - _creation) / 60000 / 60 / 24;
                Debug.LogFormat("ConditionType.lastSeenRelative: lastSeen {0} ({3}) now {1} = {2} condition >={4}", _lastSeen, now, diff, dateTime, condition.lastSeenRelative);

                return diff >= condition.lastSeenRelative;
            }

            case TargetingLibrary.ConditionType.city:
                Debug.LogFormat("ConditionType.city: _city {0} condition {1}", _city, condition.city);
                // Passes when the condition's city value contains the player's city.
                return condition.city.Contains(_city);
            
            case TargetingLibrary.ConditionType.country:
                Debug.LogFormat("ConditionType.city: _country {0} condition {1}", _country, condition.country);
                return condition.country.Contains(_country);

            case TargetingLibrary.ConditionType.winStreak:
                return levelProgress.WinStreak >= condition.winStreak;
                
            case TargetingLibrary.ConditionType.failStreak:
                return levelProgress.FailStreak >= condition.failStreak;
                
            case TargetingLibrary.ConditionType.boostTotal:
                // Sums the counts of every boost the player owns; no boosts gives 0.
                return boost.GetAll().Values.Sum() >= condition.boostTotal;

            case TargetingLibrary.ConditionType.pet:
                // Every listed pet must be enabled; an empty list passes.
                foreach (int id in condition.pet)
                {
                    if (pets.IsEnabled(id) == false)
                        return false;
                }

                return true;

            case TargetingLibrary.ConditionType.justRegistered:
                // A session counter of 0 counts as just registered, and this is compared with the
                // required flag.
                return (session.counter == 0) == condition.justRegistered;

            case TargetingLibrary.ConditionType.balance:
                // Balance targeting checks currency id 2 against an inclusive range.
                int bal = money.GetCount(2);
                return bal >= condition.balance.gt && bal <= condition.balance.lt;

            default:
                Debug.LogErrorFormat("Can't check condition", Array.Empty<object>());
                return false;
        }
    }
    #endregion

    #region Getters&Setters
    public string UserName
    {
        get {
            return _userName;
        }
        set {
            _userName = value;
        }
    }

    public float Paid
    {
        get { return _paid; }
    }

    public int PaidCount
    {
        get { return _paidCount; }
    }

    public int PetForLevel
    {
        get { return _petForLevel; }
        set { _petForLevel = value; }
    }

    public string Type
    {
        get { return _type; }
    }

    /// <summary>
    /// True when the type string equals the name of Types.admin.
    /// </summary>
    public bool IsAdmin
    {
        get { return _type == Types.admin.ToString(); }
    }
    #endregion

    #region OHters

    /// <summary>
    /// Renames the player and saves at once, unlike the UserName setter, which only stores the
    /// value.
    /// </summary>
    public void SetNewName(string name)
    {
        _userName = name;
        Save();
    }

    /// <summary>
    /// Player types, matched by name against the type string from sync or save.
    /// </summary>
    public enum Types
    {
        user,
        admin,
        system,
    }

    /// <summary>
    /// Scans completed quests for animations that belong to this pet. An unknown pet gives an empty
    /// list, and a repeated animation id is added once per quest that places it.
    /// </summary>
    public List<int> GetAnimEnabledForPet(int petId)
    {
        PetLibItem petLib = PetLibrary.Instance.GetItem(petId);
        List<int> result = new List<int>();

        if (petLib == null)
        {
            Debug.Log("pet is null");
            return result;
        }
        
        List<int> completedQuests = quest.GetAllCompleted();
        foreach (var questId in completedQuests)
        {
            QuestLibItem questLib = QuestLibrary.Instance.GetItem(questId);
            if (questLib.place.animation != 0)
            {
                AnimationLibItem animLib = AnimationLibrary.Instance.GetItem(questLib.place.animation);
                if (animLib.pet == petId) 
                    result.Add(questLib.place.animation);                   
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the highest enabled animation id, or 0 when none is enabled; Find gives back the
    /// maximum itself.
    /// </summary>
    public int GetLastEnabledAnim(int petId)
    {
        List<int> availableIds = GetAnimEnabledForPet(petId);
        
        if (availableIds.Count == 0)
            return 0;
        
        int maxId = availableIds.Max();
        int result =availableIds.Find(id => id == maxId);

        return result;
    }

    /// <summary>
    /// A null item counts as not enabled; otherwise it checks the enabled list of the item's own
    /// pet.
    /// </summary>
    public bool IsAnimEnabled(AnimationLibItem animLibItem)
    {
        if (animLibItem == null)
            return false;

        List<int> availableIds = GetAnimEnabledForPet(animLibItem.pet);
        
        bool result = availableIds.Contains(animLibItem.id);

        return result;
    }

    public void OpenPetAnimation(int id)
    {
        if (OnOpenPetAnimation != null)
            OnOpenPetAnimation(id);
    }

    /// <summary>
    /// Keeps the enabled pets whose highest enabled animation id is above 0.
    /// </summary>
    public List<int> GetEnabledPetsWithAnims()
    {
        List<int> result = new List<int>();
        
        List<int> petsIds = pets.GetAllEnabled();

        foreach (int id in petsIds)
        {
            if (GetLastEnabledAnim(id) > 0)
                result.Add(id);
        }

        return result;
    }

    /// <summary>
    /// Goes through completed quests in list order. Placed skins are added once each, and removed
    /// skins are taken out, so a removal in a later quest overrides an earlier placement.
    /// </summary>
    public List<int> GetSkinsEnabled(int targetQuestID = 0)
    {
        List<int> result = new List<int>();
        List<int> completedQuests = quest.GetAllCompleted(targetQuestID);
        foreach (var questId in completedQuests)
        {
            QuestLibItem questLib = QuestLibrary.Instance.GetItem(questId);
            foreach (int skinId in questLib.place.skins)
            {
                if(!result.Contains(skinId))
                    result.Add(skinId);
            }
            
            foreach (int removedSkin in questLib.remove.skins)
            {
                result.Remove(removedSkin);
            }
        }

        return result;
    }

    /// <summary>
    /// Marks the intro as seen and saves at once.
    /// </summary>
    public void EndIntro()
    {
        introWas = true;
        Save();
    }

    /// <summary>
    /// Pass needSave false to batch this with other changes before one Save.
    /// </summary>
    public void NeedToShowQuest(bool val, bool needSave = true)
    {
        needShowQuestComplete = val;
                
        if (needSave)
            Save();
    }

    /// <summary>
    /// Starts with the location's preset decor, then applies each completed quest's placements and
    /// removals, keeping only decor that belongs to this location. Adds are not de-duplicated, and
    /// List.Remove takes out one occurrence: preset 1 plus a quest placing 1 gives [1,1], and a
    /// later removal of 1 leaves [1].
    /// </summary>
    public List<int> GetActiveDecors(int location, int targetQuestID = 0)
    {
        List<int> result = new List<int>();

        List<DecorLibItem> preSetList = DecorLibrary.Instance.GetForLocation(location);
        
        foreach (DecorLibItem lib in preSetList)
        {
            if (!lib.preSet)
                continue;
            
            result.Add(lib.id);
        }

        List<int> completedQuests = quest.GetAllCompleted(targetQuestID);
        foreach (var questId in completedQuests)
        {
            QuestLibItem questLib = QuestLibrary.Instance.GetItem(questId);
            foreach (int decorId in questLib.place.decor)
            {
                if(DecorLibrary.Instance.GetItem(decorId).CheckForLocation(location))
                    result.Add(decorId);
            }
            
            foreach (int decorId in questLib.remove.decor)
            {
                if(DecorLibrary.Instance.GetItem(decorId).CheckForLocation(location))
                    result.Remove(decorId);
            }
        }

        return result;
    }

    /// <summary>
    /// From the active decor, keeps preset items that have a non-empty asset.
    /// </summary>
    public List<DecorLibItem> GetActivePresetDecors(int locationId)
    {
        List<int> active = GetActiveDecors(locationId);

        List<DecorLibItem> result = new List<DecorLibItem>();

        foreach (int id in active)
        {
            DecorLibItem item = DecorLibrary.Instance.GetItem(id);
            if (item.preSet && !string.IsNullOrEmpty(item.asset))
            {
                result.Add(item);
            }
        }
        
        return result;
    }

    /// <summary>
    /// Ban state lives in its own PlayerPrefs int, apart from the user save, and is flushed at
    /// once.
    /// </summary>
    public static void Ban()
    {
        PlayerPrefs.SetInt("banned", 1);
        PlayerPrefs.Save();
    }
    
    public static void UnBan()
    {
        PlayerPrefs.SetInt("banned", 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A missing key reads as 0, so a player who was never banned counts as not banned.
    /// </summary>
    public static bool IsBanned()
    {
        return PlayerPrefs.GetInt("banned") == 1;
    }

    #endregion

    #region Manage
    public float GetMaxPaid()
    {
        return _max;
    }

    #endregion

    #region Compatibility
    
    /// <summary>
    /// Очистка данных старой системы квестов, которая связывала квесты по id.
    /// поэтому при изменении контента картинка может отстать на 1 квест.
    /// </summary>
    public void ClearOldQuestDataForCompatibility()
    {
        // Saves and then requests a sync, so the cleared quest state is persisted and sent to the
        // server.
        quest.Clear();
        Save();

        Garmerel.Server.RequestSync.Default();
    }
    
    /// <summary>
    /// Проверяем необходимость очистки квестов для совместимости старой и новой версии приложения.
    /// </summary>
    public bool CheckForCompatibility()
    {
        // When the manual check against the configured quest compatibility version passes, no
        // clearing is needed.
        if (AppVersionChecker.CheckManually(SettingsLibrary.Instance.client.questCompatibilityVersion, false))
        {
            return false;
        }

        return quest.OldLastCompletedQuestExist;
    }
    
    /// <summary>
    /// Проверяем разрыв между квестом и уровнем.
    /// Возникает когда последним выполненным квестом является первый,
    /// и пользователь переходит на второй уровень.
    /// </summary>
    public bool CheckForQuestBreak()
    {
        // True when the player is past level order 1 but the last completed quest is 0.
        return levelProgress.GetCurrentLevelOrder() > 1 &&
            quest.GetLastCompleted() == 0;
    }
    #endregion

}
