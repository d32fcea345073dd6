/*
 * Shows a bubble and an arrow on "PlayButton" once the location scene is active and its UI is
 * visible, and completes when that button is clicked. While quest 2 is not completed, it first
 * waits for QuestWindow to finalize; that handler locks special UI, and Show unlocks it again. If
 * the location is not the active scene yet, it waits for the active scene to change to
 * LOCATION_SCENE_NAME and clears any earlier pointer and bubble before preparing. The arrow is
 * hidden whenever a window shows and returns after all windows close.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayToEarnMoney3 : TutorialStep
{
    private ClickData _data;

    private UiPointerController _pointer;

    private bool _hasQuestAnimation;

    private LocationUI _ui;
    public PlayToEarnMoney3(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }
        
    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();
        saveStep = false;
        _data = new ClickData
        {
            uiElementName= "PlayButton",
            bubbleText = Localization.Instance.locale.tutorial.location.playToEarnMoney3,
            showHider = false
        };

        _hasQuestAnimation = !UserData.Instance.quest.IsCompleted(2);

        Scene locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);

        // Compares against the active scene, not load state, so the step waits until the location
        // becomes active.
        if (SceneManager.GetActiveScene() == locationScene)
        {
            Preparations();
        }
        else
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }
    }
        
    private void OnActiveSceneChanged(Scene oldActiveScene, Scene newActiveScene)
    {
        if (newActiveScene.name == LOCATION_SCENE_NAME)
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            // Clearing first removes any pointer and bubble left over from an earlier Show before
            // a new one is built.
            Clear();
            Preparations();
        }
    }

    private void Preparations()
    {
        AddListenerOnActiveSceneChanged(LOCATION_SCENE_NAME);
        _ui = Object.FindObjectOfType<LocationUI>();

        if (_hasQuestAnimation)
        {
            QuestWindow.OnWindowFinalized += OnQuestCompleted;
        }
        else
        {
            // When the UI is hidden, Show waits for the UI's show animation so the arrow is placed
            // on a visible button.
            if (_ui.IsUiVisible)
            {
                Show();
            }
            else
            {
                _ui.OnShowAnimDone -= OnUiShow;
                _ui.OnShowAnimDone += OnUiShow;
            }
        }
    }

    private void OnQuestCompleted()
    {
        // Special UI stays locked from here until Show has set up the arrow and the click
        // listener.
        InputUtility.LockSpecialUi();
        
        // Detaching on the first finalize event keeps a later quest window from showing the step
        // twice.
        QuestWindow.OnWindowFinalized -= OnQuestCompleted;
        if (_ui.IsUiVisible)
        {
            Show();
        }
        else
        {
            _ui.OnShowAnimDone -= OnUiShow;
            _ui.OnShowAnimDone += OnUiShow;
        }
    }
        
    private void OnUiShow()
    {
        _ui.OnShowAnimDone -= OnUiShow;
        Show();
    }

    protected override void Show()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
            
        var uiElement = GameObject.Find(_data.uiElementName);
        _pointer = utility.PointArrowToUiElement(uiElement, _data.pointerTargetSide, ObjectFlipMode.Right);
        if (utility != null)
        {
            utility.WaitForButtonClick(uiElement.transform.GetComponentInChildren<Button>(), Complete);
        }
            
        // The unlock comes after the click listener is attached, so the first usable tap goes
        // through it.
        InputUtility.UnlockSpecialUi();
    }

    public override void Complete()
    {
        Clear();
        base.Complete();
    }

    private void Clear()
    {
        if(_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);
        if (bubble != null)
        {
            bubble.Close();
        }
    }

    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);
        if (_pointer != null)
        {
            // The arrow is hidden while a window covers the screen and reappears in
            // OnAllWindowsClosed.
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
}
