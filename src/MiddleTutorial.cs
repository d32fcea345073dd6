/*
 * Two level-scene tutorial steps that each guide one swap between cells (3,5) and (4,5). Each Init
 * builds its swap data, hooks level round events and calls Show. Show checks the board first, and
 * only if the check passes does it draw a bubble, swap arrows and pulsing bricks. The utility then
 * calls Clear on the first swap, and MatchFiveFruits also completes when that turn ends. When its
 * board check fails, MatchFiveFruits only waits for level completion and then saves MatchJamJar.
 * On a failed level both steps tear down their visuals, wait for replay and the level start
 * animation, and then start SlingshotBoost.
 */
using DG.Tweening;
using UnityEngine;

public class MatchFiveFruits : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    /// <summary>
    /// Sequence returned by PulseBricks for the span from (4,3) to (4,7).
    /// </summary>
    private Sequence _tweenSequence1;
    /// <summary>
    /// Sequence for the single pulsing brick at (3,5).
    /// </summary>
    private Sequence _tweenSequence2;
    public MatchFiveFruits(int levelId) : base(levelId, TutorialScene.Level) { }

    protected override void Init()
    {
        // Unlike MatchJamJar, which sets saveStep true, this step saves its successor explicitly
        // in OnLevelComplete.
        saveStep = false;
        
        var upperLeftSwapCell = new Cell(3, 5);
        var lowerRightSwapCell = new Cell(4, 5);
        // The target is the upper swap cell (3,5), whose brick Show pulses on its own.
        var targetCell = new Cell(3, 5);
        _data = new MatchGemsData()
        {
            upperLeftSwapCell = upperLeftSwapCell,
            lowerRightSwapCell = lowerRightSwapCell,
            targetCell = targetCell,
            targetSide = ObjectSide.Top,
            bubbleSide = ObjectSide.LowerLeft,
            bubbleText = Localization.Instance.locale.tutorial.level.matchFiveFruits,
            swapOrientation = ObjectOrientation.Vertical
        };
        
        // Removing the handler before adding it leaves exactly one subscription if Init runs again
        // after a restart, since removing an absent delegate does nothing.
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
        // Show may clear utility and set it to null when the board does not match, so the waits
        // below are guarded.
        Show();
        
        if (utility != null)
        {
            // The first swap removes the guidance, and the end of that turn completes the step.
            utility.WaitForSwap(Clear);
            utility.WaitForTurnEnd(Complete);
        }
    }

    /// <summary>
    /// Detaches both round handlers so neither fires for the failed round, tears down the visuals,
    /// and then waits for the player to replay.
    /// </summary>
    private void OnLevelFailed(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        ClearForRestart();
        LevelScreen.Instance.OnLevelReplay += OnLevelReplay;
    }

    private void OnLevelReplay()
    {
        // Each hop subscribes the next handler and unsubscribes itself, so the chain (replay, then
        // start animation, then restart) runs once per failure.
        LevelScreen.Instance.OnLevelReplay -= OnLevelReplay;
        LevelScreen.Instance.OnStartAnimDone += OnStartAnimDoneAgain;
    }

    private void OnStartAnimDoneAgain()
    {
        LevelScreen.Instance.OnStartAnimDone -= OnStartAnimDoneAgain;
        // After a failure the tutorial restarts at SlingshotBoost rather than at this step.
        TutorialManager.Instance.StartStep<SlingshotBoost>(UserTutorialData.EStory.MainStory);
    }

    protected override void Show()
    {
        // Outside the level screen nothing is drawn and no handlers change.
        if (!IsLevelScreen()) return;
        var field = LevelScreen.Instance.Level.field;
        // All five cells must hold a fixed brick with color id 2: (3,5) above the swap, and (4,3),
        // (4,4), (4,6), (4,7) in row 4 around (4,5). Swapping (3,5) into (4,5) then lines up five
        // of them.
        bool cell1Pink = field.GetCell(3, 5).fixedBrick.color.id == 2;
        bool cell2Pink = field.GetCell(4, 3).fixedBrick.color.id == 2;
        bool cell3Pink = field.GetCell(4, 4).fixedBrick.color.id == 2;
        bool cell4Pink = field.GetCell(4, 6).fixedBrick.color.id == 2;
        bool cell5Pink = field.GetCell(4, 7).fixedBrick.color.id == 2;

        // If any of the five differs, the utility is cleared and dropped so Init skips its waits,
        // and the step only listens for level completion.
        if (!cell1Pink || !cell2Pink || !cell3Pink || !cell4Pink || !cell5Pink)
        {
            if (utility != null)
            {
                utility.Clear();
                utility = null;
            }
            LevelRoundFlow.LevelComplete -= OnLevelComplete;
            LevelRoundFlow.LevelComplete += OnLevelComplete;
            return;
        }

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
        
        // Hints stay off while the guided swap is shown, and Clear and ClearForRestart turn them
        // back on.
        LevelScreen.Instance.Level.field.disableHints = true;
        _tweenSequence1 = utility.PulseBricks(4, 3, 4, 7);
        _tweenSequence2 = utility.PulseBrick(3, 5);
        base.Show();
    }

    /// <summary>
    /// Subscribed only in Show's mismatch branch. It records MatchJamJar as the next step of the
    /// main story.
    /// </summary>
    private void OnLevelComplete(LevelLibItem levelLib)
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        TutorialManager.Instance.SaveStep<MatchJamJar>(UserTutorialData.EStory.MainStory);
    }

    /// <summary>
    /// On the restart path, RestartStep runs first. Then the bubble and arrows are destroyed rather
    /// than closed, hints are re-enabled and the pulses are stopped.
    /// </summary>
    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
            Object.Destroy(bubble);
        if (_swapArrows != null && _swapArrows.gameObject != null)
            Object.Destroy(_swapArrows);
        LevelScreen.Instance.Level.field.disableHints = false;
        ClearTweenSequence();
    }

    /// <summary>
    /// Runs on the first swap. It checks for the level screen before touching the field, because
    /// the screen may already be gone.
    /// </summary>
    private void Clear()
    {
        if (_swapArrows != null && _swapArrows.gameObject != null)
            Object.Destroy(_swapArrows);

        if (bubble != null)
            bubble.Close();

        if (IsLevelScreen())
            LevelScreen.Instance.Level.field.disableHints = false;
        ClearTweenSequence();
    }

    private void ClearTweenSequence()
    {
        // Kill(true) completes each sequence before killing it, so the bricks end in their final
        // tween state. Nulling the fields makes a second call do nothing.
        if (_tweenSequence1 != null)
            _tweenSequence1.Kill(true);
        if (_tweenSequence2 != null)
            _tweenSequence2.Kill(true);
        _tweenSequence1 = null;
        _tweenSequence2 = null;
    }

    public override void Complete()
    {
        // Clear runs again here, and only the failure handler is detached before the base class
        // finishes the step.
        Clear();
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        
        base.Complete();
    }
}

/// <summary>
/// Second swap step. It shows guidance only when (4,5) holds a color bomb, and it ends when the
/// level completes.
/// </summary>
public class MatchJamJar : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    private Sequence _tweenSequence;
    public MatchJamJar(int levelId) : base(levelId, TutorialScene.Level) { }

    protected override void Init()
    {
        // saveStep is true here, unlike in MatchFiveFruits.
        saveStep = true;
        
        var upperLeftSwapCell = new Cell(3, 5);
        var lowerRightSwapCell = new Cell(4, 5);
        // The target is the lower cell (4,5), which Show checks for a color bomb.
        var targetCell = new Cell(4, 5);
        _data = new MatchGemsData()
        {
            upperLeftSwapCell = upperLeftSwapCell,
            lowerRightSwapCell = lowerRightSwapCell,
            targetCell = targetCell,
            targetSide = ObjectSide.Bottom,
            bubbleSide = ObjectSide.LowerLeft,
            bubbleText = Localization.Instance.locale.tutorial.level.matchJamJar,
            swapOrientation = ObjectOrientation.Vertical
        };
        
        // Both round handlers are removed and then re-added so repeated Init calls leave one
        // subscription of each.
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
        Show();
        
        if (utility != null)
        {
            utility.WaitForSwap(Clear);
            // The swap and the turn end both only clear the visuals. Completion waits for
            // LevelComplete.
            utility.WaitForTurnEnd(Clear);
        }
    }

    /// <summary>
    /// Ends the step when the level is won, whether or not the guidance was shown.
    /// </summary>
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

    protected override void Show()
    {
        if (!IsLevelScreen()) return;
        var field = LevelScreen.Instance.Level.field;
        // If the brick at (4,5) is not in ColorBombBrickState, nothing is drawn, but the round
        // handlers from Init stay attached.
        bool isColorBomb = field.GetCell(4, 5).fixedBrick.State is ColorBombBrickState;
        if (!isColorBomb) return;

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
        
        LevelScreen.Instance.Level.field.disableHints = true;
        // One sequence pulses both swap cells, (3,5) and (4,5).
        _tweenSequence = utility.PulseBricks(3, 5, 4, 5);
        base.Show();
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
            Object.Destroy(bubble);
        if (_swapArrows != null && _swapArrows.gameObject != null)
            Object.Destroy(_swapArrows);
        LevelScreen.Instance.Level.field.disableHints = false;
        ClearTweenSequence();
    }

    private void Clear()
    {
        if (_swapArrows != null && _swapArrows.gameObject != null)
            Object.Destroy(_swapArrows);

        if (bubble != null)
            bubble.Close();

        LevelScreen.Instance.Level.field.disableHints = false;
        ClearTweenSequence();
    }

    private void ClearTweenSequence()
    {
        if (_tweenSequence != null)
            _tweenSequence.Kill(true);
        _tweenSequence = null;
    }

    /// <summary>
    /// Only LevelFailed is unhooked here, because OnLevelComplete has already removed both handlers
    /// before calling Complete.
    /// </summary>
    public override void Complete()
    {
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        
        base.Complete();
    }
}
