/*
 * Level tutorial step that asks for one specific swap. Show draws swap arrows for cells (4,3) and
 * (5,3), pulses the bricks at (6,3)-(7,3), (4,3) and (5,4)-(5,5), shows a bubble and disables
 * field hints. It first checks that the fixed bricks at (4,3), (6,3) and (7,3) share a color; if
 * they do not, utility is cleared and set to null and nothing is shown. The hint is cleared on the
 * first swap or turn end, and the step completes when the level is won. A failed level clears
 * everything and, after the replay's start animation, starts UseBird.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ShellsStep2 : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    private readonly List<Sequence> _tweenSequence = new List<Sequence>();

    public ShellsStep2(int levelId) : base(levelId, TutorialScene.Level)
    {
    }

    protected override void Init()
    {
        saveStep = true;
        _data = new MatchGemsData
        {
            upperLeftSwapCell = new Cell(4, 3),
            lowerRightSwapCell = new Cell(5, 3),
            targetCell = new Cell(4, 3),
            targetSide = ObjectSide.Top,
            bubbleSide = ObjectSide.Top,
            bubbleText = Localization.Instance.locale.tutorial.level.matchFiveFruits2
        };
        // Removing each handler before adding it keeps exactly one subscription per handler.
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelFailed += OnLevelFailed;
        // Show runs before the swap and turn waits because it may set utility to null when the
        // colors differ. The null check below then skips registering the waits.
        Show();
        if (utility != null)
        {
            utility.WaitForSwap(Clear);
            utility.WaitForTurnEnd(Clear);
        }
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
        TutorialManager.Instance.StartStep<UseBird>(UserTutorialData.EStory.MainStory);
    }

    private void OnLevelComplete(LevelLibItem level)
    {
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        Complete();
    }

    protected override void Show()
    {
        if (!IsLevelScreen()) return;
        var cell02 = LevelScreen.Instance.Level.field.GetCell(4, 3).fixedBrick;
        var cell03 = LevelScreen.Instance.Level.field.GetCell(6, 3).fixedBrick;
        var cell04 = LevelScreen.Instance.Level.field.GetCell(7, 3).fixedBrick;

        // Example: colors 2, 2 and 5 at the three cells fail the second comparison, so the step
        // shows nothing.
        if ((cell02.color.id != cell03.color.id) || (cell02.color.id != cell04.color.id))
        {
            if (utility != null)
            {
                utility.Clear();
                utility = null;
            }

            return;
        }

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);
        _swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col,
            _data.swapOrientation);
        _tweenSequence.Add(utility.PulseBricks(6, 3, 7, 3));
        _tweenSequence.Add(utility.PulseBrick(4, 3));
        _tweenSequence.Add(utility.PulseBricks(5, 4, 5, 5));
        // Hints stay off while the tutorial highlights its own swap; Clear and ClearForRestart
        // turn them back on.
        LevelScreen.Instance.Level.field.disableHints = true;
        base.Show();
    }

    private void ClearForRestart()
    {
        if (bubble != null)
        {
            Object.Destroy(bubble);
        }

        if (_swapArrows != null)
        {
            Object.Destroy(_swapArrows);
        }

        ClearTweenSequence();
        LevelScreen.Instance.Level.field.disableHints = false;
        RestartStep();
    }

    private void ClearTweenSequence()
    {
        foreach (var sequence in _tweenSequence)
        {
            // Kill(true) completes each tween before killing it, and null entries are skipped.
            sequence?.Kill(true);
        }
    }

    private void Clear()
    {
        // Returns early when IsLevelScreen is false, in which case the bubble, arrows and pulses
        // are left as they are.
        if (!IsLevelScreen()) return;
        ClearTweenSequence();
        if (bubble != null)
        {
            bubble.Close();
        }

        if (_swapArrows != null)
        {
            Object.Destroy(_swapArrows);
        }

        LevelScreen.Instance.Level.field.disableHints = false;
    }

    public override void Complete()
    {
        Clear();
        base.Complete();
    }
}
