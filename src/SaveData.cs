/*
 * Defines the serializable snapshot of the player's progress and the record types it is built
 * from. CreateSave fills the snapshot from UserData.Instance, asking most subsystems for their own
 * save record and copying pets, boosts, notifications, achievements and money into lists. The
 * nested classes are plain [Serializable] field holders with no logic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveData
{
    public int id;
    public string name;
    public string type;

    public bool showQuestComplete;

    public int level;
    public LevelProgressSaveData levelProgress;

    public float paid;

    public LivesSaveData lives;
    
    public string tutorialLastCompletedStep;

    public int newQuest;
    public int quest;
    public int questCount;
    public int chestReceivedCount;

    public int petIdForLevel;

    /// <summary>
    /// These lists start empty and CreateSave only appends to them, so a second call on the same
    /// object would duplicate pets, boosts, money, notifications, achievements and old pet names.
    /// </summary>
    public List<PetSaveData> pets = new List<PetSaveData>();
    public List<BoostSaveData> boosts = new List<BoostSaveData>();
    public List<MoneySaveData> money = new List<MoneySaveData>();

    public UserFeedData feed;
    public SimpleFeedTimings feedTimings;

    /// <summary>
    /// Created non-null here but replaced by the session's own record in CreateSave.
    /// </summary>
    public SessionSaveData session = new SessionSaveData();

    public TutorialSaveData tutorial;

    public SimpleSpecialOfferSaveData specialOffer;
    public FailSpecialOfferSaveData failSpecialOffer;
    public FirstPaySpecialOfferSaveData birdSpecialOffer;
    public MoneyBoxOfferSaveData moneyBoxOffer;

    /// <summary>
    /// Both offer classes set this to Targeting when a targeted offer starts or resets, and
    /// SimpleSpecialOfferData holds back while it is FirstPay.
    /// </summary>
    public LastSpecialOfferType lastSpecialOfferType;
    
    public List<PetSaveData> petsOldNames = new List<PetSaveData>();
    
    public DailyBonusSaveData dailyBonus;

    public List<NotificationSaveData> notifications = new List<NotificationSaveData>();

    public FacebookRewardsSaveData facebookRewards;
    
    public EventSaveData events;
    
    public List<AchievementsSaveData> achievements = new List<AchievementsSaveData>();
    
    public NewsSaveData news;
    
    public RateSaveData rate;

    public DecorSaveData decor;

    public PetSkinSaveData petSkin;
    
    public SkinChestSaveData chestSkin;

    /// <summary>
    /// Replaced by a new list in CreateSave rather than appended to.
    /// </summary>
    public List<PurchasesSaveData> purchasesSaveDatas = new List<PurchasesSaveData>();

    public AdsSaveData ads;

    public int autoQuestsCompensationCrystalCount;

    public bool introWas;

    /// <summary>
    /// Takes a snapshot of UserData.Instance at the moment of the call; nothing here writes back to
    /// it.
    /// </summary>
    public void CreateSave()
    {
        var data = UserData.Instance; 

        id = data.id;
        name = data.UserName;

        showQuestComplete = data.needShowQuestComplete;
       
        // level keeps only the current level order, while levelProgress holds the full record from
        // the progress object.
        level = data.levelProgress.GetCurrentLevelOrder();
        levelProgress = data.levelProgress.CreateSave();

        paid = data.Paid;
        
        petIdForLevel = data.PetForLevel;

        autoQuestsCompensationCrystalCount = data.autoQuestCrystalCompensation;
        
        introWas = data.introWas;

        lastSpecialOfferType = data.lastSpecialOfferType;
        // pets
        foreach (int i in data.pets.GetAllEnabled())
        {
            // Only pets returned by GetAllEnabled are written, each with its current name and
            // skin.
            pets.Add(new PetSaveData
            {
                id = i,
                name = data.pets.GetName(i),
                skinId = data.pets.GetSkin(i)
            });
        }
        
        // boosts
        foreach (var pair in data.boost.GetAll())
        {
            // Each boost id and count pair becomes one record.
            boosts.Add(new BoostSaveData
            {
                id = pair.Key,
                count = pair.Value
            });
        }
        
        // notifications
        foreach (var pair in data.notification.GetAll())
        {
            // Notifications are copied into new records, not stored as the live entries.
            notifications.Add(new NotificationSaveData
            {
                id = pair.id,
                subId = pair.subId,
                time = pair.time
            });
        }
        // achievements
        foreach (var pair in data.achievements.GetAll())
        {
            // Each achievement's state is copied field by field into a new record.
            achievements.Add(new AchievementsSaveData()
            {
                id = pair.id,
                counter = pair.counter,
                needEffectAfterChange = pair.needEffectAfterChange,
                completed = pair.completed,
                earned = pair.earned
            });
        }

        // money
        money.Add(new MoneySaveData { id = 2, count = data.money.GetCount(2) });
        // Money is written as three fixed currency ids in the order 2, 1, 3, each with its current
        // count.
        money.Add(new MoneySaveData { id = 1, count = data.money.GetCount(1) });
        money.Add(new MoneySaveData { id = 3, count = data.money.GetCount(3) });
        
        // lives
        lives = data.lives.CreateSave();

        // Each offer object builds its own record; MoneyBoxOfferData and SimpleSpecialOfferData do
        // so in their CreateSave methods.
        specialOffer = data.specialOffer.CreateSave();
        failSpecialOffer = data.failSpecialOffer.CreateSave();
        birdSpecialOffer = data.firstPaySpecialOffer.CreateSave();
        moneyBoxOffer = data.moneyBoxOffer.CreateSave();
        events = data.events.CreateSave();
        // decor
        decor = data.decor.CreateSave();
        // session
        session = data.session.CreateSave();
        // tutorial
        tutorial = data.tutorial.CreateSave();

        // petsOldNames
        foreach (int i in data.petsOldNames.GetAllEnabled())
        {
            // Old-name pets take names from petsOldNames but skins from the current pet data.
            petsOldNames.Add(new PetSaveData
            {
                id = i,
                name = UserData.Instance.petsOldNames.GetName(i),
                skinId = data.pets.GetSkin(i)
            });
        }

        // quest takes the old last-completed value and newQuest the current one.
        quest = data.quest.GetOldLastCompleted();
        newQuest = data.quest.GetLastCompleted();
        chestReceivedCount = data.quest.GetReceivedChestCount();
        questCount = data.quest.CompleteCount;

        // feed is assigned directly instead of through a CreateSave call.
        feed = data.feed;
        feedTimings = data.feedTimings.CreateSave();

        dailyBonus = data.dailyBonus.CreateSave();

        facebookRewards = data.facebookRewards.CreateSave();

        news = data.news.CreateSave();

        rate = data.rate.CreateSave();

        petSkin = data.petSkin.CreateSave();
        
        chestSkin = data.chestSkin.CreateSave();
        // purchases
        purchasesSaveDatas = data.purchases.CreateSave();

        ads = data.ads.CreateSave();
    }
}

/// <summary>
/// Filled by the level progress object's CreateSave.
/// </summary>
[Serializable]
public class LevelProgressSaveData
{
    public int level;
    public int failStreak;
    public int winStreak;
}

/// <summary>
/// Used for both the pets and petsOldNames lists.
/// </summary>
[Serializable]
public class PetSaveData
{
    public int id;
    public string name;
    public int skinId;
}

[Serializable]
public class BoostSaveData
{
    public int id;
    public int count;
}

/// <summary>
/// CreateSave writes one record for each of the ids 1, 2 and 3.
/// </summary>
[Serializable]
public class MoneySaveData
{
    public int id;
    public int count;
}

[Serializable]
public class LivesSaveData
{
    public int count;
    public int lastAutoIncrementTime;
}

[Serializable]
public class SessionSaveData
{
    public int count;
    public long endSessionTime;
    public long possibleDuration;
    public long beginTime;
}

[Serializable]
public class TutorialSaveData
{
    public string mainStoryStep;
    public string skinStoryStep;
}

/// <summary>
/// Created by NotificationAllData.AddNotification, which compares time against
/// PFExtension.GetTimestamp and tells entries apart by reference.
/// </summary>
[Serializable]
public class NotificationSaveData
{
    public int id;
    public int subId;
    public long time;
}

[Serializable]
public class AchievementsSaveData
{
    public int id;
    public int counter;
    public int needEffectAfterChange;
    public bool completed;
    public bool earned;
    public bool sendedToServer;
}

/// <summary>
/// Written by SimpleSpecialOfferData.CreateSave: duration holds the showing's start stamp rather
/// than a length, failBegan is always false, and currentItemID is the only link to the offer item.
/// </summary>
[Serializable]
public class SimpleSpecialOfferSaveData
{
    public int duration;
    public int cooldownFail;
    public int cooldownSuccess;
    public bool purchased;
    public bool failBegan;
    public int currentItemID;
    public int windowShowStamp;
}

[Serializable]
public class FirstPaySpecialOfferSaveData
{
    public int beginShowTime;
    public int beginFailTime;
    public int presentOpenedTime;
    public bool purchased;
    public bool otherOffersSetToZero;
    public FirstPayOfferPet currentPet;
    public FirstPayOfferPet nextPet;
    public int cooldownSuccess;
    public bool offerPurchased;
}

[Serializable]
public class FailSpecialOfferSaveData
{
    public int duration;
    public int cooldownFail;
    public int cooldownSuccess;
    public bool purchased;
    public bool failBegan;
    public int currentKarma;
    public BankLibItem offerItem;
    public int currentTargeting;
    public bool endActionCounted;
}

/// <summary>
/// Written by MoneyBoxOfferData.CreateSave; duration is the showing's start stamp, and crystal
/// limits are not stored but rebuilt from offerItem on load.
/// </summary>
[Serializable]
public class MoneyBoxOfferSaveData
{
    public int duration;
    public int cooldownFail;
    public int cooldownSuccess;
    public bool purchased;
    public BankLibItem offerItem;
    public int crystalCount;
    public int windowShowStamp;
    public int pigCounter;
    public long activationStamp;
    public bool wasActiveLastSession;
}

[Serializable]
public class EventSaveData
{
    public EventInfo[] eventsList;
    public int dayBeginSkinEvent;
    public int dayBeginSkinEventOffer;

    [Serializable]
    public class EventInfo
    {
        public int id;
        public int iteration;
        public bool completed;
        public int currentOrder;
        public bool levelCompleted;
        public bool haveKey;
        public int collectedTurns;
        public int startStamp;
        public int[] autoGeneratedLevelIds;
        public bool isShown;
        public int loseStreak;
        public int winStreak;
    }
}

[Serializable]
public class NewsSaveData
{
    public int lastNewsId;
    public int lastseenTime;
}

[Serializable]
public class DailyBonusSaveData
{
    public int lastDay;
    public int lastDropTime;
    public int roundCount;
}

[Serializable]
public class RateSaveData
{
    public bool rated5Stars;
    public int closeStamp;
    public bool closeWithLowRating;
    public int lastRateTime;
}

[Serializable]
public class FacebookRewardsSaveData
{
    public bool isLoginRewardReceived;
    public int freeBoostsUsedCount;
    public int freeLivesAskedCount;
    public int lastResetStamp;
}

[Serializable]
public class SimpleFeedTimings
{
    public int CurrentDecorId;
    public int DayBegin;
    public int HardRewardPerDay;
    public int KeysRewardPerDay;
    
    public int LastShowedGardenToyReminder;
    public int LastShowedHouseToyReminder;
    public TimeData[] LastPlayDecorList; 

    [Serializable]
    public class TimeData
    {
        public int id;
        public int time;
    }
}

[Serializable]
public class BulbulatorSaveData
{
    public bool _isFinished;
    public int _inviteCount;
    public bool _wasShowed;
    public string[] _allInvitedUsers;
}

[Serializable]
public class DecorSaveData
{
    public DecorInfo[] decorList;
    public bool changeInProcess;

    //if user stop game when is currently changer decors - after app next start need revert all changes
    public int decorInChangeProcess;

    [Serializable]
    public class DecorInfo
    {
        public int decorId;
        public StyleInfo[] style;

        [Serializable]
        public class StyleInfo
        {
            public int styleId;
            public int styleStatus;
        }
    }
}

[Serializable]
public class PetSkinSaveData
{
    public int[] aquiredIds;
    public int[] notAppliedIds;
    public bool isFirstReceived;
}

[Serializable]
public class SkinChestSaveData
{
    public int lastDropTime;
    public ChestInfo[] chestInfo;

    [Serializable]
    public class ChestInfo
    {
        public int chestId;
        public int chestCounter;
    }
}

[Serializable]
public class AdsSaveData
{
    public int lastShowTime;
    public int showsCounter;
    public int windowOpensCounter;
}

[Serializable]
public class PurchasesSaveData
{
    public string storeId;
    public int bankId;
}
