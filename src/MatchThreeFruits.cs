/*
 * Teaches the first swap. On the level screen it shows a text bubble, swap arrows between cells
 * (4,4) and (4,5) and a brick pulse, and turns off the field's hints until the player swaps. Init
 * runs Preparations at once when the level scene is loaded, otherwise after sceneLoaded, without
 * checking the level order. Preparations subscribes to level complete and failed and shows the
 * hint after the start animation. A swap calls Clear, completion calls Complete, and failure
 * clears everything and restarts this step after replay and the next start animation; the arrows
 * are hidden while any window is open.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MatchThreeFruits : TutorialStep
{
	private MatchGemsData _data;

	private GameObject _swapArrows;

	private Sequence _tweenSequence;

	public MatchThreeFruits(int levelId)
		: base(levelId, TutorialScene.Level)
	{
	}

	protected override void Init()
	{
		saveStep = true;
		_data = new MatchGemsData
		{
			upperLeftSwapCell = new Cell(4, 4),
			lowerRightSwapCell = new Cell(4, 5),
			targetCell = new Cell(4, 5),
			targetSide = ObjectSide.Left,
			bubbleSide = ObjectSide.Top,
			bubbleText = Localization.Instance.locale.tutorial.level.matchThreeFruits,
			swapOrientation = ObjectOrientation.Horizontal
		};
		if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded)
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
		if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
		{
			// Unsubscribing on the first level scene load means Preparations runs only once from
			// this path.
			SceneManager.sceneLoaded -= SceneLoaded;
			Preparations();
		}
	}

	private void Preparations()
	{
		// Remove-then-add keeps exactly one handler per event even when Preparations runs again
		// after a restart.
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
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

	private void OnLevelComplete(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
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
		TutorialManager.Instance.StartStep<MatchThreeFruits>(UserTutorialData.EStory.MainStory);
	}

	protected override void Show()
	{
		// Off the level screen nothing is created, so Clear and ClearForRestart find nulls and
		// skip their work.
		if (!IsLevelScreen())
		{
			return;
		}
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		_swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
		// Hints stay disabled until Clear sets the flag back.
		LevelScreen.Instance.Level.field.disableHints = true;
		// The arguments are the upper-left row and column, the lower-right row and 7, so with this
		// data the call is (4, 4, 4, 7).
		_tweenSequence = utility.PulseBricks(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, 7);
		base.Show();
		if (utility != null)
		{
			// The swap wait is registered only when utility is set, after base.Show.
			utility.WaitForSwap(Clear);
		}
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
		// The tween is killed before RestartStep, after the bubble and arrows are destroyed.
		ClearTweenSequence();
		RestartStep();
	}

	private void ClearTweenSequence()
	{
		_tweenSequence?.Kill(true);
		// Setting the field to null after Kill lets Clear and ClearForRestart both call this,
		// because the null-conditional then skips the second kill.
		_tweenSequence = null;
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

	protected override void OnWindowShow(WindowController windowController)
	{
		base.OnWindowShow(windowController);
		if (_swapArrows != null)
		{
			// The arrows are only deactivated, not destroyed, so OnAllWindowsClosed can turn the
			// same object back on.
			_swapArrows.SetActive(false);
		}
	}

	protected override void OnAllWindowsClosed()
	{
		base.OnAllWindowsClosed();
		if (_swapArrows != null)
		{
			_swapArrows.SetActive(true);
		}
	}
}
