/*
 * Keeps one shared settings object holding fixed float defaults and two float arrays parsed from
 * the control client's comma-separated strings. Init must run before mlParams, mlParamsSimple or
 * client are read, since all three stay null until then. Clear later zeroes the arrays while
 * keeping their lengths. ControlLibrary and its nested ControlClient describe the serialized
 * control data, from the bot parameter strings to health, offer, ads and event settings.
 */
using System;
using System.Globalization;
using UnityEngine;

public class SettingsLibrary
{
    public readonly static SettingsLibrary Instance = new SettingsLibrary();

    /// <summary>
    /// These single-precision defaults are set by field initializers only; neither Init nor Clear
    /// changes them.
    /// </summary>
    public float mlWhale = -0.070195184826850891113281250f;
    public float mlLocust = 0.0557136051356792449951171875f;
    public float mlCaterpillar = -0.021485973522067070007324218750f;
    public float mlTimebomb = 0.002665510308556258678436279296875f;
    public float mlCat = -0.008244392089545726776123046875f;
    public float mlTimeRestricted = 0.2330903112888336181640625f;
    public float mlBotByCondition = -0.0526123829185962677001953125f;
    public float mlColor = -0.0508051849901676177978515625f;
    public float mlConditions = -0.00203723367303609848022460937500f;
    public float mlBot = 0.9094557762145996093750f;
    public float mlAdd = 0.46737128496170043945312500f;

    /// <summary>
    /// Both arrays stay null until Init runs, and their lengths follow the number of
    /// comma-separated entries in the client strings.
    /// </summary>
    public float[] mlParams;
    public float[] mlParamsSimple;
    public ControlLibrary.ControlClient client;

    public void Init(ControlLibrary lib)
    {
        // ControlLibrary is a struct passed by value, but client is a class reference, so this
        // field and lib share the same ControlClient object.
        client = lib.client;
        // Parsing uses the invariant culture, so "0.5,1.25" yields {0.5, 1.25} on any device
        // locale. An empty string splits into one empty entry and float.Parse throws
        // FormatException, while a null string throws before splitting.
        var strParams = client.botMLParamsSimple.Split(new[] { ',' });
        mlParamsSimple = new float[strParams.Length];
        for (var i = 0; i < strParams.Length; i++)
        {
            mlParamsSimple[i] = float.Parse(strParams[i], CultureInfo.InvariantCulture);
        }

        // The second array is filled the same way, so a parse failure in the first string leaves
        // mlParams as it was before the call.
        strParams = client.botMLParams.Split(new[] { ',' });
        mlParams = new float[strParams.Length];
        for (var i = 0; i < strParams.Length; i++)
        {
            mlParams[i] = float.Parse(strParams[i], CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Replaces each non-null array with a zero-filled array of the same length, so later reads see
    /// zeros rather than the parsed values; a null array stays null and client is left as is.
    /// </summary>
    public void Clear()
    {
        if (mlParams != null)
        {
            mlParams = new float[mlParams.Length];
        }
        if (mlParamsSimple != null)
        {
            mlParamsSimple = new float[mlParamsSimple.Length];
        }
    }
}

/// <summary>
/// Serializable wrapper whose only field is the client settings. With Unity's serializer, each
/// field name here and in ControlClient is the key its data is read into, so renaming one stops
/// existing data from loading into it.
/// </summary>
[Serializable]
public struct ControlLibrary
{
    /// <summary>
    /// Plain settings holder with no logic. Every nested struct is a value type, so copying one,
    /// for example health, copies its fields, though array fields still share the same array.
    /// </summary>
    [Serializable]
    public class ControlClient
    {
        [Serializable]
        public struct HealthSettings
        {
            /// <summary>
            /// Same PriceData shape that the Price(PriceData[]) constructor reduces to paw, crystal
            /// and key counts.
            /// </summary>
            public PriceData[] pointPrice;
            public int respawnTime;
            public int max;
        }

        [Serializable]
        public struct WishSettings
        {
            public int playDelay;
            public int eatDelay;
            public int sleepDelay;
        }

        [Serializable]
        public struct CrystalValue
        {
            public int grade1;
            public int grade2;
            public int grade3;
        }

        [Serializable]
        public struct RateSettings
        {
            public bool isFake;
            public int level;
            public int closeInterval;
            public int lowRatingInterval;
        }

        // LEVEL SHOP ITEMS
        [Serializable]
        public struct SpecialOfferSettings
        {
            public int duration;
            public int cooldownFail;
            public int cooldownSuccess;
        }

        [Serializable]
        public struct FailSpecialOfferSettings
        {
            public int duration;
            public int cooldownFail;
            public int cooldownSuccess;
            public int streak;
        }

        [Serializable]
        public struct BirdSpecialOfferSettings
        {
            public int activeTime;
            public int inactiveTime;
            public DropData[] birdReward;
            public int[] birdTapCount;
            public int presentCooldown;
            public int cooldownSuccess;
        }

        [Serializable]
        public struct MoneyBoxOfferSettings
        {
            public int duration;
            public int cooldownFail;
            public int cooldownSuccess;
            public int multipiler;
        }

        [Serializable]
        public struct IntroOnStart
        {
            public bool enabled;
            public bool buttonEnabled;
        }

        [Serializable]
        public struct AutoGeneratedEvent
        {
            public int lifetime;
            public int cooldown;
        }

        [Serializable]
        public struct NewSpecialOfferSystem
        {
            public bool isOn;
            public int specialOfferStartItemID;
            public bool showOnLoad;
            public int failCountForShow;
            public bool showNewWindow;
            public bool showIcon;
        }

        [Serializable]
        public struct SkinChests
        {
            public bool buyWithoutSkins;
        }

        [Serializable]
        public struct Skins
        {
            public int levelEnabled;
            public DropData[] tutorDrop;
            public DropData[] rareChestDrop;
            public DropData[] greatChestDrop;
        }

        [Serializable]
        public struct UnityAds
        {
            public bool adsEnabled;
            public DropData[] drop;
            public string placementId;
            public int levelEnabled;
            public int maxAdsDaily;
        }

        [Serializable]
        public struct EventSkinOffer
        {
            public bool isOn;
            public bool isExtended;
            public int extendedBankItem;
            public int bankItem;
        }

        public float brickFallMaxVelocity;
        public float brickFallAcceleration;
        public int dartsNum;
        public int reshufflesBeforeDeadLock;
        public int convertionTurnsToScore;
        public int fiveMatchScore;
        public int fourMatchScore;
        public int typeTLMatchScore;
        public int minStartLife;
        public int maxStartLife;
        public int flyNegativeLuckIgnoreChance;
        public int botTimeCompensation;
        /// <summary>
        /// Both bot strings are parsed by SettingsLibrary.Init as comma-separated invariant-culture
        /// floats, with '.' as the decimal point.
        /// </summary>
        public string botMLParamsSimple;
        public string botMLParams;
        public HealthSettings health;
        public WishSettings wish;
        public CrystalValue crystalValue;
        public int hintDelay;
        public DropData[] dropOnStart;
        public int dayDuration;
        public int levelDropCrystalCurrency;
        public int levelDropPawCurrency;
        public float decorInfluenceRadius;
        public float petBubbleActiveTime;
        public float petPhraseDelay;
        /// <summary>
        /// Can be passed to the Price constructor, where a repeated currency id keeps the last
        /// count.
        /// </summary>
        public PriceData[] levelProgressPrice;
        public int InteractionHardPerDay;
        public int interactionKeysPerDay;
        public int InteractionDropCooldown; // время задержки до следующего шанса получить drop
        public bool forceRenameEnable; //разрешить принудительное переименование
        public RateSettings rate;
        public string app_version;

        //Skin Drop Compatibility
        public bool updateDropEnabled;
        public DropData[] updateDrop;
        public DropData[] updateQuestDropCompatibility;
        public string questCompatibilityVersion;
        public float petSilentDelay; // время, которое пет может молчать
        public SpecialOfferSettings specialOffer;
        public FailSpecialOfferSettings failSpecialOffer;
        public BirdSpecialOfferSettings birdSpecialOffer;
        public MoneyBoxOfferSettings moneyBoxOffer;
        public int notificationLine;
        public bool tutorialEnabled;
        public int lastLevel;
        public IntroOnStart introOnStart;
        public int lastQuest;
        public int[] hamsterRoadBlinkIdle;
        public int fbViralityActivateLevel;
        public DropData[] fbLoginRewardDrop;
        public int askInvitationsPerDay;
        public int livesWindowAskInvitationsPerDay;
        public string fbShareImage;
        public string vkShareImage; // Day Night cicle and event
        public bool showNewYear;
        public int levelForDayNightCircle;
        public int honeyAnimDuration;
        public int honeyAnimDelay;
        public int superEventMaxLevel;
        public int newsInterval;
        public int[] autoEventLowerLevelBound;
        public int[] autoEventUpperLevelBound;
        public AutoGeneratedEvent autoGeneratedEvent;
        public int bulbFirstWindowUp_LvlCount;
        public int bulbWindowUp_LvlInterval;
        public int bulbPoint2_LevelCount;
        public string bulbPoint3_GroupLink;
        public int bulbPoint4_FriendsCount;
        public DropData[] bulbDrop_CrystalsCount;
        public int minimumQuestToUnlockHouse;
        public NewSpecialOfferSystem newSpecialOffers;
        public bool bankActionsIsOn;
        public SkinChests skinChests;
        public Skins skins;
        public bool manualLoggingFbPurchase;
        public UnityAds unityAds;
        public bool showHalloween;
        public EventSkinOffer eventSkinOffer;
    }

    public ControlClient client;
}
