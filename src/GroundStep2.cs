/*
 * Guides a swap between two fixed cells on the current level. Unlike the scene-gated steps, Init
 * subscribes to level outcome events and calls Show straight away, and Show draws nothing unless
 * IsLevelScreen is true. A swap or the end of a turn removes the bubble and arrows, and winning
 * the level completes the step. Failing the level tears down the visuals and starts a GroundStep
 * after the replay's start animation.
 */
using UnityEngine;


public class GroundStep2 : TutorialStep
{
    
    private MatchGemsData _data;
    private GameObject _swapArrows;

    public GroundStep2(int levelId) : base(levelId, TutorialScene.Unknow)
    {

    }

    protected override void Init()
    {

        saveStep = true;
        _data = new MatchGemsData
        {
            upperLeftSwapCell = new Cell(3, 4),
            lowerRightSwapCell = new Cell(4, 4),
            targetCell = new Cell(3, 4),
            targetSide = ObjectSide.Top,
            bubbleSide = ObjectSide.UpperRight,
            bubbleText = Localization.Instance.locale.tutorial.level.matchFourFruits2
        };

        // Unsubscribing before subscribing keeps one handler per event if Init is entered again.
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        Show();

        if (utility != null)
        {
            // Both callbacks run Clear, which only removes visuals. The step itself completes on
            // LevelComplete.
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
        // Restarts the tutorial from GroundStep once the replayed level has finished its start
        // animation.
        TutorialManager.Instance.StartStep<GroundStep>(UserTutorialData.EStory.MainStory);
    }

    private void ClearForRestart()
    {
        RestartStep();

        if (bubble != null)
        {
            GameObject.Destroy(bubble);
        }

        if (_swapArrows != null)
        {
            GameObject.Destroy(_swapArrows);
        }
    }

    private void OnLevelComplete(LevelLibItem level)
    {
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;

        Complete();
    }

    protected override void Show()
    {
        if (!IsLevelScreen())
        {
            return;
        }

        bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
        bubble.MoveToSide(_data.bubbleSide);

        // Init does not set swapOrientation, so the MatchGemsData default is passed here.
        _swapArrows = utility.SwapArrows(
                _data.upperLeftSwapCell.row,
                _data.upperLeftSwapCell.col,
                _data.lowerRightSwapCell.row,
                _data.lowerRightSwapCell.col,
                _data.swapOrientation);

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
            GameObject.Destroy(_swapArrows);
        }

    }
}
