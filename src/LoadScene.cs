/*
 * Boot sequence of the app: Start queues fifteen asynchronous steps on a SerialProcess, each given
 * its continuation as param[0] to invoke when done, covering device setup, services, version
 * checks, library download, user load and server sync. Each step raises _progressValue and Update
 * animates the bar toward it. FinalProcess sets the target to 1.0 but invokes no continuation;
 * Update calls FinishLoading once the bar reaches 1.0, which starts the asset preload that finally
 * picks and loads the first scene.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Garmerel;
using Garmerel.Log;
using Garmerel.Native.Crossplatform;
using Garmerel.Server;
using static Garmerel.Server.Request;
using TMPro;
using UnityEngine.Advertisements;

/// <summary>
/// Начальная сцена, именно она должна загружаться в билде первой
/// </summary>
public class LoadScene : MonoBehaviour 
{
    [SerializeField] private Image _progress;
    [SerializeField] private TMP_Text _progressText;
    [SerializeField] private TMP_Text _userIdText;

    private SerialProcess _serialProcess;
    /// <summary>
    /// Target fill the bar moves toward; fillAmount itself trails it in Update.
    /// </summary>
    private float _progressValue;

    /// <summary>
    /// Set once asset preloading starts; from then Update leaves the bar to the per-asset progress
    /// handler.
    /// </summary>
    private bool _isLoadAssets;
    /// <summary>
    /// Kept so OnDestroy can unsubscribe the same delegate instance added in
    /// PrefinalInitializations.
    /// </summary>
    private Action<int, string, PurchaseResult> _persistentPurchaseEvent;

    /// <summary>
    /// Set when CheckGameUpdate has shown the update window, so UpdateLibrary skips its own version
    /// check.
    /// </summary>
    private bool _updateWindowShown;

    private string gameId = "UNITY_ADS_GAME_ID";

    private void Awake()
    {
        _progress.fillAmount = 0;
        _progressValue = 0;
    }

    private void OnDestroy()
    {
        IAPManager.Instance.OnPurchaseProcessed -= _persistentPurchaseEvent;
    }

    private void Start()
    {
        _progressValue = 0.9f;
        _serialProcess = new SerialProcess();
        // Each step is paired with OnAsyncFuncDone as its continuation; FinalProcess is passed to
        // Execute as the closing step.
        _serialProcess.AddAsyncFunc(BasicInitializations, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(InitGPGS, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(TryGetUniqueId, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(CheckGameUpdate, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(InitFacebook, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(CallCanvas, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(TrySendDebugLogs, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(CreateLibrary, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(InitializeUnityAds, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(UpdateLibrary, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(LoadUser, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(Sync, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(UserSetting, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(PrefinalInitializations, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.AddAsyncFunc(BanCheck, new Action(_serialProcess.OnAsyncFuncDone));
        _serialProcess.Execute(FinalProcess);
    }

    private void BasicInitializations(params object[] param)
    {
        Debug.Log("---LOAD--- BasicInitializations");
        DeviceInfo.Init();
        SharedPrefs.Init();
        Debug.Log("---LOAD--- Finish BasicInitializations");
        ((Action)(param[0])).Invoke();
    }

    private void InitGPGS(params object[] param)
    {
        _progressValue = 0.1f;
        Debug.Log("---LOAD--- InitGPGS");
        // Continues whether or not initialization succeeded; the flag is only logged.
        GPGSWrapper.Init(sucess =>
        { 
            Debug.LogFormat("---LOAD--- Finish GPGS {0}", sucess);
            ((Action)(param[0])).Invoke();
        });
    }

    private void TryGetUniqueId(params object[] param)
    {
        _progressValue = 0.2f;
        Debug.Log("---LOAD--- TryGetUniqueId");
        SharedPrefs.GenerateUniqueId(string.Empty, () => { Debug.Log("---LOAD--- Finish TryGetUniqueId");

            // The label fades to 0.7 after a 5 s delay; SetUserIdText later overwrites it with the
            // server user id when one is known.
            if (!string.IsNullOrEmpty(SharedPrefs.UniqueId))
            {
                _userIdText.text = "id: " + SharedPrefs.UniqueId;
                _userIdText.DOFade(0.7f, 0.1f).SetDelay(5);
            }

            ((Action)(param[0])).Invoke();
        });
    }

    private void TrySendDebugLogs(params object[] param)
    {
        _progressValue = 0.55f;
        Debug.Log("---LOAD--- TrySendDebugLogs");
        // Both outcomes continue; the debug logger is loaded only when the internet check succeeds
        // and a logger exists in the scene.
        DeviceInfo.CheckInternet(() =>
        {
            var logger = FindObjectOfType<DebugLogger>();
            if (logger != null)
            {
                logger.Load();
            }

            Debug.Log("---LOAD--- Finish TrySendDebugLogs");
            ((Action) (param[0])).Invoke();
        }, () =>
        {
            Debug.Log("---LOAD--- Finish TrySendDebugLogs");
            ((Action) (param[0])).Invoke();
        });
    }

    private void CheckGameUpdate(params object[] param)
    {
        Debug.Log("---LOAD--- CheckGameUpdate");
        _progressValue = 0.3f;
        AppVersionChecker.CheckVersion((isActual, library) =>
        {
            // Up to date: continue at once. Otherwise the update window is shown, the flag
            // recorded, and the step continues only when the window calls back.
            if (isActual)
            {
               ((Action)(param[0])).Invoke();
               return;
            }

            _updateWindowShown = true;
            Main.SetCloseOnBackKeyState(true);
            WindowsManager.Instance.ShowGameUpdateWindow(library.GetLocale(), () =>
            {
                ((Action) (param[0])).Invoke();
            });
        });
    }

    private void InitFacebook(params object[] param)
    {
        _progressValue = 0.4f;
        // Initialize receives the continuation itself and is relied on to call it.
        FacebookManager.Instance.Initialize(((Action)(param[0])));
    }

    private void CallCanvas(params object[] param)
    {
        _progressValue = 0.5f;
        Debug.Log("---LOAD--- CallCanvas");
        RequestCanvas.Default((status, response) =>
        {
            Debug.Log("---LOAD--- Finish CallCanvas");
            // The static URL is taken only from a successful response; on failure the step still
            // continues, leaving Main.staticUrl as it was.
            if (status == ResponseStatus.OK)
            {
                Main.staticUrl = response._game.game.staticUrl;
            }
            ((Action)(param[0])).Invoke();
        });
    }

    private void CreateLibrary(params object[] param)
    {
        _progressValue = 0.6f;
        Debug.Log("---LOAD--- CreateLibrary");
        LibraryManager.Instance.CreateLibrary(() =>
        {
            Debug.Log("---LOAD--- Finish CreateLibrary");
            ((Action) (param[0])).Invoke();
        });
    }

    private void InitializeUnityAds(params object[] param)
    {
        _progressValue = 0.65f;

        Debug.LogFormat("---LOAD--- Initialize UnityAds, isSupported={0}", Advertisement.isSupported);

        // Ads initialization is not awaited: the continuation runs right after the call, and
        // unsupported platforms skip the call entirely.
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize(gameId, false);
        }

        ((Action) (param[0])).Invoke();
    }

    private void UpdateLibrary(params object[] param)
    {
        var status = 0;
        if (param.Length > 1)
        {
            status = ((int) param[1]);
        }

        _progressValue = 0.7f;
        Debug.Log("---LOAD--- UpdateLibrary");
        LibraryManager.Instance.UpdateLibrary(() =>
        {
            Debug.Log("---LOAD--- Finish UpdateLibrary");
            // If CheckGameUpdate already showed the update window, the library-based version check
            // is skipped so the window is not shown twice. The last callback given to
            // UpdateLibrary also continues the chain.
            if (_updateWindowShown)
            {
                ((Action) (param[0])).Invoke();
            }
            else
            {
                AppVersionChecker.CheckFromLib(isActual =>
                {
                    if (isActual)
                    {
                        ((Action) (param[0])).Invoke();
                    }
                    else
                    {
                        WindowsManager.Instance.ShowGameUpdateWindow(Localization.Instance.locale, () =>
                        {
                            ((Action) (param[0])).Invoke();
                        });
                    }
                });
            }
        }, false, () =>
        {
            {
                ((Action) param[0]).Invoke();
            }
        });
    }

    private void LoadUser(params object[] param)
    {
        Debug.Log("---LOAD--- LoadUser");
        _progressValue = 0.8f;
        UserData.Instance = new UserData();
        // Save key is platform and id joined by an underscore; without a stored save UserData
        // stays freshly constructed.
        var fileName = SettingsManager.GetPlatform() + "_" + SettingsManager.GetId();
        var save = string.Empty;
        if (PlayerPrefs.HasKey(fileName))
        {
            save = PlayerPrefs.GetString(fileName);
            UserData.Instance.LoadFromSave(save);
        }

        SetUserIdText();
        ((Action)(param[0])).Invoke();
    }

    private void Sync(params object[] param)
    {
        _progressValue = 0.9f;
        var fileName = SettingsManager.GetPlatform() + "_" + SettingsManager.GetId();
        // Same key as LoadUser. A local save selects the normal sync; without one, safe-mode sync
        // runs and Init is called on UserData whether or not the request succeeded.
        if (PlayerPrefs.HasKey(fileName))
        {
            Debug.Log("---LOAD--- Sync");
            RequestSync.Default((status, response) => {
                Debug.Log("---LOAD--- Finish Sync");
                if (status == ResponseStatus.OK)
                {
                    UserData.Instance.LoadFromSync(response);
                    SetUserIdText();
                }

                ((Action) (param[0])).Invoke();
            });
        }
        else
        {
            Debug.Log("---LOAD--- Sync (safe mode)");
            RequestSync.SafeMode((status, response) => {
                Debug.Log("---LOAD--- Finish Sync (safe mode)");
                if (status == ResponseStatus.OK)
                {
                    UserData.Instance.LoadFromSync(response);
                }

                UserData.Instance.Init();
                SetUserIdText();
                ((Action) (param[0])).Invoke();
            });
        }
    }

    private void UserSetting(params object[] param)
    {
        Debug.Log("---LOAD--- UserSetting");
        _progressValue = 0.95f;

        // Tutorial state is set up only when the client settings enable it.
        if (SettingsLibrary.Instance.client.tutorialEnabled == true)
        {
            Debug.Log("---LOAD--- UserSetting. Tutorial init ");
            TutorialManager.Instance.Init();
            TutorialManager.Instance.SetMainStoryTutorialStepByUserLevel();
        }
        
        UserData.Instance.quest.CompleteQuestsByMoney();
        UserData.Instance.quest.ResetQuestsForCompatibility();
        UserData.Instance.quest.CompleteQuestsByMoney();
        QuestReminderController.AddAction(QuestReminderType.JoinInGame);
        Debug.Log("---LOAD--- Finish UserSetting");
        ((Action) (param[0])).Invoke();
    }

    private void SetUserIdText()
    {
        // Ignores an absent user or id 0, keeping whatever text the label already has.
        if (UserData.Instance != null &&  UserData.Instance.id != 0)
        {
            _userIdText.text = "id: " + UserData.Instance.id;
            _userIdText.DOFade(0.7f, 0.1f);
        }
    }

    private void PrefinalInitializations(params object[] param)
    {
        Debug.Log("---LOAD--- PrefinalInitializations");
        _progressValue = 0.98f;
        IAPManager.Instance.InitializePurchasing();
        PhrasesManager.Instance.Init(string.Empty);
        _persistentPurchaseEvent = (bankId, storeId, result) =>
        {
            // Acts only on successful purchases, asking the user's purchase records for a
            // forgotten purchase matching the store id.
            if (result == PurchaseResult.success)
            {
                Debug.Log("Trying to return lost purchase");
                IAPManager.Instance.ForgottenPurchase =
                    UserData.Instance.purchases.GetForgottenPurchase(storeId);
            }
        };
            
        IAPManager.Instance.OnPurchaseProcessed += _persistentPurchaseEvent;
        ((Action)(param[0])).Invoke();
    }

    private void BanCheck(params object[] param)
    {
        _progressValue = 0.99f;
        // A banned user's continuation is never invoked, so the sequence does not move on to
        // FinalProcess.
        if (UserData.IsBanned())
        {
            Debug.LogWarning("User banned");
        }
        else
        {
            ((Action)(param[0])).Invoke();
        }
    }

    private void PreloadAssets()
    {
        Debug.Log("---LOAD--- PreloadAssets");
        _isLoadAssets = true;
        
        // Location 1 is always included; location 2 only when house loading is available.
        var locationList = new List<int> {1};
        if (DLCManager.LocationHouseLoadAvaible)
        {
            locationList.Add(2);
        }

        var assetsToLoad = DLCManager.GetAllDecorsByLocation(locationList);
        assetsToLoad.AddRange(DLCManager.GetActivePetsToLoad());
        assetsToLoad.AddRange(DLCManager.GetActiveSkinsToLoad());

        // For pet ids 5, 7 and 9, when enabled, one matching decor item is added if its asset is
        // not cached and not already listed.
        if (UserData.Instance.pets.GetAllEnabled().Contains(5))
        {
            var boxLibItem = DecorLibrary.Instance.GetItem(108);
            if (!DLCManager.IsCached(boxLibItem.asset) && !assetsToLoad.Contains(boxLibItem))
            {
                assetsToLoad.Add(boxLibItem);
            }
        }

        if (UserData.Instance.pets.GetAllEnabled().Contains(7))
        {
            var garageLibItem = DecorLibrary.Instance.GetItem(110);
            if (!DLCManager.IsCached(garageLibItem.asset) && !assetsToLoad.Contains(garageLibItem))
            {
                assetsToLoad.Add(garageLibItem);
            }
        }

        if (UserData.Instance.pets.GetAllEnabled().Contains(9))
        {
            var ballLibItem = DecorLibrary.Instance.GetItem(111);
            if (!DLCManager.IsCached(ballLibItem.asset) && !assetsToLoad.Contains(ballLibItem))
            {
                assetsToLoad.Add(ballLibItem);
            }
        }

        var totalCountForLoad = assetsToLoad.Count;
        // Nothing to download: go straight to scene selection.
        if (totalCountForLoad == 0)
        {
            Debug.Log("---LOAD--- Finish PreloadAssets");
            ChooseScene();
            return;
        }
        
        var currentLoadIndex = 0;
        _progress.fillAmount = 0;
        _progressText.text = (currentLoadIndex + 1) + "/" + totalCountForLoad;

        Action<int, float> progressHandler = (index, progress) =>
        {
            // Fill is finished assets plus the current one's fraction over the total, e.g. index 1
            // at 0.5 of 4 assets gives 0.375 and shows "2/4".
            _progress.fillAmount = (index + progress) / totalCountForLoad;
            _progressText.text = (index + 1) + "/" + totalCountForLoad;
        };

        Action errorCallback = () =>
        {
            // The download window receives PreloadAssets, which rebuilds the asset list from
            // scratch when called again.
            OnBadInternet(assetsToLoad);
        };

        var loader = new ParallelBundleLoader(assetsToLoad, ChooseScene, errorCallback, progressHandler);
        loader.StartLoading(maxParallelCount: -1);
    }

    private void OnBadInternet(object assets)
    {
        WindowsManager.Instance.ShowAssetDownloadWindow(assets, PreloadAssets, false, false);
    }

    private void FinalProcess(params object[] param)
    {
        Debug.Log("---LOAD--- FinalProcess");
        // Setting exactly 1.0 is what lets Update call FinishLoading once the bar catches up.
        _progressValue = 1.0f;
        LocalNotification.GetApplyNotification();

        LogManager.Instance.SetTableFromFile();
        // Only a new registration logs a launch session.
        if (SharedPrefs.isNewRegister)
        {
            LogManager.Instance.Table.AddSession(StartupSource.LAUNCH);
        }
        
        UserData.Instance.session.BeginNewSession();
        
        if (UserData.Instance.IsAdmin)
        {
            HUDDelegate.Instance.gameObject.SetActive(true);    
        }
        
        LogManager.Instance.TrySend();
    }

    private void FinishLoading()
    {
        Debug.Log("---LOAD--- FinishLoading");
        // Raising the target above 1.0 makes Update's completion test fail afterwards, so
        // FinishLoading runs once; PreloadAssets also sets _isLoadAssets, which stops Update's bar
        // logic.
        _progressValue = 1.1f;
        PreloadAssets();
    }

    private void ChooseScene()
    {
        if (SettingsLibrary.Instance.client.introOnStart.enabled && UserData.Instance.introWas == false)
        {
            // New players (level id below 2, or tutorial inited with no stored step) get the
            // intro, marked done when it finishes; others have it marked done and go straight to
            // the garden.
            if (UserData.Instance.levelProgress.GetCurrentLevel().id < 2 || (TutorialManager.Instance.IsInited && UserTutorialData.IsStepNotExist))
            {
                SceneLoader.LoadIntro(() =>
                {
                    UserData.Instance.EndIntro();
                });
            }
            else
            {
                UserData.Instance.EndIntro();
                SceneLoader.LoadLocationGarden();                
            }
        }
        else
        {
            // Without a pending intro, available news comes first; otherwise the garden when there
            // is no current quest or it is a garden quest, else the house.
            var newsItem = NewsManager.Instance.GetAvailableNews();
            if (newsItem != null)
            {
                SceneLoader.LoadNews(newsItem);
            }
            else
            {
                var quest = UserData.Instance.quest.GetCurrentQuest();
                if (quest == null || quest.IsGarden())
                {
                    SceneLoader.LoadLocationGarden();
                }
                else
                {
                    SceneLoader.LoadLocationHouse();
                }
            }
        }
    }

    private void Update()
    {
        if (_isLoadAssets) return;

        if (_progress.fillAmount < _progressValue)
        {
            // The bar climbs 0.005 per frame, so a full 0 to 1 run takes 200 frames; the text
            // shows the truncated percentage, e.g. 0.345 shows "34%".
            _progress.fillAmount += 0.005f;
            _progressText.text = (int)(_progress.fillAmount * 100) + "%";
        }
        else
        {
            // The 0.0001 tolerance absorbs float error from the 0.005 steps; loading finishes only
            // when the target is 1.0 and the bar has reached it.
            if(Math.Abs(_progressValue - 1.0f) < 0.0001f && Math.Abs(_progressValue - _progress.fillAmount) < 0.0001f)
            {
                FinishLoading();
            }
        }
    }
}
