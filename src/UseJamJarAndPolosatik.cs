/*
 * Shows a swap hint between cells (6,9) and (7,9), but only on the level screen and when (6,9)
 * holds a colour bomb brick. Init attaches one handler each to level completion and failure, calls
 * Show, and registers Clear for both the swap and the turn end. As a result, the visuals vanish
 * after the first swap, while the step itself completes only when the level is won. On failure
 * everything is torn down, and after the replay's start animation the tutorial restarts at
 * UseBall.
 */
using DG.Tweening;
using UnityEngine;

public class UseJamJarAndPolosatik : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    private Sequence _tweenSequence;

    public UseJamJarAndPolosatik(int levelId) : base(levelId, TutorialScene.Unknow)
    { }


    #region TutorialStep Overrides
    protected override void Init()
    {
        // Outside the level screen Init does nothing: no data is set and no listeners are
        // attached.
        if (!IsLevelScreen()) return;

        saveStep = true;
        _data = new MatchGemsData
        {
            upperLeftSwapCell = new Cell(6, 9),
            lowerRightSwapCell = new Cell(7, 9),
            targetCell = new Cell(6, 9),
            targetSide = ObjectSide.Bottom,
            bubbleSide = ObjectSide.Top,
            bubbleText = Localization.Instance.locale.tutorial.level.useJamJarAndPolosatik
        };

        // Removing before adding keeps a single subscription to each event if Init runs again.
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        // Show runs right away here, without waiting for the start animation as UseBall and
        // UseBird do.
        Show();

        if (utility != null)
        {
            utility.WaitForSwap(Clear);
            // Both callbacks only clear the visuals; completing the step is left to the
            // level-complete handler.
            utility.WaitForTurnEnd(Clear);
        }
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
        // After a replay the story continues at UseBall, not at this step.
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

    private void OnLevelComplete(LevelLibItem level)
    {
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        Complete();
    }

    protected override void Show()
    {
        // Requires a fixed brick at (6,9); any other state leaves the step silent but still
        // listening for the level result.
        bool isBrick = LevelScreen.Instance.Level.field.GetCell(6, 9).fixedBrick.State is ColorBombBrickState;
        if (!isBrick) return;
 
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col,
            _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
        LevelScreen.Instance.Level.field.disableHints = true;
        _tweenSequence = utility.PulseBricks(6, 9, 7, 9);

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

        // Hints were switched off in Show; this restores them even when Show returned early and
        // never changed them.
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
    #endregion
}
