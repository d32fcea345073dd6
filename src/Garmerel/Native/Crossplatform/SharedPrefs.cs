/*
 * Finds or obtains a persistent unique player id and notifies waiting callers once it is settled.
 * GenerateUniqueId queues the caller's callback and then tries, in order, the id already in
 * memory, the copy in PlayerPrefs, the copy in cloud saves, and finally a server registration
 * after an internet check. Every path ends in ApplyCallbacks, which runs the queue and then
 * empties it. isInvoked blocks new runs while a registration request is pending, and every
 * assignment to UniqueId also calls ActionsAfterIdSet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garmerel.Server;

namespace Garmerel.Native.Crossplatform
{
    public class SharedPrefs
    {
        /// <summary>
        /// Callbacks waiting for the id; GenerateUniqueId and AddCallback fill it, and
        /// ApplyCallbacks runs and clears it.
        /// </summary>
        private static readonly List<Action> Callbacks = new List<Action>();

        public const string UNIQUE_ID_SAVE_KEY = "uniqueId";
        public const string FILE_NAME = "Pets_100.id";
        
        private static string _uniqueId = string.Empty;
        public static bool isInvoked;
        public static bool isFirstGeneration;
        public static bool isNewRegister;

        private const string SYNC_API = "mobile_sync";
        private const string DEFAULT_PLATFORM_ID = "garmerel";


        private static AndroidJavaClass javaClass;


        /// <summary>
        /// The getter trims spaces, newlines and carriage returns from both ends on every read, so
        /// a stored " abc\n" reads as "abc" while the field keeps the raw value.
        /// </summary>
        public static string UniqueId
        {
            get
            {
                char[] trimmingChars = new char[] {'\n', ' ', '\r'};
                var id = _uniqueId.Trim(trimmingChars);
                return id;
            }
            set
            {
                _uniqueId = value;
                ActionsAfterIdSet();
            }
        }

        /// <summary>
        /// Builds a JSON object from the trimmed id and a fixed locale; the id is inserted without
        /// escaping, so it must contain no quotes or backslashes for the JSON to stay valid.
        /// </summary>
        public static string Authvars
        {
            get { return $"{{\"platformId\":\"{UniqueId}\",\"locale\":\"ru\"}}"; }
        }

        private static void ActionsAfterIdSet()
        {
            AppsFlyerHelper.TryInitialize();
        }

        /// <summary>
        /// The callback is queued before the early exits, so a caller arriving while a registration
        /// is pending is still notified when that request ends. An id equal to DEFAULT_PLATFORM_ID
        /// counts as unassigned: a default id in memory falls through to the stored copy, and a
        /// stored default goes to registration instead of the cloud.
        /// </summary>
        public static void GenerateUniqueId(string query = "", Action internalCallback = null)
        {
            if (internalCallback != null)
                Callbacks.Add(internalCallback);

            if (isInvoked)
                return;

            if (!string.IsNullOrEmpty(UniqueId)
                && UniqueId != DEFAULT_PLATFORM_ID)
            {
                ApplyCallbacks();
                return;
            }

            // A query naming the sync API skips generation and releases the callbacks with
            // whatever id is present.
            if (query.Contains(SYNC_API))
            {
                ApplyCallbacks();
                return;
            }

            var uniqueId = Read("/Garmerel/Pets_100.id");
            if (!string.IsNullOrEmpty(uniqueId))
            {
                UniqueId = uniqueId;
                if (uniqueId != DEFAULT_PLATFORM_ID)
                {
                    // The callbacks are released without waiting for the cloud; the cloud copy is
                    // written only when the cloud returns empty.
                    GPGSWrapper.LoadUniqueIdFromCloud((result) =>
                    {
                        if (string.IsNullOrEmpty(result))
                            GPGSWrapper.SaveUniqueIdToCloud(UniqueId);
                    });
                    ApplyCallbacks();
                }
                else
                    DeviceInfo.CheckInternet(OnInternetSuccess, ApplyCallbacks);
            }
            else
            {
                Debug.Log($"---------- Try load from cloud");
                // With nothing stored locally, a cloud copy is adopted and written to PlayerPrefs;
                // an empty cloud result leads to the internet check, whose fail path releases the
                // callbacks with no id.
                GPGSWrapper.LoadUniqueIdFromCloud((result) =>
                {
                    if (string.IsNullOrEmpty(result))
                        DeviceInfo.CheckInternet(OnInternetSuccess, ApplyCallbacks);
                    else
                    {
                        UniqueId = result;
                        Save("/Garmerel", FILE_NAME, UniqueId);
                        ApplyCallbacks();
                    }
                });
            }
        }

        private static void OnInternetFail()
        {
            Debug.Log($"---------- GenerateUniqueId. Internet not available");
            ApplyCallbacks();
        }

        private static void OnInternetSuccess()
        {
            Debug.Log($"---------- GenerateUniqueId. Try sync");
            // On an OK status with a non-empty platformId, the id is adopted and written to
            // PlayerPrefs and the cloud, and isNewRegister records that no id existed before; the
            // callbacks are released whatever the status.
            RequestRegister.Default((status, response) =>
            {
                if (status == Request.ResponseStatus.OK && !string.IsNullOrEmpty(response.platformId))
                {
                    if (string.IsNullOrEmpty(UniqueId))
                        isNewRegister = true;

                    UniqueId = response.platformId;
                    
                    Save("/Garmerel", FILE_NAME, UniqueId);
                    
                    GPGSWrapper.SaveUniqueIdToCloud(UniqueId);
                }
                ApplyCallbacks();
            });
            // Set after the request is issued, so later GenerateUniqueId calls only queue their
            // callbacks until ApplyCallbacks clears the flag.
            isInvoked = true;
        }

        private static void ApplyCallbacks()
        {
            isInvoked = false;

            // Runs every queued callback in insertion order, then empties the queue.
            foreach (var callback in Callbacks)
            {
                callback();
            }
            Callbacks.Clear();
        }

        #region Java Delegates

        /// <summary>
        /// Loads the stored id into memory at most once per process, since a set javaClass makes
        /// later calls return early; an empty stored value leaves UniqueId unchanged. ClearSave
        /// needs this to have run.
        /// </summary>
        public static void Init()
        {
            if (javaClass != null)
                return;

            javaClass = new AndroidJavaClass("unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate");
                
            var uniqueId = Read("/Garmerel/Pets_100.id");
            if (!string.IsNullOrEmpty(uniqueId))
            {
                UniqueId = uniqueId;
            }   
            
            Debug.Log($"---------- Shared Prefs uniqueId on init: {UniqueId}");
        }

        /// <summary>
        /// Writes val to PlayerPrefs under UNIQUE_ID_SAVE_KEY and flushes it to disk; a null or
        /// empty val is ignored, so erasing goes through ClearSave. Each write sets
        /// isFirstGeneration.
        /// </summary>
        public static void Save(string directory, string key, string val)
        {
            if(string.IsNullOrEmpty(val))
                return;
            
            PlayerPrefs.SetString(UNIQUE_ID_SAVE_KEY, val);
            PlayerPrefs.Save();
            isFirstGeneration = true;
        }
        
        /// <summary>
        /// Returns the PlayerPrefs string under UNIQUE_ID_SAVE_KEY, or an empty string when that
        /// key has never been saved.
        /// </summary>
        public static string Read(string key)
        {
            var result = string.Empty;
            
            if (string.IsNullOrEmpty(result))
            {
                if(PlayerPrefs.HasKey(UNIQUE_ID_SAVE_KEY))
                    result = PlayerPrefs.GetString(UNIQUE_ID_SAVE_KEY);
            }

            return result;
        }

        /// <summary>
        /// Queues a callback without starting a run; it fires at the next ApplyCallbacks.
        /// </summary>
        public static void AddCallback(Action callback)
        {
            Callbacks.Add(callback);
        }

        /// <summary>
        /// Deletes the local copy, writes an empty cloud copy and passes an empty value to the Java
        /// plugin's Save; the in-memory UniqueId is left unchanged.
        /// </summary>
        public static void ClearSave()
        {
            PlayerPrefs.DeleteKey(UNIQUE_ID_SAVE_KEY);
            GPGSWrapper.SaveUniqueIdToCloud(string.Empty);
            javaClass.CallStatic("Save", "/Garmerel", FILE_NAME, string.Empty);
            Debug.Log($"==== UniqueId cleared");
        }

        #endregion
    }
}
