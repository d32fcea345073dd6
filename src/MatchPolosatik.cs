/*
 * Teaches a horizontal swap that involves a line brick at a swap cell. Init subscribes to level
 * outcomes and calls Show at once. Show draws nothing unless the level screen is up and the fixed
 * brick at cell (6, 6) has a LineBrickState. A swap removes the visuals and restores hints, and
 * winning the level completes the step. A failed level tears down the visuals, then starts a
 * MatchFourFruits step after the replay's start animation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class MatchPolosatik : TutorialStep
{
    private MatchGemsData _data;
    private GameObject _swapArrows;
    private Sequence _tweenSequence;

    public MatchPolosatik(int levelId) : base(levelId, TutorialScene.Level)
    {
        
    }

    protected override void Init()
    {

        saveStep = true;
        _data = new MatchGemsData
        {
            upperLeftSwapCell = new Cell(6, 5),
            lowerRightSwapCell = new Cell(6, 6),
            targetCell = new Cell(6, 6),
            targetSide = ObjectSide.Right,
            bubbleSide = ObjectSide.Top,
            bubbleText = Localization.Instance.locale.tutorial.level.matchPolosatik,
            swapOrientation = ObjectOrientation.Horizontal
        };

        LevelRoundFlow.LevelComplete += OnLevelComplete;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        Show();

        if (utility != null)
        {
            // Registered whether or not Show drew anything. Clear's null checks cover the case
            // where no bubble or arrows exist.
            utility.WaitForSwap(Clear);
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
        TutorialManager.Instance.StartStep<MatchFourFruits>(UserTutorialData.EStory.MainStory);
    }

    protected override void Show()
    {
        if (!IsLevelScreen())
        {
            return;
        }
        // The tutorial appears only when the fixed brick at (6, 6) is in LineBrickState. The
        // as-cast yields null for any other state type.
        bool check = (LevelScreen.Instance.Level.field.GetCell(6, 6, false).fixedBrick.State as LineBrickState) != null;
        if (!check)
        {
            return;
        }
        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        _swapArrows = utility.SwapArrows(
                _data.upperLeftSwapCell.row,
                _data.upperLeftSwapCell.col,
                _data.lowerRightSwapCell.row,
                _data.lowerRightSwapCell.col,
                _data.swapOrientation);

        LevelScreen.Instance.Level.field.disableHints = true;

        // Kept in one field so that ClearTweenSequence can complete it and drop it.
        _tweenSequence = utility.PulseBricks(6, 3, 6, 6);

        base.Show();
    }

    private void ClearForRestart()
    {
        // Here the visuals are removed before RestartStep runs, the reverse of the order in the
        // other steps.
        if (bubble != null)
        {
            GameObject.Destroy(bubble);
        }

        if (_swapArrows != null)
        {
            GameObject.Destroy(_swapArrows);
        }

        ClearTweenSequence();
        RestartStep();
    }

    private void Clear()
    {
        if (_swapArrows != null && _swapArrows.gameObject != null)
        {
            GameObject.Destroy(_swapArrows);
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
            _tweenSequence.Kill(true);
        }

        // Nulling lets later calls skip Kill on the same sequence.
        _tweenSequence = null;
    }

}
