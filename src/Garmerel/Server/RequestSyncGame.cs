/*
 * A serializable payload that gathers game state for a sync request: level, name, pets, currency,
 * boosts, quest counters, session details and several save-data blocks. Pet, currency and boost
 * entries reuse types nested in SyncResponse.SyncGame, so the request and the response share those
 * shapes.
 */
using System;
using System.Collections.Generic;

namespace Garmerel.Server
{
    [Serializable]
    public struct RequestSyncGame
    {
        public int level;
        public string name;
        public List<SyncResponse.SyncGame.SyncGamePets> animal;
        public SyncResponse.SyncGame.SyncGameCurrencySent currency;

        public SyncResponse.SyncGame.SyncGameBoost[] boost;
        /// <summary>
        /// These are quest progress counters sent as plain integers alongside the current quest.
        /// </summary>
        public int quest;
        public int newQuest;
        public int questCompleteCount;
        public int chestReceivedCount;

        /// <summary>
        /// Device and client details travel with every sync request.
        /// </summary>
        public RequestSyncSession session;

        public List<AchievementsSaveData> achievements;

        public FacebookRewardsSaveData facebookRewards;

        public List<EventSaveData.EventInfo> events;

        public int inviteCount;
        public bool referralDrop;
        /// <summary>
        /// Holds the simple, first-pay and money box offer states together.
        /// </summary>
        public SpecialOffers specialOffers;

        public List<DecorSaveData.DecorInfo> decor;

        public LivesSaveData lives;

        public DailyBonusSaveData dailyBonus;

        public PetSkinSaveData petSkin;
        public SkinChestSaveData skinChest;
        public TutorialSaveData tutorial;
    }
}
