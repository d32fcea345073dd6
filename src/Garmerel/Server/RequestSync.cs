/*
 * Builds and sends the game-state sync request. Default snapshots the player's current state from
 * UserData into a JSON "game" field through GetDefaultQuery and FillBoosts. SafeMode instead sends
 * an empty game object with safeMode set to true. Both name the method "syncGame", set the
 * platform after AddRequiredFields has run, and send only inside the callback given to
 * SharedPrefs.GenerateUniqueId.
 */
using System.Linq;
using UnityEngine;
using Garmerel.Native.Crossplatform;

namespace Garmerel.Server
{
    public class RequestSync : Request
    {
        protected static string method = "syncGame";

        public RequestSync()
        {}

        /// <summary>
        /// The state snapshot is taken synchronously when Default is called; only the send waits
        /// for the unique ID callback.
        /// </summary>
        public static void Default(System.Action<ResponseStatus, SyncResponse> callback = null)
        {
            Query query = GetDefaultQuery();
            query.platform = DeviceInfo.Platform;            
            query.method = method;
            
            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                Server.Instance.TrySendRequest(query, callback);
            });
        }
        
        /// <summary>
        /// Unlike Default, the query is built inside the callback, so AddRequiredFields runs only
        /// once GenerateUniqueId has reached its callback; "game" is the literal "{}", so no player
        /// state is sent.
        /// </summary>
        public static void SafeMode(System.Action<ResponseStatus, SyncResponse> callback = null)
        {
            SharedPrefs.GenerateUniqueId(string.Empty, () =>
            {
                var query = new Query();
                query.Add("game", "{}");
                query.Add("safeMode", "true");
                query.Add("justRegister", "false");
                AddRequiredFields(ref query);
                query.platform = DeviceInfo.Platform;            
                query.method = method;
            
                Server.Instance.TrySendRequest(query, callback);
            });
        }

        /// <summary>
        /// Reads UserData, SettingsManager and device info at call time; the game object is
        /// serialized with JsonUtility only once it is fully populated.
        /// </summary>
        protected static Query GetDefaultQuery()
        {
            Query query = new Query();
            // os and os_version are split from SystemInfo.operatingSystem: "Android OS 10 /
            // API-29" yields "Android OS" and "10 / API-29", while a string matching neither
            // prefix fills both fields whole. client_version joins BundleVersion and VersionCode
            // with a dot, so "1.4" and 27 give "1.4.27".
            RequestSyncSession session = new RequestSyncSession
            {
                sid = UserData.Instance.session.counter,
                lang = SettingsManager.GetLanguage(),
                device = UnityEngine.SystemInfo.deviceModel,
                os = (UnityEngine.SystemInfo.operatingSystem.Contains("iPhone")) ? "iPhone OS" : UnityEngine.SystemInfo.operatingSystem.Contains("Android") ? "Android OS" : UnityEngine.SystemInfo.operatingSystem, 
                os_version = (UnityEngine.SystemInfo.operatingSystem.Contains("iPhone OS ")) ? UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty) : (UnityEngine.SystemInfo.operatingSystem.Contains("Android OS ")) ? UnityEngine.SystemInfo.operatingSystem.Replace("Android OS ", string.Empty) : UnityEngine.SystemInfo.operatingSystem,
                resolution = UnityEngine.Screen.currentResolution.width + "x" + UnityEngine.Screen.currentResolution.height,
                client_version = DeviceInfo.BundleVersion + "." + DeviceInfo.VersionCode
            };
            // animal starts empty and is filled by the loop below, and currency and boost are set
            // after this initializer; petSkin.isFirstReceived is always sent as true.
            RequestSyncGame game = new RequestSyncGame
            {
                level = UserData.Instance.levelProgress.GetCurrentLevelOrder(),
                name = UserData.Instance.UserName,
                animal = new System.Collections.Generic.List<SyncResponse.SyncGame.SyncGamePets>(),
                newQuest = UserData.Instance.quest.GetLastCompleted(),
                quest = UserData.Instance.quest.GetOldLastCompleted(),
                questCompleteCount = UserData.Instance.quest.CompleteCount,
                chestReceivedCount = UserData.Instance.quest.GetReceivedChestCount(),
                session = session,
                achievements = UserData.Instance.achievements.GetAll(),
                specialOffers = new SpecialOffers
                {
                    simple = new SimpleSpecialOffer
                    {
                        currentID = UserData.Instance.specialOffer.CurrentID
                    },
                    firstPay = new FirstPaySpecialOffer
                    {
                        isBirdPurchased = UserData.Instance.firstPaySpecialOffer.BirdPurchased
                    },
                    moneyBox = new MoneyBoxOffer()
                    {
                        crystal = UserData.Instance.moneyBoxOffer.CrystalCount
                    }
                },
                facebookRewards = UserData.Instance.facebookRewards.CreateSave(),
                events = UserData.Instance.events.GetEventsList(),
                decor = UserData.Instance.decor.GetDecorList(),
                dailyBonus = new DailyBonusSaveData
                {
                    lastDropTime = UserData.Instance.chestSkin.GetLastDropTime()
                },
                petSkin = new PetSkinSaveData()
                {
                    aquiredIds = UserData.Instance.petSkin.GetSkinIds().ToArray(),
                    notAppliedIds = UserData.Instance.petSkin.GetNotAppliedSkins().ToArray(),
                    isFirstReceived = true
                },
                skinChest = UserData.Instance.chestSkin.CreateSave(),
                tutorial = UserData.Instance.tutorial.CreateSave()
            };

            // One entry per id from GetAllEnabled, carrying its name and current skin id.
            foreach (int id in UserData.Instance.pets.GetAllEnabled())
            {
                string name = UserData.Instance.pets.GetName(id);
                int skinId = UserData.Instance.pets.GetSkin(id);

                var pet = new SyncResponse.SyncGame.SyncGamePets
                {
                    id = id,
                    petName = name,
                    skinId = skinId
                };
                
                game.animal.Add(pet);
                
                Debug.LogFormat("sync pet {0}", name);
            }

            // Each currency sends its current count in the real field, read by MoneyType index.
            game.currency = new SyncResponse.SyncGame.SyncGameCurrencySent
            {
                paw = new SyncResponse.SyncGame.SyncGameCurrencySent.SyncGameCurrencyData 
                { 
                    real = UserData.Instance.money.GetCount((int) MoneyType.Paw)
                },
                crystal = new SyncResponse.SyncGame.SyncGameCurrencySent.SyncGameCurrencyData 
                { 
                    real = UserData.Instance.money.GetCount((int) MoneyType.Crystal)
                },
                key = new SyncResponse.SyncGame.SyncGameCurrencySent.SyncGameCurrencyData 
                {
                    real = UserData.Instance.money.GetCount((int) MoneyType.Key)
                }
            };

            // Must run before the ToJson call below, or the boost array would not be in place when
            // game is serialized.
            FillBoosts(ref game);

            // SafeMode uses the same three keys and differs only in the game value and the
            // safeMode flag.
            query.Add("game", JsonUtility.ToJson(game));
            query.Add("safeMode", "false");
            query.Add("justRegister", "false");
            AddRequiredFields(ref query);

            return query;
        }

        /// <summary>
        /// game is taken by ref so the boost array assignment reaches the caller's variable even if
        /// RequestSyncGame is a value type.
        /// </summary>
        private static void FillBoosts(ref RequestSyncGame game)
        {
            var boosts = UserData.Instance.boost.GetAll();
            int boostsCount = boosts.Count;            

            // The array is sized from the collection's Count and filled in enumeration order, each
            // entry pairing a boost id (Key) with its count (Value); an empty collection yields an
            // empty array.
            game.boost = new SyncResponse.SyncGame.SyncGameBoost[boostsCount];            

            int counter = 0;
            foreach (var boost in boosts)
            {                
                var syncBoost = new SyncResponse.SyncGame.SyncGameBoost { id = boost.Key, count = boost.Value };                

                game.boost[counter++] = syncBoost;                
            }
        }
    }
}
