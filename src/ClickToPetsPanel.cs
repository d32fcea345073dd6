/*
 * Points at the pets button in the location scene once the location UI is visible and the current
 * level is at or past the level where skins open. If the location scene is not active yet, the
 * step waits for the scene change, and if the UI is still animating in, it waits for the show
 * animation. Show hides part of the location UI, places the bubble and pointer, and completes on
 * the pets button click, after which Complete shows the UI again and unlocks input.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Hantiang step 1
/// </summary>
public class ClickToPetsPanel : TutorialStep
{
    private ClickData _data;
    private UiPointerController _pointer;
    private bool _hasQuestAnimation;

    private LocationUI _ui;

    public ClickToPetsPanel(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        PhrasesManager.Instance.MutePets();
        saveStep = false;
        _data = new ClickData()
        {
            uiElementName = "PetsButton",
            bubbleText = Localization.Instance.locale.tutorial.location.clickToPetPanel,
            bubbleSide = ObjectSide.Center,
            pointerFlipMode = ObjectFlipMode.Right,
            pointerTargetSide = ObjectSide.UpperLeft
        };
        
        Scene locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
        // If the location scene is not loaded, GetSceneByName returns an invalid scene that never
        // equals the active one, so the step waits for the scene change instead.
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
            // Clear removes any pointer or bubble left from before the scene change.
            Clear();
            Preparations();
        }
    }

    private void Preparations()
    {
        _ui = (Object.FindObjectOfType<LocationUI>());
        if (_ui == null)
        {
            return;
        }

        // Below the skin level nothing is shown and the step stays open: with levelEnabled 5, a
        // level of order 4 stops here and order 5 goes on.
        if (UserData.Instance.levelProgress.GetCurrentLevel().order >= SettingsLibrary.Instance.client.skins.levelEnabled)
        {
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

    private void OnUiShow()
    {
        _ui.OnShowAnimDone -= OnUiShow;
        Show();
    }

    /// <summary>
    /// Showing the tutorial bubble and pointer
    /// </summary>
    protected override void Show()
    {
        // Special input stays locked until Complete; OnUIHided separately unlocks special UI.
        InputUtility.LockSpecialInput();
        if (_ui == null)
        {
            return;
        }

        // OnUIHided unsubscribes itself and unlocks special UI once the hide animation started
        // below finishes.
        _ui.OnHideAnimDone -= OnUIHided;
        _ui.OnHideAnimDone += OnUIHided;

        _ui.HideUI(true, true, true, false, true);

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        // GameObject.Find only finds active objects, so the pets button must be active when Show
        // runs.
        GameObject petButton = GameObject.Find(_data.uiElementName);
        _pointer = utility.PointArrowToUiElement(petButton, _data.pointerTargetSide,
            _data.pointerFlipMode, ObjectPositionMode.Close);
        if (utility != null)
        {
            // Completion waits for the first Button on or under the found object.
            utility.WaitForButtonClick(petButton.transform.GetComponentInChildren<Button>(), Complete);
        }
        else
        {
            Complete();
        }
    }

    private void OnUIHided()
    {
        _ui.OnHideAnimDone -= OnUIHided;
        InputUtility.UnlockSpecialUi();
    }

    /// <summary>
    /// ShowTutorial tutorial step complete
    /// </summary>
    public override void Complete()
    {
        if (_ui != null)
        {
            _ui.ShowUI();
        }

        InputUtility.UnlockSpecialInput();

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
