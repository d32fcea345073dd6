/*
 * Shows a bubble and an arrow on "PlayButton" once the location scene is active and its UI is
 * visible, and completes when that button is clicked. While quest 1 is not completed, it first
 * waits for PetRenameWindow to end. If the location is not yet the active scene, it waits for the
 * active scene to change to LOCATION_SCENE_NAME and clears any earlier pointer and bubble before
 * preparing. The arrow is hidden whenever a window shows and returns after all windows close.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayToEarnMoney2 : TutorialStep
{
    private ClickData _data;

    private UiPointerController _pointer;

    private bool _hasQuestAnimation;

    private LocationUI _ui;
    public PlayToEarnMoney2(int levelId) : base(levelId, TutorialScene.LocationUI)
    {
    }
        
    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();
        saveStep = false;
        _data = new ClickData
        {
            uiElementName= "PlayButton",
            bubbleText = Localization.Instance.locale.tutorial.location.playToEarnMoney2
        };

        _hasQuestAnimation = !UserData.Instance.quest.IsCompleted(1);

        Scene locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);

        // Compares against the active scene rather than checking load state, so a loaded but
        // inactive location still makes the step wait.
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
            // Clearing first removes any pointer and bubble left over from an earlier Show.
            Clear();
            Preparations();
        }
    }

    private void Preparations()
    {
        _ui = Object.FindObjectOfType<LocationUI>();

        if (_hasQuestAnimation)
        {
            PetRenameWindow.OnEnd += OnQuestCompleted;
        }
        else
        {
            // When the UI is hidden, Show is deferred until its show animation finishes, so the
            // arrow targets a visible button.
            if (_ui.IsUiVisible)
            {
                Show();
            }
            else
            {
                // Remove-then-add keeps a single OnUiShow subscription even if both preparation
                // paths reach here.
                _ui.OnShowAnimDone -= OnUiShow;
                _ui.OnShowAnimDone += OnUiShow;
            }
        }
    }

    private void OnQuestCompleted()
    {
        // Detaching on the first end event keeps a later rename from showing the step twice.
        PetRenameWindow.OnEnd -= OnQuestCompleted;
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
            
        // Special UI input is unlocked only after the arrow and the click listener are in place.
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
