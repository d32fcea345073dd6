/*
 * Keeps one app-wide controller alive across scene loads; on start it keeps the screen awake, caps
 * the frame rate at 60, initializes logging and local notifications (cancelling pending ones) and
 * subscribes to scene changes. Each frame it checks the back key, and when the key is allowed it
 * first tries to close the top window or, on the LocationUI scene, to ask about quitting. Only
 * when neither happens does it raise OnDown_BackKey. While the main tutorial is incomplete, each
 * scene change blocks the back key for five seconds through TutorialManager.SceneChanged.
 */
using Garmerel.Log.Node;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Garmerel.Native.Crossplatform;

public class Main : MonoBehaviour
{
    public static bool libraryIsLoaded = false;
    public static string staticUrl = "dw.static.example/pets/";
    public static string reff = string.Empty;

    private static bool dontCloseOnBackKey;


    private bool _tokenDirtyFlag;

    public static event Action OnDown_BackKey;

    private QuestLibItem questLib;

    private int onGUICounter = 50;

    /// <summary>
    /// Passing true stops the back key from acting; the default false turns it back on.
    /// </summary>
    public static void SetCloseOnBackKeyState(bool state = false)
    {
        dontCloseOnBackKey = state;
    }

    void Start()
    {
        DontDestroyOnLoad(this);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 60;

        Garmerel.Server.Server.isTry = Debug.isDebugBuild;

        LogManager.Instance.Init();
        LocalNotification.Init();
        LocalNotification.CancelAll();
        LocalNotification.CleanIconBudge();
        LocalNotificationManager.CancelAllSent();
        
        SceneManager.activeSceneChanged += OnSceneChanged;
    }

    private void OnReceive_WatchMessage(string obj)
    {
        if (obj != null && obj.Equals("FeedingComplete"))
        {
            FeedingManager.FeedingFromOutside();
        }
    }

    void Update()
    {
        HandleBackKeyClick();
    }

    void HandleBackKeyClick()
    {
        if (!IsBackKeyAvailable())
            return;

        if (!TryShowQuitWindow())
            NotifyBackKeyClick();
    }

    /// <summary>
    /// Only a press in this frame counts. The press is ignored while back handling is disabled,
    /// while a tutorial scene change is settling, or while UI input is locked.
    /// </summary>
    bool IsBackKeyAvailable()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            return !dontCloseOnBackKey && !TutorialManager.Instance.SceneChanged && !InputUtility.IsUILocked;

        return false;
    }

    void NotifyBackKeyClick()
    {
        if (OnDown_BackKey != null)
        {
            OnDown_BackKey();
        }
    }

    /// <summary>
    /// Returns true when the press was used to close a window or open the quit dialog. It returns
    /// false, passing the press on to OnDown_BackKey, when an asset download window is on top, or
    /// when nothing closed and the scene is not LocationUI.
    /// </summary>
    bool TryShowQuitWindow()
    {   
        if (WindowsManager.Instance.GetLasOpened() is AssetDownloadWindow)
            return false;

        if (!WindowsManager.Instance.CloseLastOpened(false))
        {
            if (SceneManager.GetActiveScene().name != "LocationUI")
            {
                return false;
            }

            Debug.Log("Quit window opened");
            WindowsManager.Instance.ShowConfirmWindow(
                    Localization.Instance.locale.windows.quitGame.title,
                    Localization.Instance.locale.windows.quitGame.description,
                    (isConfirm) =>
                    {
                        if (isConfirm)
                            StartCoroutine(Quit());
                    });
            
        }

        return true;
    }

    IEnumerator Quit()
    {
        // Saves user data unless the Load scene is active, then freezes time and quits once the
        // frame ends.
        if (SceneManager.GetActiveScene().name != "Load")
            UserData.Instance.Save();

        Time.timeScale = 0.0f;
        yield return new WaitForEndOfFrame();
        Application.Quit();
    }


    /// <summary>
    /// On resume (pauseStatus false), the app activation event is reported through
    /// FacebookEventManager.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
        }
        else
        {
            FacebookEventManager.ActivateApp();
        }
    }

    void OnApplicationQuit()
    {
        if (Debug.isDebugBuild && ClearDataNode.clearingInProgress)
        {
            return;
        }
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// The flag is set before the delay starts, so back presses are blocked at once and stay
    /// blocked until the coroutine clears it.
    /// </summary>
    void OnSceneChanged(Scene scene1, Scene scene2)
    {
        if (!TutorialManager.Instance.IsComplete(UserTutorialData.EStory.MainStory))
        {
            TutorialManager.Instance.SceneChanged = true;
            StartCoroutine(DelayAfterSceneChangedTutorial());
        }
    }

    IEnumerator DelayAfterSceneChangedTutorial()
    {
        yield return new WaitForSeconds(5f);
        TutorialManager.Instance.SceneChanged = false;
    }

    public void GetOmnideskData()
    {
        StartCoroutine(Screenshot());
    }

    public IEnumerator Screenshot()
    {
        // ReadPixels waits for the end of the frame so the screen has finished rendering; the
        // capture covers the full screen, and the debug log is joined one message per line.
        yield return new WaitForEndOfFrame();
        int resWidth = Screen.width;
        int resHeight = Screen.height;
        Texture2D screenImage = new Texture2D(resWidth, resHeight);
        screenImage.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        screenImage.Apply();
        byte[] bytes = screenImage.EncodeToPNG();
        string log = string.Join("\n", DebugLogger.MessageLog.ToArray());
    }

    void OnGUI()
    {
    }
}
