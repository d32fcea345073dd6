/*
 * Teaches a T-shaped match by pointing swap arrows at the horizontal pair (2,6) and (2,7). It
 * shows a bubble and pulses the row (2,6)-(2,9) and the cells (1,7) and (3,7). Init runs
 * Preparations at once if the level scene is loaded, otherwise after the first level-scene load
 * and its start animation. A swap clears the visuals and a turn end completes the step. A failed
 * level restarts this same step after the replay's start animation.
 */
using DG.Tweening;

public class MatchTCombination : TutorialStep
{
	private MatchGemsData _data;
	private UnityEngine.GameObject _swapArrows;
	private DG.Tweening.Sequence _tweenSequence1;
	private DG.Tweening.Sequence _tweenSequence2;
	private DG.Tweening.Sequence _tweenSequence3;

	public MatchTCombination(int levelId) : base(levelId, TutorialScene.Level)
	{
	}

	protected override void Init()
	{
		saveStep = false;
		_data = new MatchGemsData {
			upperLeftSwapCell = new Cell(2, 6),
			lowerRightSwapCell = new Cell(2, 7),
			targetCell = new Cell(2, 6),
			targetSide = ObjectSide.Left,
			bubbleSide = ObjectSide.Bottom,
			bubbleText = Localization.Instance.locale.tutorial.level.matchTCombination,
			swapOrientation = ObjectOrientation.Horizontal
		};
		// Unlike HamsterStep and TreasureStep, no level order is compared with LevelId. Any loaded
		// level scene starts the step.
		if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded)
		{
			Preparations();
		}
		else
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
		}
	}

	private void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
		{
			// The handler removes itself on the first level-scene load, so it never waits for a
			// particular level.
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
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
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		Show();
		if (utility != null)
		{
			// LevelComplete is never subscribed, so only the turn end after a swap completes this
			// step.
			utility.WaitForSwap(Clear);
			utility.WaitForTurnEnd(Complete);
		}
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
		TutorialManager.Instance.StartStep<MatchTCombination>(UserTutorialData.EStory.MainStory);
	}

	protected override void Show()
	{
		if (!IsLevelScreen())
		{
			return;
		}
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		_swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
		LevelScreen.Instance.Level.field.disableHints = true;
		// The three pulses surround the swapped cells: a horizontal run of four bricks plus the
		// cells above and below column 7.
		_tweenSequence1 = utility.PulseBricks(2, 6, 2, 9);
		_tweenSequence2 = utility.PulseBrick(1, 7);
		_tweenSequence3 = utility.PulseBrick(3, 7);
		base.Show();
	}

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
		LevelScreen.Instance.Level.field.disableHints = false;
		ClearTweenSequence();
	}

	private void Clear()
	{
		// Off the level screen Clear does nothing, so the bubble, arrows and tweens remain.
		if (!IsLevelScreen())
		{
			return;
		}
		if (_swapArrows != null && _swapArrows.gameObject != null)
		{
			UnityEngine.Object.Destroy(_swapArrows);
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
		_tweenSequence1?.Kill(true);
		_tweenSequence2?.Kill(true);
		_tweenSequence3?.Kill(true);
		_tweenSequence1 = null;
		_tweenSequence2 = null;
		_tweenSequence3 = null;
	}

	public override void Complete()
	{
		// Clear may already have run from the swap wait. Running it again is harmless, since
		// ClearTweenSequence has reset the sequences to null.
		Clear();
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		base.Complete();
	}
}
