/*
 * Teaches a swap next to a pie brick once the level scene is loaded and its start animation has
 * finished. Show is reached through Init, SceneLoaded or LevelStartAnimDone, followed by
 * Preparations or DelayedStart. Show then either shows a bubble, swap arrows and pulsing bricks
 * with hints turned off, or, if the pie at (5,0) is already gone, hands over to ShowIdleBoostPanel
 * and saves UseBird as the next step once the level is won. A swap clears the visuals and the
 * following turn end completes the step. A failed level tears everything down and starts UseBall
 * again after the replay's start animation. The arrows hide while any window is open.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class UseBall : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    private Sequence _tweenSequence;

    public UseBall(int levelId) : base(levelId, TutorialScene.Level)
    { }


    #region TutorialStep Overrides
    protected override void Init()
    {
        saveStep = false;
        _data = new MatchGemsData()
        {
            upperLeftSwapCell = new Cell(4, 0),
            lowerRightSwapCell = new Cell(5, 0),
            targetCell = new Cell(5, 0),
            targetSide = ObjectSide.Bottom,
            bubbleSide = ObjectSide.Top,
            bubbleText = Localization.Instance.locale.tutorial.level.useBall
        };

        // If the level scene is already loaded, the step proceeds at once; otherwise it waits for
        // a scene load.
        if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded)
        {
            Preparations();
        }
        else
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Loads of other scenes are ignored, and the handler stays subscribed until the level
        // scene arrives.
        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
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
        // Removing before adding keeps at most one failure subscription, even if Preparations runs
        // again.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        // Show step only when level and start animation are ready
        if (LevelScreen.Instance.IsStartAnimDone)
        {
            Show();
        }
        else
        {
            LevelScreen.Instance.OnStartAnimDone += DelayedStart;
        }
    }

    private void DelayedStart()
    {
        LevelScreen.Instance.OnStartAnimDone -= DelayedStart;
        Show();
    }

    protected override void Show()
    {
        if (!IsLevelScreen()) return;

        // Exit this tutorial step and start another one if Pie brick into field right corner is already destroyed
        bool isThereCake = LevelScreen.Instance.Level.field.GetCell(5, 0).fixedBrick.State is PieBrickState;
        if (!isThereCake) // Pie brick is destroyed, transfer tut. on Idle boost panel appearing step
        {
            // The completion handler is attached only on this branch, so UseBird is saved only
            // when the pie was gone before the lesson could show.
            LevelRoundFlow.LevelComplete -= OnLevelComplete;
            LevelRoundFlow.LevelComplete += OnLevelComplete;
            TutorialManager.Instance.StartStep<ShowIdleBoostPanel>(UserTutorialData.EStory.MainStory);
            return;
        }

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col,
            _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
        LevelScreen.Instance.Level.field.disableHints = true;
        _tweenSequence = utility.PulseBricks(4, 0, 5, 0);

        if (utility != null)
        {
            // A swap only removes the visuals; the step counts as done when the turn that followed
            // the swap ends.
            utility.WaitForSwap(Clear);
            utility.WaitForTurnEnd(Complete);
        }

        base.Show();
    }

    private void OnLevelComplete(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        // Records UseBird as the story's step rather than starting it now; UseBird's own Init then
        // waits for its level scene.
        TutorialManager.Instance.SaveStep<UseBird>(UserTutorialData.EStory.MainStory); // Transfer to another step
    }

    private void OnLevelFailed(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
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
        // Starts a fresh UseBall, so the whole wait-and-check path runs again on the replayed
        // level.
        TutorialManager.Instance.StartStep<UseBall>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
        {
            Object.Destroy(bubble);
        }

        if (_swapArrows != null && _swapArrows.gameObject != null)
        {
            Object.Destroy(_swapArrows);
        }

        LevelScreen.Instance.Level.field.disableHints = false;

        ClearTweenSequence();
    }

    private void ClearTweenSequence()
    {
        if (_tweenSequence != null)
        {
            _tweenSequence.Kill(true);
        }

        _tweenSequence = null;
    }

    private void Clear()
    {
        if (_swapArrows != null && _swapArrows.gameObject != null)
        {
            Object.Destroy(_swapArrows);
        }

        if (bubble != null)
        {
            bubble.Close();
        }

        // Hints are restored only while the level screen is current; ClearForRestart sets them
        // without this check.
        if (IsLevelScreen())
        {
            LevelScreen.Instance.Level.field.disableHints = false;
        }

        ClearTweenSequence();
    }

    public override void Complete()
    {
        Clear();
        // Dropping the failure listener on completion means a later loss no longer restarts this
        // step.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        base.Complete();
    }

    protected override void OnWindowShow(WindowController windowController)
    {
        if (_swapArrows != null)
        {
            // The arrows hide while a window is open and return once all windows are closed.
            _swapArrows.SetActive(false);
        }

        base.OnWindowShow(windowController);
    }

    protected override void OnAllWindowsClosed()
    {
        base.OnAllWindowsClosed();

        if (_swapArrows != null)
        {
            _swapArrows.SetActive(true);
        }
    }
    #endregion
}
