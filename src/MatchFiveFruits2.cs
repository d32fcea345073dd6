/*
 * Shows a swap hint for the cells (3,4) and (4,4) with a bubble, swap arrows and pulsing bricks,
 * keeping board hints off while it is visible. Init hooks level failure and shows the hint. The
 * first swap removes the visuals, and the end of that turn completes the step. A failed level
 * tears the hint down and, after the replay and start animation, restarts the tutorial at
 * ShowIdleBoostPanel.
 */
using UnityEngine;

using DG.Tweening;

public class MatchFiveFruits2 : TutorialStep
{
	MatchGemsData _data;
	GameObject _swapArrows;
	Sequence _tweenSequence1;
	Sequence _tweenSequence2;


	public MatchFiveFruits2(int levelId) : base(levelId, TutorialScene.Unknow) { }

	protected override void Init()
	{
		saveStep = false;
		_data = new MatchGemsData
		{
			upperLeftSwapCell = new Cell(3, 4), lowerRightSwapCell = new Cell(4, 4), targetCell = new Cell(3, 4),
			targetSide = ObjectSide.Top, bubbleSide = ObjectSide.LowerLeft,
			bubbleText = Localization.Instance.locale.tutorial.level.matchFiveFruits3
		};
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		Show();
		if (utility != null)
        {
			// Clear runs at the swap and again inside Complete at turn end, so it must tolerate a
			// second call; destroyed objects and nulled sequences are skipped.
			utility.WaitForSwap(Clear);
			utility.WaitForTurnEnd(Complete);
		}
	}


	protected override void Show()
	{
		// Off the level screen nothing is created and the fields stay null, which the null checks
		// in Clear and ClearForRestart allow for.
		if (!IsLevelScreen())
		{
			return;
		}

		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		_swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, 
			_data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
		LevelScreen.Instance.Level.field.disableHints = true;
		_tweenSequence1 = utility.PulseBricks(4, 2, 4, 6);
		_tweenSequence2 = utility.PulseBrick(3, 4);
		base.Show();
	}

	void OnLevelFailed(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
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
		RestartStep();
		if (bubble != null)
			Object.Destroy(bubble);

		if (_swapArrows != null && _swapArrows.gameObject != null)
			Object.Destroy(_swapArrows);

		LevelScreen.Instance.Level.field.disableHints = false;
		ClearTweenSequence();
	}

	void ClearTweenSequence()
    {
		if (_tweenSequence1 != null)
		{
			// Kill(true) runs each sequence to its end before killing it; nulling the fields
			// afterwards makes a second call do nothing.
			_tweenSequence1.Kill(true);
		}
		if (_tweenSequence2 != null)
		{
			_tweenSequence2.Kill(true);
		}

		_tweenSequence1 = null;
		_tweenSequence2 = null;
	}


	void Clear()
	{
		if (_swapArrows != null && _swapArrows.gameObject != null)
			Object.Destroy(_swapArrows);

		if (bubble != null)
			bubble.Close();

		LevelScreen.Instance.Level.field.disableHints = false;
		ClearTweenSequence();
	}
	

	public override void Complete()
	{
		Clear();
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		base.Complete();
	}
}
