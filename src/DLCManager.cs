/*
 * Downloads, caches and serves Unity asset bundles for pets, skins and decor. Public
 * DownloadAssetBundle calls run DownloadAssetBundleEnumerator on the MainBehavior singleton. That
 * enumerator first checks the in-memory AssetBundleRefs table; otherwise it shares one
 * BundleDownloadJob per full url through _downloadJobs, then hands the bundle to a BundleRoutine
 * to extract assets and records it. StartBackgroundDownload starts a background pass that gathers
 * pets, skins and decor not yet in Unity's cache and downloads them one at a time, raising
 * OnBackgroundDownloadStepEnd along the way. The remaining helpers build those candidate lists,
 * check local resources and the cache, and load bundles from local files into the same table.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Object = UnityEngine.Object;

public class DLCManager
{
    /// <summary>
    /// Pairs a loaded bundle with the url and version it was created from; the values in
    /// AssetBundleRefs are instances of this.
    /// </summary>
    public class AssetBundleReference
    {
        public AssetBundle assetBundle;

        private int _version;
        private string _url;

        public AssetBundleReference(string urlIn, int versionIn)
        {
            _url     = urlIn;
            _version = versionIn;
        }
    }

    /// <summary>
    /// One in-flight download of a full url, shared through _downloadJobs so that concurrent
    /// requests for the same url wait on a single WWW instead of each starting their own.
    /// </summary>
    private class BundleDownloadJob
    {
        private string _url;
        private int _version;
        private List<Action<WWW>> _progressList;
        public AssetBundleReference bundleRef;

        private bool _inAction;

        public BundleDownloadJob(string url, int version)
        {
            _url             = url;
            _version         = version;
            _progressList    = new List<Action<WWW>>();
        }

        /// <summary>
        /// Only the first call on a job performs the download, because startCounter++ == 0 is true
        /// just once; later calls start a coroutine that waits until the job is deactivated.
        /// </summary>
        public Coroutine Start(Action<WWW> progress = null)
        {
            _inAction = true;
            return SingletonBehavior<MainBehavior>.Instance.StartCoroutine(StartEnumerator(startCounter++ == 0, progress));
        }
        
        private int startCounter;

        public IEnumerator StartEnumerator(bool firstStart, Action<WWW> progress = null)
        {
            if (progress != null) _progressList.Add(progress);

            if (!firstStart)
            {
                Debug.LogWarning("### Asset bundle already downloading, wait it");
                // A later caller blocks while the job is active and then returns without
                // downloading, leaving its caller to read bundleRef afterwards. If the job is no
                // longer active, it falls through and downloads again.
                if (_inAction)
                {
                    while (_inAction)
                    {
                        yield return null;
                    }

                    yield break;
                }
            }

            using (WWW www = WWW.LoadFromCacheOrDownload(_url, _version))
            {
                // Progress is reported every frame until the request finishes, plus once more for
                // the final state; without a progress callback, the yield below alone waits for
                // completion.
                if (progress != null)
                {
                    while (!www.isDone)
                    {
                        progress(www);
                        yield return null;
                    }

                    progress(www);
                }

                // Yielding the WWW suspends the coroutine until the request is done.
                yield return www;

                // On error bundleRef stays null, which DownloadAssetBundleEnumerator treats as a
                // failed download.
                if (www.error != null)
                {
                    Debug.LogWarning("[DLC] " + _url + " download error: " + www.error);
                    yield return null;
                }
                else
                {
                    bundleRef = new AssetBundleReference(_url, _version)
                    {
                        assetBundle = www.assetBundle
                    };
                }
            }
        }

        /// <summary>
        /// Ends the job: callers waiting in StartEnumerator leave their loop on their next frame,
        /// and the progress list is dropped.
        /// </summary>
        internal void Deactivate()
        {
            _inAction    = false;
            _progressList = null;
        }
    }

    /// <summary>
    /// In-memory bundles keyed by relative url plus version, joined by string concatenation: url
    /// "pets/cat" with version 0 gives the key "pets/cat0".
    /// </summary>
    private static readonly Dictionary<string, AssetBundleReference> AssetBundleRefs = new Dictionary<string, AssetBundleReference>();
    
    /// <summary>
    /// Running download jobs keyed by the full url (Main.staticUrl plus the relative url); an entry
    /// is removed once its download has finished or failed.
    /// </summary>
    private static Dictionary<string, BundleDownloadJob> _downloadJobs = new Dictionary<string, BundleDownloadJob>();

    /// <summary>
    /// Returns null when the bundle was never loaded into memory or has been unloaded; it never
    /// starts a download.
    /// </summary>
    public static AssetBundle GetAssetBundle(string url, int version)
    {
        string key = url + version;
        AssetBundleReference val;
        if (AssetBundleRefs.TryGetValue(key, out val)) return val.assetBundle;
        return null;
    }

    /// <summary>
    /// The overloads differ only in the routine wrapped around url and callback (bool result, one
    /// named asset, all assets, or a decor item); each runs DownloadAssetBundleEnumerator as a
    /// coroutine on the MainBehavior singleton.
    /// </summary>
    public static Coroutine DownloadAssetBundle(int id, string url, int version, Action<bool> callback,
        Action<WWW> progress = null)
    {
        return SingletonBehavior<MainBehavior>.Instance.StartCoroutine(
            DownloadAssetBundleEnumerator(id, version, new BoolBundleRoutine(url, callback), progress));
    }

    public static Coroutine DownloadAssetBundle(int id, string url, int version, string name,
        Action<Object> callback, Action<WWW> progress = null)
    {
        return SingletonBehavior<MainBehavior>.Instance.StartCoroutine(
            DownloadAssetBundleEnumerator(id, version, new NamedBundleRoutine(url, name, callback), progress));
    }

    public static Coroutine DownloadAssetBundle(int id, string url, int version, Action<Object[]> callback,
        Action<WWW> progress = null)
    {
        return SingletonBehavior<MainBehavior>.Instance.StartCoroutine(
            DownloadAssetBundleEnumerator(id, version, new AllBundleRoutine(url, callback), progress));
    }

    public static Coroutine DownloadDecorAssetBundle(DecorLibItem decorLibItem, int version, string name,
        Action<Object> callback, Action<WWW> progress = null)
    {
        return SingletonBehavior<MainBehavior>.Instance.StartCoroutine(
            DownloadAssetBundleEnumerator(decorLibItem.id, version, new DecorBundleRoutine(decorLibItem, name, callback), progress));
    }

    /// <summary>
    /// Resolves a bundle for the routine and runs routine.Start on it. Every exit path, including
    /// the empty-url and failed-download ones, ends in routine.Complete.
    /// </summary>
    public static IEnumerator DownloadAssetBundleEnumerator<T>(int id, int version, BundleRoutine<T> routine,
        Action<WWW> progress = null)
    {
        yield return new WaitForEndOfFrame();

        string key = routine.Url + version;
        // UnityEngine.Object converts to false when null or destroyed, so only a live in-memory
        // bundle takes this path.
        if (GetAssetBundle(routine.Url, version))
        {
            yield return routine.Start(GetAssetBundle(routine.Url, version));
            routine.Complete();
        }
        else
        {
            // The full url is used only for the download job and Unity's cache; the in-memory key
            // above stays based on the relative url.
            string fullUrl = Main.staticUrl + routine.Url;

            if (string.IsNullOrEmpty(routine.Url))
            {
                Debug.LogWarning("[DLC] " + fullUrl + ": url is empty, assetID is " + id);
                routine.Complete();
                yield break;
            }

            BundleDownloadJob job;
            if (_downloadJobs.ContainsKey(fullUrl))
            {
                job = _downloadJobs[fullUrl];
            }
            else
            {
                // The download always uses cache version 0, whatever version was passed; the
                // version only shapes the in-memory key.
                job = new BundleDownloadJob(fullUrl, 0);
                _downloadJobs.Add(fullUrl, job);
            }

            // For the first requester this runs the download; for the others it waits until that
            // download's job is deactivated.
            var jobCoroutine = job.Start(progress);

            yield return jobCoroutine;

            AssetBundleReference bundleRef = job.bundleRef;
            // Null after a download error, including for callers that waited on a job whose
            // download failed.
            if (bundleRef == null)
            {
                job.Deactivate();
                _downloadJobs.Remove(fullUrl);
                routine.Complete();
                yield break;
            }

            yield return routine.Start(bundleRef.assetBundle);

            // The guard matters when several callers shared one job: each reaches this line with
            // the same bundleRef, and a second Add with the same key would throw.
            if (!AssetBundleRefs.ContainsKey(key)) AssetBundleRefs.Add(key, bundleRef);

            // Deactivating releases callers still waiting on this job, and removing it lets a
            // later request for the url create a fresh job.
            job.Deactivate();
            _downloadJobs.Remove(fullUrl);

            routine.Complete();
        }
    }

    private static void NamedBundleRoutine()
    {
    }

    /// <summary>
    /// Unload(true) also destroys objects already loaded from the bundle, while Unload(false) keeps
    /// them. Removing the entry makes the next request download or load the bundle again.
    /// </summary>
    public static void UnloadAssetBundle(string url, int version, bool unloadAllObjects)
    {
        string key = url + version;
        AssetBundleReference val;
        if (AssetBundleRefs.TryGetValue(key, out val))
        {
            val.assetBundle.Unload(unloadAllObjects);
            val.assetBundle = null;
            AssetBundleRefs.Remove(key);
        }
    }

    public static void CleanCache()
    {
        Caching.ClearCache();
    }

    /// <summary>
    /// Checks Unity's cache under the same full url that download jobs use; the background pass and
    /// the candidate lists pass version 0, matching the version the jobs download with.
    /// </summary>
    public static bool IsCached(string url, int version = 0)
    {
        return Caching.IsVersionCached(Main.staticUrl + url, version);
    }

    /// <summary>
    /// True when the current quest is past the unlock threshold, or exactly at it with
    /// money.GetCount(1) one below the quest's Price count. For example, threshold 10, quest 10,
    /// count 4 and Price.Count 5 gives true. No current quest gives false.
    /// </summary>
    public static bool LocationHouseLoadAvaible
    {
        get
        {
            QuestLibItem curQuest = UserData.Instance.quest.GetCurrentQuest();
            if (curQuest != null)
            {
                if (curQuest.id > SettingsLibrary.Instance.client.minimumQuestToUnlockHouse)
                {
                    return true;
                }

                if (curQuest.id == SettingsLibrary.Instance.client.minimumQuestToUnlockHouse)
                {
                    int curMoneyCount = UserData.Instance.money.GetCount(1);
                    if (curMoneyCount + 1 == curQuest.Price.Count)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// True when any listed string occurs anywhere in the name, not only at its start; an empty
    /// list gives false.
    /// </summary>
    private static bool EntryBundle(string bundleItemName, List<string> excludedPrefix)
    {
        foreach (string t in excludedPrefix)
        {
            if (bundleItemName.Contains(t))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Raised when a background run ends because no quest is current or nothing is left to load,
    /// and after each background item's download callback.
    /// </summary>
    public static event Action OnBackgroundDownloadStepEnd;

    private static bool _backgroundDownloadActive;

    private static bool _backgroundDownloadDownloading;

    /// <summary>
    /// Handle kept so that StopBackgroundDownload can stop the run.
    /// </summary>
    private static Coroutine _backgroundDownloadCoroutine;

    /// <summary>
    /// Waits two seconds and builds the list of missing pets, skins and decor. It then downloads
    /// them one after another, pausing five seconds after each started download, and finally stops
    /// itself.
    /// </summary>
    private static IEnumerator StartBackgroundDownloadEnumerator()
    {
        yield return new WaitForSeconds(2f);

        QuestLibItem curQuest = UserData.Instance.quest.GetCurrentQuest();
        if (curQuest == null)
        {
            // Все квесты закончены, ничего не качаем
            if (OnBackgroundDownloadStepEnd != null) OnBackgroundDownloadStepEnd();
            StopBackgroundDownload();
            yield break;
        }

        
        // Pets and skins with an empty asset link are left out; decor comes from location ids 1
        // and 2 plus the current quest and the quests after it.
        List<IBundleLoadable> assetsForLoad = GetAllPetsForLoad(true);
        assetsForLoad.AddRange(GetAllSkinsForLoad(true));
        assetsForLoad.AddRange(GetAllDecors(new List<int> {1, 2}));
        
        
        if (assetsForLoad.Count == 0)
        {
            // Все ассеты уже скачены
            if (OnBackgroundDownloadStepEnd != null) OnBackgroundDownloadStepEnd();
            StopBackgroundDownload();
            yield break;
        }

        foreach (IBundleLoadable asset in assetsForLoad)
        {
            string nameForDownload = string.Empty;
            // A pet loads the asset named "pet_" plus its id. Decor loads "decor.prefab", or the
            // style-specific prefab of the item itself or of its linked decor: id 12 with a stored
            // style 3 gives "12_3.prefab". Any other type keeps the empty name and loads every
            // asset in the bundle.
            if (asset is PetLibItem)
            {
                nameForDownload = $"pet_{asset.GetID()}";
            }
            else if (asset is DecorLibItem)
            {
                var decor = asset as DecorLibItem;
                nameForDownload = "decor.prefab";
                if (decor.decorSelect)
                {
                    nameForDownload = $"{decor.id}_{UserData.Instance.decor.GetStyle(decor.id)}.prefab";
                }
                else if (decor.linkedDecor != 0)
                {
                    nameForDownload = $"{decor.id}_{UserData.Instance.decor.GetStyle(decor.linkedDecor)}.prefab";
                }
            }
            
            // Checked again because the list was built before earlier iterations and their pauses;
            // an item cached in the meantime is skipped without a pause.
            var isCached = IsCached(asset.GetLink(), 0);
            if (isCached) continue;

            // Cleared again by FinishDownloadingStep from the download callback.
            _backgroundDownloadDownloading = true;

            if (nameForDownload != string.Empty)
            {
                // A missing asset is logged as an error but still ends the step, so the loop moves
                // on in either case.
                yield return DownloadAssetBundleEnumerator(asset.GetID(), 0, new NamedBundleRoutine(asset.GetLink(), nameForDownload, (obj) =>
                {
                    if (obj == null)
                    {
                        Debug.Log($"[DLC] error download {asset.GetID()}");
                    }

                    Debug.Log($"[DLC] finish download {asset.GetID()} link: {asset.GetLink()}");

                    FinishDownloadingStep();
                }));
            }
            else
            {
                yield return DownloadAssetBundleEnumerator(asset.GetID(), 0, new AllBundleRoutine(asset.GetLink(), (objects) =>
                {
                    if (objects == null || objects.Length == 0)
                    {
                        Debug.Log($"[DLC] error download {asset.GetID()}");
                    }

                    Debug.Log($"[DLC] finish download {asset.GetID()} link: {asset.GetLink()}");

                    FinishDownloadingStep();
                }));
            }
            

            yield return new WaitForSeconds(5);
        }

        StopBackgroundDownload();
    }

    /// <summary>
    /// Ends one background step by clearing the downloading flag and notifying
    /// OnBackgroundDownloadStepEnd listeners.
    /// </summary>
    private static void FinishDownloadingStep()
    {
        _backgroundDownloadDownloading = false;
        if (OnBackgroundDownloadStepEnd != null) OnBackgroundDownloadStepEnd();
    }

    /// <summary>
    /// Both collectors fill the same dictionary keyed by decor id, so an item needed by a location
    /// and by a quest appears only once. Their own return values are not used here; the merged
    /// dictionary values are sorted by order.
    /// </summary>
    public static List<IBundleLoadable> GetAllDecors(List<int> activeDecorsLocations, Dictionary<int, DecorLibItem> decorsForLoad = null)
    {
        if (decorsForLoad == null) decorsForLoad = new Dictionary<int, DecorLibItem>();
        
        GetAllDecorsByLocation(activeDecorsLocations, decorsForLoad);
        GetAllDecorsFromCurrentQuest(decorsForLoad);
        var sort = decorsForLoad.Values.OrderBy(o => o.order);
        var decorsSorted = sort.Cast<IBundleLoadable>().ToList();
        return decorsSorted;
    }

    /// <summary>
    /// Collects the decor active in each given location into decorsForLoad and returns all its
    /// values sorted by order, including any the caller had already put there.
    /// </summary>
    public static List<IBundleLoadable> GetAllDecorsByLocation(List<int> activeDecorsLocations, Dictionary<int, DecorLibItem> decorsForLoad = null)
    {
        if (decorsForLoad == null) decorsForLoad = new Dictionary<int, DecorLibItem>();
        
        foreach (int locationId in activeDecorsLocations)
        {
            GetActiveDecorsByLocation(decorsForLoad, locationId);
        }

        var values = decorsForLoad.Values;
        List<IBundleLoadable> decorsSorted = new List<IBundleLoadable>(values.Count);
        foreach (DecorLibItem decor in decorsForLoad.Values.OrderBy(o => o.order))
        {
            decorsSorted.Add(decor);
        }

        return decorsSorted;
    }

    /// <summary>
    /// Adds the decor of the current quest and of every quest after it; with no current quest, only
    /// what the dictionary already holds is returned.
    /// </summary>
    public static List<DecorLibItem> GetAllDecorsFromCurrentQuest(Dictionary<int, DecorLibItem> decorsForLoad = null)
    {
        if (decorsForLoad == null) decorsForLoad = new Dictionary<int, DecorLibItem>();
        
        QuestLibItem curQuest = UserData.Instance.quest.GetCurrentQuest();
        if (curQuest != null)
        {
            GetAllDecorsFromQuest(decorsForLoad, curQuest);
        }

        var decorsSorted = decorsForLoad.Values.OrderBy(o => o.order).ToList();
        return decorsSorted;
    }
    
    /// <summary>
    /// Same as GetAllDecorsFromCurrentQuest, but limited to the current quest itself.
    /// </summary>
    public static List<DecorLibItem> GetAllDecorsByCurrentQuest(Dictionary<int, DecorLibItem> decorsForLoad = null)
    {
        if (decorsForLoad == null) decorsForLoad = new Dictionary<int, DecorLibItem>();
        
        QuestLibItem curQuest = UserData.Instance.quest.GetCurrentQuest();
        if (curQuest != null)
        {
            GetAllDecorsFromQuest(decorsForLoad, curQuest, true);
        }

        var decorsSorted = decorsForLoad.Values.OrderBy(o => o.order).ToList();
        return decorsSorted;
    }

    /// <summary>
    /// Skips decor shipped in resources, unknown ids, bundles already in Unity's cache and ids
    /// already collected.
    /// </summary>
    private static void GetActiveDecorsByLocation(Dictionary<int, DecorLibItem> decorsForLoad, int locationId)
    {
        List<int> activeDecorsIDs = UserData.Instance.GetActiveDecors(locationId, 0);
        foreach (int decorId in activeDecorsIDs)
        {
            // если декор в ресах, то мы его в даунлоаде не пихаем 
            if (HasDecorInResources(decorId)) continue;
            var decor = DecorLibrary.Instance.GetItem(decorId);
            if (decor == null)
            {
                continue;
            }

            if (IsCached(decor.asset, 0)) continue;
            if (!decorsForLoad.ContainsKey(decor.id))
            {
                decorsForLoad.Add(decor.id, decor);
            }
        }
    }
    

    /// <summary>
    /// Walks quests by consecutive ids starting at startQuest and stops at the first id
    /// QuestLibrary has no item for: starting at quest 7, it scans 7, 8, 9 and so on. With
    /// onlyStartQuest, it scans just the first one.
    /// </summary>
    private static void GetAllDecorsFromQuest(Dictionary<int, DecorLibItem> decorsForLoad, QuestLibItem startQuest, bool onlyStartQuest = false)
    {
        int curId = startQuest.id;
        while (startQuest != null)
        {
            foreach (int decorId in startQuest.place.decor)
            {
                // если декор в ресах, то мы его в даунлоаде не пихаем 
                if (HasDecorInResources(decorId)) continue;
                var decor = DecorLibrary.Instance.GetItem(decorId);
                if (decor == null)
                {
                    Debug.LogWarning($"decorLib with id {decorId} null!");
                    continue;
                }

                if (IsCached(decor.asset, 0)) continue;
                if (!decorsForLoad.ContainsKey(decor.id))
                {
                    decorsForLoad.Add(decor.id, decor);
                }
            }

            if (onlyStartQuest) break;
            curId++;
            startQuest = QuestLibrary.Instance.GetItem(curId);
        }
    }

    /// <summary>
    /// Enabled pets whose bundle still has to be downloaded: not local, known to PetLibrary and not
    /// cached. Repeats are dropped.
    /// </summary>
    public static List<IBundleLoadable> GetActivePetsToLoad()
    {
        var petList = new List<IBundleLoadable>();
        List<int> activePets = UserData.Instance.pets.GetAllEnabled();
        foreach (int petId in activePets)
        {
            // если питомец в ресах, то мы его в даунлоаде не пихаем 
            if (HasPetInResources(petId)) continue;
            var petItem = PetLibrary.Instance.GetItem(petId);
            if (petItem == null)
            {
                continue;
            }
            if (IsCached(petItem.asset, 0)) continue;

            if (!petList.Contains(petItem))
            {
                petList.Add(petItem);
            }
        }

        return petList;
    }

    /// <summary>
    /// Applies the same filter to every pet in PetLibrary; with ignoreEmptyAsset, pets with a null
    /// or empty asset link are skipped as well.
    /// </summary>
    public static List<IBundleLoadable> GetAllPetsForLoad(bool ignoreEmptyAsset = false)
    {
        var petList = new List<IBundleLoadable>();
        List<PetLibItem> allPets = PetLibrary.Instance.GetAll();
        foreach (var petItem in allPets)
        {
            if (petItem == null)
            {
                continue;
            }

            if (ignoreEmptyAsset)
            {
                if (petItem.asset == null || petItem.asset == string.Empty)
                    continue;
            }

            // если питомец в ресах, то мы его в даунлоаде не пихаем 
            if (HasPetInResources(petItem.id)) continue;
            if (IsCached(petItem.asset, 0)) continue;

            if (!petList.Contains(petItem))
            {
                petList.Add(petItem);
            }
        }

        return petList;
    }

    /// <summary>
    /// Looks up the selected skin of each enabled pet and skips local, unknown and cached skins.
    /// Pets sharing a skin add it more than once, since no duplicate check is made.
    /// </summary>
    public static List<IBundleLoadable> GetActiveSkinsToLoad()
    {
        List<int> activePets = UserData.Instance.pets.GetAllEnabled();
        var skinsList = new List<IBundleLoadable>();
        foreach (int petId in activePets)
        {
            PetSkinLibItem skin = PetSkinLibrary.Instance.GetItem(UserData.Instance.pets.GetSkin(petId));
            if (skin == null) continue;
            if (skin.isLocal) continue;
            if (IsCached(skin.asset, 0)) continue;
            skinsList.Add(skin);
        }

        return skinsList;
    }

    /// <summary>
    /// Every non-local, uncached skin in PetSkinLibrary; ignoreEmptyAsset also drops skins with a
    /// null or empty asset link.
    /// </summary>
    public static List<IBundleLoadable> GetAllSkinsForLoad(bool ignoreEmptyAsset = false)
    {
        List<PetSkinLibItem> skins = PetSkinLibrary.Instance.GetItems();
        var skinsList = new List<IBundleLoadable>();
        foreach (PetSkinLibItem skin in skins)
        {
            if (skin == null) continue;
            if (ignoreEmptyAsset)
            {
                if (skin.asset == null || skin.asset == string.Empty)
                    continue;
            }

            if (skin.isLocal) continue;
            if (IsCached(skin.asset, 0)) continue;
            skinsList.Add(skin);
        }

        return skinsList;
    }

    /// <summary>
    /// Does nothing while a run is active; otherwise any earlier coroutine handle is stopped before
    /// a new run starts.
    /// </summary>
    public static void StartBackgroundDownload()
    {
        if (_backgroundDownloadActive) return;

        StopBackgroundDownload();

        _backgroundDownloadActive    = true;
        _backgroundDownloadCoroutine = SingletonBehavior<MainBehavior>.Instance.StartCoroutine(StartBackgroundDownloadEnumerator());
    }

    /// <summary>
    /// Clears the active flag even when no run was started; the downloading flag is left as it is.
    /// </summary>
    public static void StopBackgroundDownload()
    {
        _backgroundDownloadActive = false;
        if (_backgroundDownloadCoroutine != null) SingletonBehavior<MainBehavior>.Instance.StopCoroutine(_backgroundDownloadCoroutine);
    }

    public static bool IsBackgroundDownloadActive()
    {
        return _backgroundDownloadActive;
    }

    public static bool IsBackgroundDownloadDownloading()
    {
        return _backgroundDownloadDownloading;
    }


    public static bool HasDecorInResources(int decorId)
    {
        // False for unknown ids, because the null-conditional yields null and null == true is
        // false.
        return DecorLibrary.Instance.GetItem(decorId)?.isLocal == true;
    }

    public static bool HasPetInResources(int id)
    {
        return PetLibrary.Instance.GetItem(id)?.isLocal == true;
    }

    public static Object GetObjectInResouces(string path)
    {
        return Resources.Load(path);
    }

    /// <summary>
    /// When the file exists and nothing is registered under assetPath with version 0, loads the
    /// bundle from the file synchronously and stores it in AssetBundleRefs like a downloaded one.
    /// It then instantiates the asset named decorName through InstantiationMethod and passes the
    /// result to callback. Returns false when nothing was loaded, including when the bundle is
    /// already registered.
    /// </summary>
    public static bool LoadFromStreamingAssets(string decorName, int id, string assetPath, string path,
        Func<int, GameObject, bool, GameObject> InstantiationMethod, Action<GameObject> callback, bool withEffects)
    {
        if (File.Exists(path) && GetAssetBundle(assetPath, 0) == null)
        {
            AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
            if (assetBundle != null)
            {
                string key = assetPath + 0;
                AssetBundleReference assetBundleRef = new AssetBundleReference(assetPath, 0)
                {
                    assetBundle = assetBundle
                };

                if (!AssetBundleRefs.ContainsKey(key)) AssetBundleRefs.Add(key, assetBundleRef);
                GameObject asset             = assetBundle.LoadAsset<GameObject>(decorName);
                GameObject instantiationDecor = InstantiationMethod.Invoke(id, asset, withEffects);
                if (callback != null) callback(instantiationDecor);
                return true;
            }
        }

        return false;
    }

    public static bool CheckAllSkinsLoaded()
    {
        return true;
    }
}
