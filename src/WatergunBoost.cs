/*
 * Points the player at a boost button in the level UI and keeps the fruit field locked until a
 * boost is reported ready to use. Init tops the water boost up to one if the player has none,
 * subscribes to level failure, and goes straight to Preparations. Preparations locks input, shows
 * the bubble and pointer, and asks the utility to report readiness. That report completes the
 * step, which unlocks the field and removes the UI. If the button cannot be found, the step
 * completes at once. A failed level removes the bubble and pointer and, after replay, restarts the
 * tutorial at HamsterGemMatch.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class WatergunBoost : TutorialStep
{
    private ClickData _data;

    private UiPointerController _pointer;

    public WatergunBoost(int levelId) : base(levelId, TutorialScene.Unknow)
    { }


    #region TutorialStep Overrides
    protected override void Init()
    {
        // Grants one water boost only when the count is zero, so a player who already owns boosts
        // is not given another.
        if (UserData.Instance.boost.GetCount(BoostType.Water) == 0)
        {
            UserData.Instance.boost.AddBoost(BoostType.Water, 1, true);
        }

        saveStep = false;
        _data = new ClickData
        {
            pointerFlipMode = ObjectFlipMode.Left,
            showHider = false,
            uiElementName = "Boost 10",
            bubbleText = Localization.Instance.locale.tutorial.level.watergunBoost
        };

        // Removing before adding keeps at most one failure subscription on this object.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        Preparations();
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {

        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded
            && LevelScreen.Instance.Level.LibItem.order == 5)//  WORKS ONLY FOR 5th LEVEL
        {
            SceneManager.sceneLoaded -= SceneLoaded;

            if (LevelScreen.Instance.IsStartAnimDone)
            {
                Preparations();
            }
            else
            {
                LevelScreen.Instance.OnStartAnimDone += LevelStartAnimDone;
            }
        }
    }

    private void LevelStartAnimDone()
    {
        LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
        Preparations();
    }

    private void Preparations()
    {
        // The field is locked before the pointer appears; in this class only Complete unlocks it.
        InputUtility.LockFruitField();
        Show();

        if (utility != null)
        {
            // The callback fires when the utility reports a boost ready, and that alone completes
            // the step.
            utility.WaitOnBoostReadyToUse(OnBoostReady);
        }
    }

    private void OnBoostReady(BoostLibItem boostLib)
    {
        // The reported boost item is not inspected.
        Complete();
    }

    protected override void Show()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        // GameObject.Find searches by name among active objects only, so an inactive or renamed
        // button takes the early-completion path below.
        var uiElement = GameObject.Find(_data.uiElementName);

        if (uiElement == null)
        {
            // The bubble is already shown at this point; Complete closes it and unlocks the field.
            Complete();
            return;
        }

        // The pointer sits to the right of the button and is flipped according to pointerFlipMode.
        _pointer = utility.PointArrowToUiElement(uiElement, ObjectSide.Right, _data.pointerFlipMode);

        base.Show();
    }

    private void OnLevelFailed(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        ClearForRestart();
        //  detect level replay
        LevelScreen.Instance.OnLevelReplay += OnLevelReplay;
    }

    private void OnLevelReplay()
    {
        LevelScreen.Instance.OnLevelReplay -= OnLevelReplay;
        LevelScreen.Instance.OnStartAnimDone += OnStartAnimDoneAgain;
    }

    private void OnStartAnimDoneAgain()
    {
        LevelScreen.Instance.OnStartAnimDone -= OnStartAnimDoneAgain;
        // After a replay the story continues at HamsterGemMatch rather than at this step.
        TutorialManager.Instance.StartStep<HamsterGemMatch>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
        {
            Object.Destroy(bubble);
        }

        // The pointer's GameObject is destroyed, not just the controller component, so the whole
        // arrow leaves the screen.
        if (_pointer != null && _pointer.gameObject != null)
        {
            Object.Destroy(_pointer.gameObject);
        }
    }

    public override void Complete()
    {
        // Detaching the failure listener first keeps a later loss from running the restart path
        // for a finished step.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        InputUtility.UnlockFruitField();

        if (bubble != null)
        {
            bubble.Close();
        }

        if (_pointer != null && _pointer.gameObject != null)
        {
            Object.Destroy(_pointer.gameObject);
        }

        base.Complete();
    }

    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);

        if (_pointer != null)
        {
            // The pointer hides while a window is open and returns once all windows are closed.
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
