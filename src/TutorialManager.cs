/*
 * Holds the main and skin tutorial stories as a lazily created singleton and answers progress
 * questions against the step name saved in user data. Init builds both stories once, adding steps
 * in play order together with the level each one belongs to. TryStartNextStep first rewrites the
 * saved main-story step from the player's level, then lets each story start its next step. Every
 * write of progress here and in TutorialStep stores a step's type name, and index lookups go
 * through the story by that name.
 */
using UnityEngine;

public class TutorialManager
{
  public const int CORGI_GREETING_1 = 1;
  public const int CORGI_GREETING_2 = 2;
  public const int PLAY_WITH_PAD = 20;
  public const int FEED_CAT = 21;
  public const int BUY_CAT_ANIMATION = 43;
  public const int LAST_LOCATION_TUTOR_LEVEL = 7;

  private static TutorialManager _instance;
  private readonly TutorialStory _mainStory = new TutorialStory(UserTutorialData.EStory.MainStory);
  private readonly TutorialStory _skinStory = new TutorialStory(UserTutorialData.EStory.SkinStory);

  /// <summary>
  /// Set by TutorialStep.Start to the started step's order field.
  /// </summary>
  public int currentStepId = 0;

  private TutorialManager()
  {
  }

  public bool IsInited { get; private set; }

  /// <summary>
  /// Created on first access; the private constructor makes this the only way to get an instance.
  /// </summary>
  public static TutorialManager Instance
  {
    get
    {
      if (_instance == null)
      {
        _instance = new TutorialManager();
      }

      return _instance;
    }
  }

  public bool SceneChanged { get; set; }

  /// <summary>
  /// Only the main story's current step is checked, so a showing skin-story step does not count.
  /// </summary>
  public bool IsStepShowing
  {
    get
    {
      var s = _mainStory.GetCurrentStep();
      return s != null ? s.IsShowing : false;
    }
  }

  public void Init()
  {
    // A second call only logs, so steps are never added twice.
    if (IsInited)
    {
      Debug.LogWarning("Tutorial manager is already initialized!");
      return;
    }

    IsInited = true;
    InitMainStory();
    InitSkinStory();
  }

  private void InitMainStory()
  {
    _mainStory.startOrder = 0;
    // With the intro enabled, the story opens with two greeting steps; otherwise it opens with
    // one. Later steps are the same either way.
    if (SettingsLibrary.Instance.client.introOnStart.enabled)
    {
      _mainStory.AddStep(new CorgiGreeting1(CORGI_GREETING_1));
      _mainStory.AddStep(new CorgiGreeting2(CORGI_GREETING_1));
    }
    else
    {
      _mainStory.AddStep(new CorgiGreeting3(CORGI_GREETING_1));
    }


    // Each argument is the level order the step runs on; TutorialStep.Start skips a step with a
    // positive LevelId while a different level is current.
    _mainStory.AddStep(new MatchThreeFruits(1));

    _mainStory.AddStep(new PlayToEarnMoney2(2));
    _mainStory.AddStep(new LevelStartWindowStep(2));
    _mainStory.AddStep(new MatchFourFruits(2));
    _mainStory.AddStep(new MatchPolosatik(2));

    _mainStory.AddStep(new ChangeDecorWindowStep(3));
    _mainStory.AddStep(new ChangeDecorWindowStep2(3));
    _mainStory.AddStep(new PlayToEarnMoney3(3));
    _mainStory.AddStep(new MatchTCombination(3));
    _mainStory.AddStep(new MatchBomb(3));
    _mainStory.AddStep(new CreateAdditionalCompote(3));
    _mainStory.AddStep(new FeedReminderStep(4));

    _mainStory.AddStep(new PlayToEarnMoney4(4));
    _mainStory.AddStep(new SlingshotBoost(4));
    _mainStory.AddStep(new DestroyFruitBySlingshot(4));
    _mainStory.AddStep(new MatchFiveFruits(4));
    _mainStory.AddStep(new MatchJamJar(4));
    _mainStory.AddStep(new ChangeDecorToOther(5));
    _mainStory.AddStep(new HamsterGemMatch(5));

    _mainStory.AddStep(new WatergunBoost(5));
    _mainStory.AddStep(new CreatePolosatik(5));
    _mainStory.AddStep(new MatchBombAndPolosatik(5));

    _mainStory.AddStep(new BallHelper(6));
    _mainStory.AddStep(new StartWithBallHelper(6));
    _mainStory.AddStep(new UseBall(6));
    _mainStory.AddStep(new UseJamJarAndPolosatik(6));

    _mainStory.AddStep(new ShowIdleBoostPanel(7));
    _mainStory.AddStep(new MatchFiveFruits2(7));
    _mainStory.AddStep(new MatchJamJar2(7));
    _mainStory.AddStep(new GetIdleBoost(7));
    _mainStory.AddStep(new UseIdleBoost(7));
   

    _mainStory.AddStep(new BirdHelper(8));
    _mainStory.AddStep(new StartWithBirdHelper(8));
    _mainStory.AddStep(new UseBird(8));
    _mainStory.AddStep(new ShellsStep(8));
    _mainStory.AddStep(new ShellsStep2(8));
    _mainStory.AddStep(new PortalStep(9));
    _mainStory.AddStep(new JamHelper(10));
    _mainStory.AddStep(new StartWithJamHelper(10));
    _mainStory.AddStep(new UseJamJar(10));
    _mainStory.AddStep(new ChainsStep(10));

    _mainStory.AddStep(new ChainsStep2(10));
    _mainStory.AddStep(new GroundStep(15));
    _mainStory.AddStep(new GroundStep2(15));

    _mainStory.AddStep(new MushroomsStep(18));
    _mainStory.AddStep(new MushroomsStep2(18));

    _mainStory.AddStep(new ChameleonStep(19));

    _mainStory.AddStep(new TreasureStep(23));
  }

  private void InitSkinStory()
  {
    // A LevelId of -1 lets these steps start on any level, because Start checks the level only for
    // positive ids.
    _skinStory.AddStep(new ClickToSkinShop(-1));
    _skinStory.AddStep(new OpenFreeSkinChest(-1));
    _skinStory.AddStep(new AfterOpenFreeSkinChest(-1));
    _skinStory.AddStep(new ClickToPetsPanel(-1));
    _skinStory.AddStep(new ClickOnNewSkin(-1));
    _skinStory.AddStep(new ClickToSetSkin(-1));
    _skinStory.AddStep(new ClickToBackFromPetPanel(-1));
  }

  public void TryStartNextStep()
  {
    // The saved main-story step is rewritten from the level before either story tries to start, so
    // the main story starts from the adjusted progress.
    SetMainStoryTutorialStepByUserLevel();
    _mainStory.TryStartNextStep();
    _skinStory.TryStartNextStep();
  }

  public void SetMainStoryTutorialStepByUserLevel()
  {
    var level = UserData.Instance.levelProgress.GetCurrentLevel().order;
    
    // Above order 5, the saved step is the last one listed for the level just below the current
    // order. Example: order 12 passes 10 but not 15, so ChainsStep2, the last level 10 step, is
    // saved. Orders of 1 and below write nothing.
    if(level>23) 
      SaveStep<TreasureStep>();
    else if (level > 19)
      SaveStep<ChameleonStep>();
    else if (level > 18)
      SaveStep<MushroomsStep2>();
    else if (level > 15)
      SaveStep<GroundStep2>();
    else if (level > 10)
      SaveStep<ChainsStep2>();
    else if (level > 9)
      SaveStep<PortalStep>();
    else if (level > 8)
      SaveStep<ShellsStep2>();
    else if (level > 7)
      SaveStep<UseIdleBoost>();
    else if (level > 6)
      SaveStep<UseJamJarAndPolosatik>();
    else if (level > 5)
      SaveStep<MatchBombAndPolosatik>();
    else if (level > 4)
    {
      // On order 5 a stored ChangeDecorToOther is kept; any other stored step is replaced by
      // MatchJamJar.
      if (UserData.Instance.tutorial.GetStoryStep() == typeof(ChangeDecorToOther).ToString())
      {
        SaveStep<ChangeDecorToOther>();
      }
      else
      {
        SaveStep<MatchJamJar>();

      }

    }
    else if (level > 3)
    {
      // On order 4 a stored CreateAdditionalCompote is kept; otherwise FeedReminderStep is saved.
      if (UserData.Instance.tutorial.GetStoryStep() == typeof(CreateAdditionalCompote).ToString())
      {
        SaveStep<CreateAdditionalCompote>();
      }
      else
      {
        SaveStep<FeedReminderStep>();
      }
    }
    else if (level > 2)
    {
      // On order 3, ChangeDecorWindowStep2 is saved when it is already stored or the checked decor
      // is owned; otherwise MatchPolosatik is saved.
      if (UserData.Instance.tutorial.GetStoryStep() == typeof(ChangeDecorWindowStep2).ToString() ||
          UserData.Instance.decor.CheckHasDecor(14))
      {
        SaveStep<ChangeDecorWindowStep2>();
      }
      else
      {
        SaveStep<MatchPolosatik>();
      }
    }
    else if (level > 1)
    {
      SaveStep<MatchThreeFruits>();
    }
  }

  public bool IsComplete(UserTutorialData.EStory eStory = UserTutorialData.EStory.MainStory)
  {
    var story = GetStory(eStory);
    // A story counts as complete when it reports so for the saved name, or when the saved name is
    // its last step's name.
    if (story.IsComplete(UserData.Instance.tutorial.GetStoryStep(eStory)))
    {
      return true;
    }

    return UserData.Instance.tutorial.GetStoryStep(eStory) == story.GetLastStep().Name;
  }

  public bool IsMainStoryFirst()
  {
    // True while no main-story step has been saved yet.
    return string.IsNullOrEmpty(UserData.Instance.tutorial.GetStoryStep(UserTutorialData.EStory.MainStory));
  }

  public bool IsMainStoryCompleteOnLocation()
  {
    return UserData.Instance.levelProgress.GetCurrentLevelOrder() > 10;
  }

  public int GetStoryStepIndex(string name, UserTutorialData.EStory eStory = UserTutorialData.EStory.MainStory)
  {
    return GetStory(eStory).GetStepIndexByName(name);
  }

  public int GetCurrentStepId(UserTutorialData.EStory eStory = UserTutorialData.EStory.MainStory)
  {
    // Returns -1 before Init or when the story has no current step.
    var step = GetStory(eStory).GetCurrentStep();
    if (IsInited && step != null)
    {
      return GetStoryStepIndex(step.Name, eStory);
    }
    else
    {
      return -1;
    }
  }

  public void ForceComplete(UserTutorialData.EStory eStory = UserTutorialData.EStory.MainStory)
  {
    var story = GetStory(eStory);
    var lastStep = story.GetLastStep();
    // The last step's name is saved before the story is marked complete, so IsComplete afterwards
    // returns true through the name check.
    UserData.Instance.tutorial.UpdateStoryStep(eStory, lastStep.Name);
    story.ForceComplete();
  }

  public void StartStep<T>(UserTutorialData.EStory eStory = UserTutorialData.EStory.MainStory) where T : TutorialStep
  {
    GetStory(eStory).StartStep(typeof(T).Name);
  }

  public void SaveStep<T>(UserTutorialData.EStory eStory = UserTutorialData.EStory.MainStory) where T : TutorialStep
  {
    UserData.Instance.tutorial.UpdateStoryStep(eStory, typeof(T).Name);
  }

  public void SaveStep(TutorialStep step, UserTutorialData.EStory story = UserTutorialData.EStory.MainStory)
  {
    UserData.Instance.tutorial.UpdateStoryStep(story, step.Name);
  }

  public bool IsStepDuringThisSession(string name, UserTutorialData.EStory story = UserTutorialData.EStory.MainStory)
  {
    return GetStep(name, story).IsStepDuringThisSession;
  }

  public TutorialStep GetStep(string name, UserTutorialData.EStory eStory = UserTutorialData.EStory.MainStory)
  {
    var story = GetStory(eStory);
    return story.GetStep(story.GetStepIndexByName(name) + 1);
  }

  public bool IsFeedingStepComplete
  {
    get
    {
      // Before user data exists this reports false instead of reading a missing value.
      if (UserData.Instance == null)
      {
        return false;
      }

      if (UserData.Instance.tutorial == null)
      {
        return false;
      }

      var currentStepName = UserData.Instance.tutorial.GetStoryStep(UserTutorialData.EStory.MainStory);
      // Compares positions in the main story: true once the saved step is CreateAdditionalCompote
      // or any step listed after it.
      return GetStoryStepIndex(currentStepName) >=
             GetStoryStepIndex(typeof(CreateAdditionalCompote).Name);
    }
  }

  public TutorialStory GetStory(UserTutorialData.EStory eStory)
  {
    switch (eStory)
    {
      case UserTutorialData.EStory.MainStory:
        return _mainStory;
      case UserTutorialData.EStory.SkinStory:
        return _skinStory;
      // Any other enum value yields null.
      default:
        return null;
    }
  }
}
