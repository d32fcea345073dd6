/*
 * Teaches matching a bomb by swapping the vertical pair (3,7) and (4,7), with a text bubble, swap
 * arrows and pulsing bricks. It is shown only when the fixed brick at (3,7) is in a bomb state. If
 * there is no bomb there, the step shows nothing and, when the level completes, saves
 * CreateAdditionalCompote as the next step. A swap clears the visuals and a turn end completes the
 * step. A failed level starts MatchTCombination after the replay's start animation.
 */
using DG.Tweening;

public class MatchBomb : TutorialStep
{
	private MatchGemsData _data;
	private UnityEngine.GameObject _swapArrows;
	private DG.Tweening.Sequence _tweenSequence;

	public MatchBomb(int levelId) : base(levelId, TutorialScene.Level)
	{
	}

	protected override void Init()
	{
		// Off the level screen the data stays unset and no handler is subscribed.
		if (!IsLevelScreen())
		{
			return;
		}
		saveStep = false;
		_data = new MatchGemsData {
			showHider = false,
			useInputRect = false,
			upperLeftSwapCell = new Cell(3, 7),
			lowerRightSwapCell = new Cell(4, 7),
			targetCell = new Cell(3, 7),
			targetSide = ObjectSide.Top,
			bubbleSide = ObjectSide.LowerLeft,
			bubbleText = Localization.Instance.locale.tutorial.level.matchBomb,
			swapOrientation = ObjectOrientation.Vertical
		};
		Preparations();
	}

	private void OnLevelFailed(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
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

	private void Preparations()
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		// No bomb at (3,7) means the completion handler is the only hook. In the bomb path
		// LevelComplete is not subscribed, and the turn end completes the step instead.
		if (!(LevelScreen.Instance.Level.field.GetCell(3, 7, checkLimits: false).fixedBrick.State is BombBrickState))
		{
			LevelRoundFlow.LevelComplete -= OnLevelComplete;
			LevelRoundFlow.LevelComplete += OnLevelComplete;
			return;
		}
		Show();
		if (utility != null)
		{
			utility.WaitForSwap(Clear);
			// WaitForSwap removes the visuals, and WaitForTurnEnd finishes the step once the
			// swap's turn resolves.
			utility.WaitForTurnEnd(Complete);
		}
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
		// The pulse covers (3,7)-(6,7), starting at the bomb cell.
		_tweenSequence = utility.PulseBricks(3, 7, 6, 7);
		base.Show();
	}

	private void OnLevelComplete(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		// The level completed without the bomb hint, so this records CreateAdditionalCompote
		// through SaveStep instead of calling Complete.
		TutorialManager.Instance.SaveStep<CreateAdditionalCompote>(UserTutorialData.EStory.MainStory);
	}

	private void ClearForRestart()
	{
		RestartStep();
		if (bubble != null)
		{
			// A restart destroys the bubble outright, while Clear closes it.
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
		_tweenSequence?.Kill(true);
		_tweenSequence = null;
	}

	public override void Complete()
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		base.Complete();
	}
}
