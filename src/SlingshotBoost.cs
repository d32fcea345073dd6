/*
 * Tutorial step that points at the UI object named "Boost 12" in the level scene and finishes once
 * that boost is ready to use. Init gives the player one boost 12 if they hold none. It then
 * reaches Preparations at once, or after the level scene loads and its start animation ends.
 * Preparations locks the fruit field and calls Show, which draws the bubble and pointer and waits
 * for the boost. OnBoostReady then unlocks the field and completes. A failed level destroys the
 * visuals and, after replay, starts this same step again.
 */
using UnityEngine;

public class SlingshotBoost : TutorialStep
{
    private ClickData _data;
    private UiPointerController _pointer;

    public SlingshotBoost(int levelId) : base(levelId, TutorialScene.Level) { }

    protected override void Init()
    {
        // A boost is granted only when the count of boost id 12 is zero, so restarting the step
        // does not stack extra boosts.
        if (UserData.Instance.boost.GetCount(12) == 0)
        {
            UserData.Instance.boost.AddBoost(12, 1, true);
        }

        saveStep = false;

        _data = new ClickData()
        {
            pointerFlipMode = ObjectFlipMode.Left,
            pointerPosMode = ObjectPositionMode.Far,
            showHider = false,
            uiElementName = "Boost 12",
            bubbleText = Localization.Instance.locale.tutorial.level.slingshotBoost
        };


        // If the level scene is already loaded, there is no sceneLoaded event to wait for.
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded)
        {
            Preparations();
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
        {
            // Unsubscribing on the first matching load stops later loads from running Preparations
            // again.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;

            // The start animation may already be finished when the load event arrives; otherwise
            // the step waits for it.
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
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        // The lock is released in OnBoostReady, or in Show when the button is missing.
        InputUtility.LockFruitField();

        // Preparations is also reached straight from Init, possibly before the start animation
        // ends, so Show is deferred here as well.
        if (LevelScreen.Instance.IsStartAnimDone)
        {
            Show();
        }
        else
        {
            LevelScreen.Instance.OnStartAnimDone += DelayedStart;
        }
    }

    private void OnBoostReady(BoostLibItem boostLib)
    {
        InputUtility.UnlockFruitField();
        Complete();
    }

    private void DelayedStart()
    {
        LevelScreen.Instance.OnStartAnimDone -= DelayedStart;
        Show();
    }

    private void OnLevelFailed(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        ClearForRestart();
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
        TutorialManager.Instance.StartStep<SlingshotBoost>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
            Object.Destroy(bubble);

        if (_pointer != null && _pointer.gameObject != null)
            Object.Destroy(_pointer.gameObject);
    }

    protected override void Show()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        // GameObject.Find returns null when no active object has this name. In that case the field
        // is unlocked and the step completes at once.
        var uiElement = GameObject.Find(_data.uiElementName);
        if (uiElement == null)
        {
            InputUtility.UnlockFruitField();
            Complete();
            return;
        }
        _pointer = utility.PointArrowToUiElement(uiElement, ObjectSide.Right, _data.pointerFlipMode, _data.pointerPosMode);
        base.Show();
        // Waiting starts only after the pointer is placed. OnBoostReady then unlocks the field and
        // completes.
        utility.WaitOnBoostReadyToUse(OnBoostReady);
    }

    /// <summary>
    /// Reached from OnBoostReady or from Show's missing-button path. It closes the bubble and
    /// destroys the pointer before the base class finishes.
    /// </summary>
    public override void Complete()
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        if (bubble != null)
            bubble.Close();
        
        if (_pointer != null && _pointer.gameObject != null) 
            Object.Destroy(_pointer.gameObject);

        base.Complete();
    }

    /// <summary>
    /// The pointer is hidden while any window is open and shown again in OnAllWindowsClosed.
    /// </summary>
    protected override void OnWindowShow(WindowController windowController)
    {
        base.OnWindowShow(windowController);
        
        if (_pointer != null)
            _pointer.gameObject.SetActive(false);
    }

    protected override void OnAllWindowsClosed()
    {
        base.OnAllWindowsClosed();
        
        if (_pointer != null)
            _pointer.gameObject.SetActive(true);
    }
}
