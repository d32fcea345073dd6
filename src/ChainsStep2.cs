/*
 * Shows a swap hint for the cells (4,3) and (4,4), with a text bubble and swap arrows. The hint
 * appears only when the bricks at (4,4), (5,3) and (6,3) share one color id. Init subscribes to
 * level complete and failed, calls Show at once, and registers Clear for both the next swap and
 * the next turn end, so the hint goes away after the player's move. Level completion completes the
 * step. Level failure destroys the bubble and arrows and, after replay and the start animation,
 * starts the UseJamJar step.
 */
using System;
using UnityEngine;

public class ChainsStep2 : TutorialStep
{
	private MatchGemsData _data;

	private GameObject _swapArrows;

	public ChainsStep2(int levelId)
		: base(levelId, TutorialScene.Unknow)
	{
	}

	protected override void Init()
	{
		saveStep = true;
		_data = new MatchGemsData
		{
			upperLeftSwapCell = new Cell(4, 3),
			lowerRightSwapCell = new Cell(4, 4),
			targetCell = new Cell(4, 4),
			targetSide = ObjectSide.Right,
			bubbleSide = ObjectSide.Top,
			bubbleText = Localization.Instance.locale.tutorial.level.matchThreeFruits2,
			swapOrientation = ObjectOrientation.Horizontal
		};
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		// Show runs synchronously, with no wait for the scene or the start animation.
		Show();
		if (utility != null)
		{
			// These waits are registered even when Show drew nothing; Clear's null checks make
			// that harmless.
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

	private void OnLevelComplete(LevelLibItem level)
	{
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		Complete();
	}

	private void OnLevelReplay()
	{
		LevelScreen.Instance.OnLevelReplay -= OnLevelReplay;
		LevelScreen.Instance.OnStartAnimDone += OnStartAnimDoneAgain;
	}

	private void OnStartAnimDoneAgain()
	{
		LevelScreen.Instance.OnStartAnimDone -= OnStartAnimDoneAgain;
		TutorialManager.Instance.StartStep<UseJamJar>(UserTutorialData.EStory.MainStory);
	}

	/// <summary>
	/// RestartStep runs first, then the visuals are destroyed outright rather than closed, because
	/// the level is being replayed.
	/// </summary>
	private void ClearForRestart()
	{
		RestartStep();
		if (bubble != null)
		{
			UnityEngine.Object.Destroy(bubble);
		}
		if (_swapArrows != null)
		{
			UnityEngine.Object.Destroy(_swapArrows);
		}
	}

	protected override void Show()
	{
		if (!IsLevelScreen())
		{
			return;
		}
		BrickData fixedBrick = LevelScreen.Instance.Level.field.GetCell(4, 4, false).fixedBrick;
		BrickData fixedBrick2 = LevelScreen.Instance.Level.field.GetCell(5, 3, false).fixedBrick;
		BrickData fixedBrick3 = LevelScreen.Instance.Level.field.GetCell(6, 3, false).fixedBrick;
		// A missing brick in any of the three cells, or any mismatched color id, leaves the hint
		// hidden and base.Show uncalled.
		if (fixedBrick != null && fixedBrick2 != null && fixedBrick3 != null && fixedBrick.color.id == fixedBrick2.color.id && fixedBrick.color.id == fixedBrick3.color.id)
		{
			bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
			bubble.MoveToSide(_data.bubbleSide);
			// Row and column come from the two swap cells, and the orientation is horizontal.
			_swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
			base.Show();
		}
	}

	/// <summary>
	/// Clear only closes and destroys what Show created and leaves the events subscribed, so
	/// completion still comes from OnLevelComplete.
	/// </summary>
	private void Clear()
	{
		if (bubble != null)
		{
			bubble.Close();
		}
		if (_swapArrows != null)
		{
			UnityEngine.Object.Destroy(_swapArrows);
		}
	}
}
