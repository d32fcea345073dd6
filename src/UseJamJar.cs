/*
 * Guides the player to swap cells (2,4) and (2,5) when the brick at (2,4) is in
 * ColorBombBrickState. It shows a bubble below, swap arrows and a brick pulse, with field hints
 * disabled. Init starts at once when the loaded level's order equals LevelId, and otherwise waits
 * for the first level scene load and the start animation. If the brick is in another state when
 * Show runs, the step completes immediately without showing anything. A swap clears the visuals
 * and the following turn end completes the step. A level failure clears everything and restarts
 * this step after replay and the next start animation, and the arrows hide while any window is
 * open.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UseJamJar : TutorialStep
{
	private MatchGemsData _data;

	private GameObject _swapArrows;

	private Sequence _tweenSequence;

	public UseJamJar(int levelId)
		: base(levelId, TutorialScene.Level)
	{
	}

	protected override void Init()
	{
		saveStep = true;
		_data = new MatchGemsData
		{
			upperLeftSwapCell = new Cell(2, 4),
			lowerRightSwapCell = new Cell(2, 5),
			targetCell = new Cell(2, 4),
			targetSide = ObjectSide.Bottom,
			bubbleSide = ObjectSide.Bottom,
			bubbleText = Localization.Instance.locale.tutorial.level.useJamJar,
			swapOrientation = ObjectOrientation.Horizontal
		};
		if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded && LevelScreen.Instance.Level.LibItem.order == LevelId)
		{
			Preparations();
		}
		else
		{
			SceneManager.sceneLoaded += SceneLoaded;
		}
	}

	private void SceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (!(scene.name == LEVEL_SCENE_NAME) || !scene.isLoaded)
		{
			return;
		}
		// The handler is removed on the first loaded level scene even when its order does not
		// match, so a later level load does not start this step.
		SceneManager.sceneLoaded -= SceneLoaded;
		if (LevelScreen.Instance.Level.LibItem.order == LevelId)
		{
			if (LevelScreen.Instance.IsStartAnimDone)
			{
				Preparations();
			}
			else
			{
				LevelScreen.Instance.OnStartAnimDone += LevelStartAnimDone;
			}
		}
	}

	private void LevelStartAnimDone()
	{
		LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
		Preparations();
	}

	private void Preparations()
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		// Only failure is watched; completion comes from the turn-end wait or from Show's early
		// exit.
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		if (LevelScreen.Instance.IsStartAnimDone)
		{
			Show();
			return;
		}
		LevelScreen.Instance.OnStartAnimDone += DelayedStart;
	}

	private void DelayedStart()
	{
		LevelScreen.Instance.OnStartAnimDone -= DelayedStart;
		Show();
	}

	private void OnLevelFailed(LevelLibItem levelLib)
	{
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
		TutorialManager.Instance.StartStep<UseJamJar>(UserTutorialData.EStory.MainStory);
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
		// Unlike Clear, this resets the hint flag without an IsLevelScreen check.
		LevelScreen.Instance.Level.field.disableHints = false;
		ClearTweenSequence();
	}

	protected override void Show()
	{
		if (!IsLevelScreen())
		{
			return;
		}
		// Only a ColorBombBrickState at (2,4) shows the hint; any other state completes the step
		// right away, which also runs Clear and base.Complete.
		bool flag = LevelScreen.Instance.Level.field.GetCell(2, 4, false).fixedBrick.State is ColorBombBrickState;
		if (!flag)
		{
			Complete();
			return;
		}
		if (utility != null)
		{
			// Both waits are registered before the visuals are created. The swap only clears them,
			// and completion waits until the turn ends.
			utility.WaitForSwap(Clear);
			utility.WaitForTurnEnd(Complete);
		}
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		_swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
		LevelScreen.Instance.Level.field.disableHints = true;
		// The pulse covers exactly the two swap cells, given as literals rather than read from
		// _data.
		_tweenSequence = utility.PulseBricks(2, 4, 2, 5);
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
		// The guard lets Clear run from Complete after the level screen is gone without touching
		// the field.
		if (IsLevelScreen())
		{
			LevelScreen.Instance.Level.field.disableHints = false;
		}
		ClearTweenSequence();
	}

	private void ClearTweenSequence()
	{
		_tweenSequence?.Kill(true);
		_tweenSequence = null;
	}

	protected override void OnWindowShow(WindowController windowController)
	{
		// The arrows are hidden before the base handler runs, the reverse of the order in
		// OnAllWindowsClosed.
		if (_swapArrows != null)
		{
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

	public override void Complete()
	{
		// Complete can be reached from Show's early exit or from the turn-end wait. In both cases
		// it drops the failure handler and clears the visuals before base.Complete.
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		Clear();
		base.Complete();
	}
}
