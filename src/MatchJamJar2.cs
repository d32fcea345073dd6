/*
 * Shows a swap hint between (4,4) and (5,4) only when the board has a color bomb at (4,4) and the
 * expected color id at (5,4); otherwise the hint is skipped and the step waits for the level to
 * end. When the hint is shown, the first swap completes the step, which clears the arrows, bubble
 * and pulse and turns hints back on. When it is skipped, completing the level saves UseIdleBoost
 * as the next step. In both cases a failed level restarts the tutorial at ShowIdleBoostPanel after
 * the replay and start animation.
 */
using UnityEngine;

using DG.Tweening;

public class MatchJamJar2 : TutorialStep
{
	MatchGemsData _data;
	GameObject _swapArrows;
	Sequence _tweenSequence;
	public MatchJamJar2(int levelId) : base(levelId, TutorialScene.Unknow) { }

	protected override void Init()
	{
		saveStep = false;
		_data = new MatchGemsData
		{
			upperLeftSwapCell = new Cell(4, 4), lowerRightSwapCell = new Cell(5, 4), targetCell = new Cell(4, 4),
			targetSide = ObjectSide.Top, bubbleSide = ObjectSide.UpperLeft,
			bubbleText = Localization.Instance.locale.tutorial.level.matchJamJar2
		};
		Preparations();
	}

	void Preparations()
    {
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		// Both checks read each cell's fixed brick, and both must pass; for example, a bomb at
		// (4,4) with any other color id at (5,4) takes the skip branch.
		bool isRightBomb = LevelScreen.Instance.Level.field.GetCell(4, 4).fixedBrick.State is ColorBombBrickState;

		bool isRightColor = LevelScreen.Instance.Level.field.GetCell(5, 4).fixedBrick.color.id == 2;

		if (!isRightBomb || !isRightColor)
		{
			// Skip branch: returning here also skips WaitForSwap, so this step never calls
			// Complete; the random boost is reset, and LevelComplete moves the tutorial on.
			LevelRoundFlow.LevelComplete -= OnLevelComplete;
			LevelRoundFlow.LevelComplete += OnLevelComplete;
			ProgressPanel progressPanel = LevelScreen.Instance.GetProgressPanel ();
			if (progressPanel != null)
				progressPanel.ResetRandomBoostForTutorial ();
			return;
		}
		else
		{
			Show();
		}
		// Reached only after Show, so the first swap after the hint appears ends the step.
		if (utility != null) utility.WaitForSwap(Complete);
	}

	protected override void Show()
	{
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		_swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row,
			_data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
		LevelScreen.Instance.Level.field.disableHints = true;
		_tweenSequence = utility.PulseBricks(4, 4, 5, 4);
		base.Show();
	}

	void OnLevelComplete(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		TutorialManager.Instance.SaveStep<UseIdleBoost>(UserTutorialData.EStory.MainStory);
	}

	void OnLevelFailed(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		ClearForRestart();
		LevelScreen.Instance.OnLevelReplay += OnLevelReplay;
	}


	void OnLevelReplay()
	{
		LevelScreen.Instance.OnLevelReplay -= OnLevelReplay;
		LevelScreen.Instance.OnStartAnimDone += OnStartAnimDoneAgain;
	}


	void OnStartAnimDoneAgain()
	{
		LevelScreen.Instance.OnStartAnimDone -= OnStartAnimDoneAgain;
		TutorialManager.Instance.StartStep<ShowIdleBoostPanel>(UserTutorialData.EStory.MainStory);
	}


	void ClearForRestart()
	{
		// Unlike Clear, which closes the bubble, the restart path runs RestartStep first and
		// destroys the bubble outright.
		RestartStep();
		if (bubble != null)
			Object.Destroy(bubble);

		if (_swapArrows != null && _swapArrows.gameObject != null)
			Object.Destroy(_swapArrows);

		LevelScreen.Instance.Level.field.disableHints = false;

		if (_tweenSequence != null)
        {
			_tweenSequence.Kill(true);
		}
	}


	void Clear()
	{
		if (_swapArrows != null && _swapArrows.gameObject != null)
			Object.Destroy(_swapArrows);

		if (bubble != null)
			bubble.Close();

		LevelScreen.Instance.Level.field.disableHints = false;

		if (_tweenSequence != null)
        {
			_tweenSequence.Kill(true);
		}
	}



	public override void Complete()
	{
		Clear();
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		base.Complete();
	}
}
