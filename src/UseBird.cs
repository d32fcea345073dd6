/*
 * Teaches using a boomerang brick at (4,9) by swapping it with (4,8), but only on the level whose
 * order equals this step's LevelId. Like UseBall, it waits for the level scene and its start
 * animation before calling Show. Show completes immediately if the cell has no fixed brick or no
 * boomerang state. Otherwise it draws a predicted flight path, shows the bubble, swap arrows and
 * pulse, and disables hints. A swap clears the visuals, the next turn end completes the step, and
 * a failed level tears it down and restarts UseBird after the replay's start animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class UseBird : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    private Sequence _tweenSequence;

    public UseBird(int levelId) : base(levelId, TutorialScene.Unknow)
    { }


    #region TutorialStep Overrides
    protected override void Init()
    {
        saveStep = false;
        _data = new MatchGemsData()
        {
            upperLeftSwapCell = new Cell(4, 8),
            lowerRightSwapCell = new Cell(4, 9),
            targetCell = new Cell(4, 9),
            targetSide = ObjectSide.Bottom,
            bubbleSide = ObjectSide.Top,
            bubbleText = Localization.Instance.locale.tutorial.level.useBird,
            swapOrientation = ObjectOrientation.Horizontal
        };

        // Both conditions must hold; because of short-circuiting, LevelScreen is touched only when
        // the scene is loaded. A loaded scene showing another level sends the step to wait for a
        // later load.
        if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded
            && LevelScreen.Instance.Level.LibItem.order == LevelId)
        {
            Preparations();
        } else
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // A loaded level scene with a different order leaves the handler subscribed, so it keeps
        // watching until the matching level loads.
        if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded
            && LevelScreen.Instance.Level.LibItem.order == LevelId)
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

    private void OnLevelFailed(LevelLibItem levelLib)
    {
        // This step subscribes only to LevelFailed, so only that handler is removed here.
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
        TutorialManager.Instance.StartStep<UseBird>(UserTutorialData.EStory.MainStory);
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

    protected override void Show()
    {
        BrickData brickData = LevelScreen.Instance.Level.field.GetCell(4, 9).fixedBrick;
        // Both early exits go through Complete, which calls Clear with nothing shown yet; every
        // part of Clear copes with that.
        if (brickData == null)
        {
            Complete();
            return;
        }

        BoomerangBrickState boomerangBrickState = brickData.State as BoomerangBrickState;
        if (boomerangBrickState == null)
        {
            Complete();
            return;
        }

        // The path preview is created before the bubble and arrows, so it is already in place when
        // the rest of the lesson appears.
        boomerangBrickState.CreatePredictivePath(new System.Collections.Generic.List<BoomerangDirection> {
                BoomerangDirection.Left,
                BoomerangDirection.UpperRight,
                BoomerangDirection.LowerRight,
                BoomerangDirection.LowerLeft });

        if (utility != null)
        {
            utility.WaitForSwap(Clear);
            // A swap only removes the visuals; the step completes when the turn that followed the
            // swap ends.
            utility.WaitForTurnEnd(Complete);
        }

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col,
            _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
        LevelScreen.Instance.Level.field.disableHints = true;
        // Pulses the same two cells the arrows point at.
        _tweenSequence = utility.PulseBricks(4, 8, 4, 9);

        base.Show();
    }

    private void Clear()
    {
        if (bubble != null)
        {
            bubble.Close();
        }

        if (_swapArrows != null)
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
            // Kill(true) completes the sequence before killing it, so the bricks end at the
            // tween's final state.
            _tweenSequence.Kill(true);
        }

        _tweenSequence = null;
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

    public override void Complete()
    {
        Clear();
        // Dropping the failure listener on completion means a later loss no longer restarts this
        // step.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        base.Complete();
    }
    #endregion
}
