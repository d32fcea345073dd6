/*
 * Guides a swap between two cells on the current level, in the same pattern as GroundStep2. Init
 * subscribes to outcomes and, if the level screen is up, shows the bubble and swap arrows at once.
 * A swap or the end of a turn only removes those visuals, and winning the level completes the
 * step. A failed level removes the visuals and, after the replay's start animation, starts a
 * MushroomsStep.
 */
using UnityEngine;


public class MushroomsStep2 : TutorialStep
{
    
    private MatchGemsData _data;
    private GameObject _swapArrows;

    public MushroomsStep2(int levelId) : base(levelId, TutorialScene.Unknow)
    {

    }

    protected override void Init()
    {

        saveStep = true;
        _data = new MatchGemsData
        {
            upperLeftSwapCell = new Cell(4, 5),
            lowerRightSwapCell = new Cell(5, 5),
            targetCell = new Cell(4, 5),
            targetSide = ObjectSide.Top,
            bubbleSide = ObjectSide.UpperLeft,
            bubbleText = Localization.Instance.locale.tutorial.level.matchThreeFruits3
        };

        // Removing before adding leaves one handler per event even if Init runs again.
        LevelRoundFlow.LevelComplete -= OnLevelComplete;
        LevelRoundFlow.LevelFailed -= OnLevelFailed;
        LevelRoundFlow.LevelComplete += OnLevelComplete;
        LevelRoundFlow.LevelFailed += OnLevelFailed;

        Show();

        if (utility != null)
        {
            // Clear can be reached from both the swap and the turn end. It removes visuals but
            // does not complete the step.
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
        // Restarts from MushroomsStep, not MushroomsStep2, once the replay's start animation ends.
        TutorialManager.Instance.StartStep<MushroomsStep>(UserTutorialData.EStory.MainStory);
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
        // Off the level screen nothing is created here, and the null checks in Clear and
        // ClearForRestart skip whatever was never made.
        if (!IsLevelScreen())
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
