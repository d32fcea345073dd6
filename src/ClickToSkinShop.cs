/*
 * Guides the player to the daily bonus button on the location screen as a skin-story tutorial
 * step. Start goes ahead only when the current level's order reaches the skins threshold and the
 * daily bonus is enabled. Init then waits for the location scene, CheckConditions waits for any
 * pending quest-complete window, and Preparations waits for the location UI to finish showing.
 * Show hides the location UI, opens a bubble and a pointer at the button, and a click on that
 * button calls Complete, which restores the UI, input and quest hint.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ClickToSkinShop : TutorialStep
{
#region fields

    private ClickData _data;
    private UiPointerController _pointer;
    private bool _hasQuestAnimation;
    private LocationUI _ui;
    private QuestReminderController _questReminder;
#endregion

#region methods

    public ClickToSkinShop(int levelId) : base(levelId) { }

    public override void Start(System.Action onCompleteCallback)
    {
        // Example: with skins enabled from order 5, a player on order 4 returns here without
        // base.Start, so no callback is stored and the step stays unstarted. Preparations checks
        // both conditions again, since showing can happen much later than starting.
        if (UserData.Instance.levelProgress.GetCurrentLevel().order < SettingsLibrary.Instance.client.skins.levelEnabled || !DailyBonusManager.Instance.IsEnabled())
        {
            _isStarted = false;
            return;
        }

        base.Start(onCompleteCallback);
    }

    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();

        // Completing this step leaves the saved skin-story step unchanged.
        saveStep = false;

        _data = new ClickData
        {
            uiElementName = "DailyBonusButton",
            bubbleText = Localization.Instance.locale.tutorial.location.clickToSkinShop,
            bubbleSide = ObjectSide.Center,
            pointerFlipMode = ObjectFlipMode.Left,
            pointerTargetSide = ObjectSide.LowerRight
        };

        var locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
        if (SceneManager.GetActiveScene() == locationScene)
        {
            CheckConditions();
        }
        else
        {
            // Removing before adding keeps a repeated Init from subscribing twice.
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }
    }

    private void OnActiveSceneChanged(Scene oldActiveScene, Scene newActiveScene)
    {
        if (newActiveScene.name == LOCATION_SCENE_NAME)
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;

            // Drops any pointer or bubble left from an earlier pass before checking again.
            Clear();

            CheckConditions();
        }
    }

    private void CheckConditions()
    {
        _ui = Object.FindObjectOfType<LocationUI>();

        // Without a LocationUI the step stays started but shows nothing.
        if (_ui == null)
            return;

        _questReminder = Object.FindObjectOfType<QuestReminderController>();
        // The hint stays locked until Complete unlocks it.
        if (_questReminder != null)
            _questReminder.LockHint();

        // When the current quest can be paid for and its completion still has to be shown,
        // preparation waits for QuestWindow to raise OnWindowFinalized; otherwise it runs at once.
        if (UserData.Instance.quest.GetCurrentQuest() != null &&
            UserData.Instance.money.TestCovers(UserData.Instance.quest.GetCurrentQuest().Price) &&
            UserData.Instance.needShowQuestComplete
        )
        {
           Debug.LogWarning("##### On window finalize");
            QuestWindow.OnWindowFinalized -= Preparations;
            QuestWindow.OnWindowFinalized += Preparations;
        }
        else
        {   
           Debug.LogWarning("##### It's among level");
            Preparations();
        }

    }

    private void Preparations()
    {
        // Unsubscribing here covers both entry paths, so a later finalize event cannot run
        // Preparations a second time.
        QuestWindow.OnWindowFinalized -= Preparations;


        if (UserData.Instance.levelProgress.GetCurrentLevel().order >= SettingsLibrary.Instance.client.skins.levelEnabled &&
            DailyBonusManager.Instance.IsEnabled())
        {
            // If the location UI is still animating in, showing waits for its OnShowAnimDone.
            if (_ui.IsUiVisible)
            {
              Debug.LogWarning("### is ui visible");
            
                Show();
            }
            else
            {
              Debug.LogWarning("### is ui NOT VISIBLE");
              
                _ui.OnShowAnimDone -= OnUiShow;
                _ui.OnShowAnimDone += OnUiShow;
            }

        }

    }

    private void OnUiShow()
    {
        _ui.OnShowAnimDone -= OnUiShow;

        Show();
    }

    protected override void Show()
    {
        Debug.LogWarning("### SHOW");

        // Special input stays locked until Complete, while the special UI lock is released in
        // OnUIHided once the hide animation ends.
        InputUtility.LockSpecialInput();

        if (_ui == null)
            return;

      Debug.LogWarning("### SHOW 1");
        
        _ui.OnHideAnimDone -= OnUIHided;
        _ui.OnHideAnimDone += OnUIHided;

        _ui.HideUI(true, true, false, true, true);

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        // The element is looked up by scene object name, and the first Button among its children
        // is the one whose click completes the step.
        var element = GameObject.Find(_data.uiElementName);

        _pointer = utility.PointArrowToUiElement(element, _data.pointerTargetSide, _data.pointerFlipMode, ObjectPositionMode.Close);

        utility?.WaitForButtonClick(element.transform.GetComponentInChildren<Button>(), Complete);
    }

    private void OnUIHided()
    {
        _ui.OnHideAnimDone -= OnUIHided;
        InputUtility.UnlockSpecialUi();
    }

    public override void Complete()
    {
      Debug.LogWarning("### COMPLETE");
        
        if (_ui != null)
        {
            _ui.ShowUI();
        }

        InputUtility.UnlockSpecialInput();

        if (_questReminder != null)
            _questReminder.UnlockHint();

        Clear();

        base.Complete();
    }

    private void Clear()
    {
        if (_pointer != null && _pointer.gameObject != null)
        {
            Object.Destroy(_pointer.gameObject);
        }

        if (bubble != null)
        {
            bubble.Close();
        }
    }

    /// <summary>
    /// In addition to the base bubble handling, the pointer is hidden while a window is showing and
    /// shown again in OnAllWindowsClosed once none remain open.
    /// </summary>
    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);

        if (_pointer != null)
        {
            _pointer.gameObject.SetActive(false);
        }
    }

    protected override void OnAllWindowsClosed()
    {
        base.OnAllWindowsClosed();

        if (_pointer != null)
        {
            _pointer.gameObject.SetActive(true);
        }
    }

#endregion
}
