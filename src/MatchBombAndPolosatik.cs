/*
 * Guides the player to swap two neighbouring bricks, but only once a one-second delay has passed
 * and the cells hold a line brick and a bomb brick. Init subscribes to level completion and
 * failure, starts Show, and registers Clear for both the swap and the turn end. As a result, the
 * bubble, swap arrows and pulse disappear after the first swap, while the step itself completes
 * only when the level is won. On failure everything is torn down, and the tutorial restarts at
 * HamsterGemMatch once the replayed level's start animation ends.
 */
using DG.Tweening;
using UnityEngine;

public class MatchBombAndPolosatik : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    private Sequence _tweenSequence;

    public MatchBombAndPolosatik(int levelId) : base(levelId, TutorialScene.Unknow)
    { }


    #region TutorialStep Overrides
    protected override void Init()
    {
        saveStep = true;
        _data = new MatchGemsData
        {
            upperLeftSwapCell = new Cell(1, 6),
            lowerRightSwapCell = new Cell(1, 7),
            targetCell = new Cell(1, 6),
            targetSide = ObjectSide.Right,
            bubbleSide = ObjectSide.Bottom,
            bubbleText = Localization.Instance.locale.tutorial.level.matchBombAndPolosatik,
            swapOrientation = ObjectOrientation.Horizontal
        };

        // Each handler removes both subscriptions, so whichever event fires first detaches the
        // step from the other.
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
        Show();

        if (utility != null)
        {
            // These callbacks are registered before CheckBricks has shown anything, so Clear may
            // run with nothing displayed; each of its parts handles the empty case.
            utility.WaitForSwap(Clear);
            utility.WaitForTurnEnd(Clear);
        }
    }

    private void OnLevelComplete(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        Complete();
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
        // The replay event only arms the start-animation listener, so the next step starts after
        // the replayed level finishes its intro.
        LevelScreen.Instance.OnStartAnimDone += OnStartAnimDoneAgain;
    }

    private void OnStartAnimDoneAgain()
    {
        LevelScreen.Instance.OnStartAnimDone -= OnStartAnimDoneAgain;
        TutorialManager.Instance.StartStep<HamsterGemMatch>(UserTutorialData.EStory.MainStory);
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

        // Hints were switched off while the arrows were shown; restoring them keeps the retried
        // level from running without hints.
        LevelScreen.Instance.Level.field.disableHints = false; 

        ClearTweenSequence();
    }

    protected override void Show()
    {
        // Show returns at once; the visuals appear later, from inside the CheckBricks coroutine.
        MainBehavior.Instance.StartCoroutine(CheckBricks());
    }

    private System.Collections.IEnumerator CheckBricks()
    {
        // Waits one second of scaled game time before the cells are inspected.
        yield return new WaitForSeconds(1f);

        BrickData brickLine = LevelScreen.Instance.Level.field.GetCell(1, 6).fixedBrick;
        BrickData brickBomb = LevelScreen.Instance.Level.field.GetCell(1, 7).fixedBrick;
  
        // A missing brick in either cell, or a brick of the wrong kind further down, ends the
        // coroutine silently: no UI appears, but the level-end listeners stay attached.
        if (brickLine == null || brickBomb == null) yield break;

        bool hasLine = brickLine.State is LineBrickState;
        bool hasBomb = brickBomb.State is BombBrickState;

        if (!hasLine || !hasBomb) yield break;

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col,
            _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
        LevelScreen.Instance.Level.field.disableHints = true;
        // Pulses the same two cells that the arrows point at.
        _tweenSequence = utility.PulseBricks(1, 6, 1, 7);

        OnUIElementBeginShow();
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

        LevelScreen.Instance.Level.field.disableHints = false;

        ClearTweenSequence();
    }

    private void ClearTweenSequence()
    {
        if (_tweenSequence != null)
        {
            // Kill(true) completes the sequence before killing it, so the bricks are left at the
            // tween's end state rather than mid-pulse.
            _tweenSequence.Kill(true);
        }

        _tweenSequence = null;
    }

    public override void Complete()
    {
        // Clear runs before base.Complete, so the bubble, arrows and pulse are gone and hints are
        // back on before the base class finishes the step.
        Clear();
        base.Complete();
    }
    #endregion
}
