/*
 * These types only carry data and have no behaviour. The top level holds account facts: billing
 * totals, location and platform age. SyncGame groups the saved game state: level, pets, boosts,
 * currencies, quests, offers, events, decor, skins, daily bonus and tutorial. Several entries
 * reuse the local save types (EventSaveData.EventInfo, DecorSaveData.DecorInfo,
 * AchievementsSaveData, SkinChestSaveData, TutorialSaveData, DropData), so the server's entries
 * have the same shape as the local save data.
 */
using System;

/// <summary>
/// The server's reply to syncGame: the player's account and the game state it keeps for them.
/// Field names are the reply's JSON keys.
/// </summary>
[Serializable]
public class SyncResponse
{
    /// <summary>
    /// The leading underscore is part of the JSON key, so renaming this field breaks the mapping.
    /// </summary>
    public int _id;
    public string type;
    public long creation;
    public long lastSeen;
    public Billing billing;
    public GeoIp geoIp;
    public Platform platform;
    public SyncGame game;

    [Serializable]
    public class Billing
    {
        public float paid;
        public float max;
        public int count;
        public long lastPaid;
    }

    [Serializable]
    public class GeoIp
    {
        public string country;
        public string city;
    }

    [Serializable]
    public class Platform
    {
        public int age;
    }

    [Serializable]
    public class SimpleSpecialOffer
    {
        public int currentID;
    }

    [Serializable]
    public class FirstPaySpecialOffer
    {
        public bool isBirdPurchased;
    }

    [Serializable]
    public class MoneyBoxOffer
    {
        public int crystal;
    }

    [Serializable]
    public class SpecialOffers
    {
        public SimpleSpecialOffer simple;
        public FirstPaySpecialOffer firstPay;
        public MoneyBoxOffer moneyBox;
    }

    [Serializable]
    public class PetSkins
    {
        /// <summary>
        /// The spelling of this name follows the JSON key and has to stay as it is.
        /// </summary>
        public int[] aquiredIds;
        public int[] notAppliedIds;
    }

    [Serializable]
    public class DailyBonus
    {
        public int lastDay;
        public int lastDropTime;
        public int roundCount;
    }

    [Serializable]
    public class SyncGame
    {
        public string name;
        public int level;
        public SyncGamePets[] animal;
        public SyncGameBoost[] boost;
        /// <summary>
        /// Here each currency is read with both a real and a gift amount.
        /// </summary>
        public SyncGameCurrencyGet currency;
        public int quest;
        public int newQuest;
        public int questCompleteCount;
        public int chestReceivedCount;
        public AchievementsSaveData[] achievements;
        public SpecialOffers specialOffers;
        public bool birdSpecialOfferPurchased;
        public EventSaveData.EventInfo[] events;
        public DecorSaveData.DecorInfo[] decor;
        public PetSkins petSkin;
        public DailyBonus dailyBonus;
        public SkinChestSaveData skinChest;
        public TutorialSaveData tutorial;
        public DropData[] gift;

        [Serializable]
        public class SyncGamePets
        {
            public int id;
            public string petName;
            public int skinId;
        }

        [Serializable]
        public class SyncGameBoost
        {
            public int id;
            public int count;
        }

        [Serializable]
        public class SyncGameCurrencyGet
        {
            public SyncGameCurrencyData paw;
            public SyncGameCurrencyData crystal;
            public SyncGameCurrencyData key;

            [Serializable]
            public class SyncGameCurrencyData
            {
                public int real;
                public int gift;
            }
        }

        /// <summary>
        /// This type is separate from SyncGameCurrencyGet, and its SyncGameCurrencyData is a
        /// different nested type that carries only real. A change to one of the two types does not
        /// carry over to the other.
        /// </summary>
        [Serializable]
        public class SyncGameCurrencySent
        {
            public SyncGameCurrencyData paw;
            public SyncGameCurrencyData crystal;
            public SyncGameCurrencyData key;

            [Serializable]
            public class SyncGameCurrencyData
            {
                public int real;
            }
        }
    }
}
