/*
 * Base class for one tutorial step. Start checks the level and a started flag, records the
 * completion callback, creates the pointer and bubble helper, and calls the subclass Init. While a
 * step is started, a window beginning to show hides the bubble, and the last open window closing
 * shows it again. Complete removes listeners and the helper, saves progress, logs analytics and
 * invokes the callback. A step can also restart itself when a chosen scene becomes active.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class TutorialStep
{
    protected const string LOCATION_SCENE_NAME = "LocationUI";
    protected const string LEVEL_SCENE_NAME = "Level";

    public int order;

    protected TutorialBubble bubble;
    protected TutorialUtility utility;
    protected WindowController window;

    protected System.Action onComplete;

    protected bool _isStarted;
    private string _stepSceneName;
    private TutorialScene _scene;

    /// <summary>
    /// When false, Complete leaves the saved story step unchanged.
    /// </summary>
    public bool saveStep = true;

    public TutorialStep(int levelId, TutorialScene scene = TutorialScene.Unknow)
    {
        LevelId = levelId;
        _scene = scene;
    }

    public UserTutorialData.EStory EStory { get; set; }

    public string Name
    {
        get
        {
            return GetType().Name;
        }
    }

    public bool IsStepDuringThisSession { get; set; }

    public virtual bool IsShowing
    {
        get
        {
            // A bubble hidden behind a window counts as not showing.
            return bubble != null && bubble.gameObject != null && bubble.gameObject.activeSelf;
        }
    }

    public int LevelId { get; private set; }

    public virtual void Start(System.Action onCompleteCallback)
    {
      // A positive LevelId ties the step to that level order; zero or negative ids, such as the
      // skin steps' -1, pass on any level.
      if (LevelId > 0 && LevelId != UserData.Instance.levelProgress.GetCurrentLevel().order)
        return;

      // Blocks a second start until Complete or RestartStep clears the flag.
      if (_isStarted)
        return;

      TutorialManager.Instance.currentStepId = order;

      _isStarted = true;

      Debug.Log("TUTORIAL STEP NAME: " + Name);

      onComplete = onCompleteCallback;
      // The helper is built on the canvas that is current at start and is cleared in Complete or
      // RestartStep.
      utility = new TutorialUtility(WindowsManager.Instance.GetCurrentCanvas());

      WindowsManager.Instance.OnWindowBeginShow -= OnWindowShow;
      WindowsManager.Instance.OnWindowBeginShow += OnWindowShow;

      BeginSceneChangeListen();

      Init();
    }

    private void BeginSceneChangeListen()
    {
      // Steps built with the default TutorialScene.Unknow are not completed by scene changes.
      if (_scene == TutorialScene.Unknow)
        return;

      SceneManager.activeSceneChanged += OnRelevantSceneChanged;
    }

    private void OnRelevantSceneChanged(Scene oldActiveScene, Scene newActiveScene)
    {
      // The step completes when its tied scene stops being the active one, matched by the enum
      // value's name.
      if (oldActiveScene.name == _scene.ToString())
        Complete();
    }

    private void SceneChanged()
    {
    }

    protected virtual void Init()
    {
    }

    protected virtual void Show()
    {
      OnUIElementBeginShow();
    }

     protected void OnUIElementBeginShow()
    {
        // A window already open when the step shows is handled as if it had just begun showing, so
        // the bubble starts hidden.
        if (WindowsManager.Instance.GetOpenWindowsCount() > 0)
            OnWindowShow(WindowsManager.Instance.GetLasOpened());
    }

    public virtual void Complete()
    {
      SceneManager.activeSceneChanged -= OnRelevantSceneChanged;

      IsStepDuringThisSession = true;

      PhrasesManager.Instance.UnmutePets();
      _isStarted = false;

      if (utility != null)
      {
        utility.Clear();
        utility = null;
      }

      WindowsManager.Instance.OnWindowBeginShow -= OnWindowShow;

      // Must be computed before SaveStep, because once a name is stored IsMainStoryFirst no longer
      // holds. It is true only for the first main-story step while nothing has been saved yet.
      bool isMainStoryFirst = EStory == UserTutorialData.EStory.MainStory
          && TutorialManager.Instance.IsMainStoryFirst()
          && TutorialManager.Instance.GetStoryStepIndex(Name) == 0;

      // Progress is saved before onComplete, so it already sees this step as saved.
      SaveStep();

      LogManager.Instance.Table.AddTutorial(order);

      if (isMainStoryFirst)
      {
        FacebookEventManager.LogFirstTutorStepFinished();
        AppsFlyerHelper.LogFirstTutorStepFinished();
      }

      onComplete?.Invoke();
      SceneManager.activeSceneChanged -= OnActiveSceneChanged;

      Debug.LogWarning("### TutorialManager.Instance.IsComplete(): " + TutorialManager.Instance.IsComplete(UserTutorialData.EStory.MainStory));

      // This check runs on every step's Complete, skin-story steps included, so completion
      // analytics fire again each time while the main story counts as complete.
      if (TutorialManager.Instance.IsComplete(UserTutorialData.EStory.MainStory))
      {
        Debug.LogWarning("### UserData.Instance.levelProgress.GetCurrentLevel().id: "+UserData.Instance.levelProgress.GetCurrentLevel().id);
        
        int level = UserData.Instance.levelProgress.GetCurrentLevel().order;
        
        FacebookEventManager.LogTutorialCompleted(true, level);
        AppsFlyerHelper.LogTutorialCompleted(true, level);
      }
    }

    protected virtual void OnWindowShow(WindowController windowController)
    {
        if (bubble != null)
        {
            bubble.gameObject.SetActive(false);
        }

        window = windowController;

        // OnWindowClose unsubscribes itself, so each show of a window is followed by one close
        // callback.
        window.OnCloseDone += OnWindowClose;
    }

    private void OnWindowClose(WindowController window)
    {
        window.OnCloseDone -= OnWindowClose;

        // Only the closing of the last open window brings the bubble back.
        if (WindowsManager.Instance.GetOpenWindowsCount() > 0)
        {
            return;
        }

        OnAllWindowsClosed();
    }

    protected virtual void OnAllWindowsClosed()
    {
        if (bubble != null)
        {
            bubble.gameObject.SetActive(true);
        }
    }

    protected void AddListenerOnActiveSceneChanged(string stepSceneName)
    {
        _stepSceneName = stepSceneName;
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void OnActiveSceneChanged(Scene oldActiveScene, Scene newActiveScene)
    {
        if (_stepSceneName == newActiveScene.name)
        {
            // Clearing the started flag and the helper first lets Start run again with the stored
            // callback.
            RestartStep();
            Start(onComplete);
        }
    }

    protected virtual void SaveStep()
    {
        if (saveStep)
            UserData.Instance.tutorial.UpdateStoryStep(EStory, Name);
    }

    public void RestartStep()
    {
        _isStarted = false;

        if (utility != null)
        {
            utility.Clear();
            utility = null;
        }
    }

    protected virtual bool IsLevelScreen()
    {
        return LevelScreen.Instance != null;
    }
}
