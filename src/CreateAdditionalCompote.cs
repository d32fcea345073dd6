/*
 * Runs a tutorial step on the level screen that highlights a horizontal swap, but only when five
 * fixed bricks are simple bricks whose colour id is 5. Init fills the swap data and calls
 * Preparations. Preparations subscribes to the level fail and complete events, checks the bricks,
 * then shows swap arrows and two pulsing brick groups. The first swap clears these visuals. Level
 * complete finishes the step. Level fail resets the step, and after the replay's start animation
 * it starts MatchTCombination.
 */
using DG.Tweening;

public class CreateAdditionalCompote : TutorialStep
{
	/// <summary>
	/// Show reads only the swap cells and orientation from this data.
	/// </summary>
	private MatchGemsData _data;
	private UnityEngine.GameObject _swapArrows;
	/// <summary>
	/// Both sequences come from PulseBricks in Show. ClearTweenSequence kills them and resets them
	/// to null.
	/// </summary>
	private DG.Tweening.Sequence _tweenSequence1;
	private DG.Tweening.Sequence _tweenSequence2;

	public CreateAdditionalCompote(int levelId) : base(levelId, TutorialScene.Level)
	{
	}

	protected override void Init()
	{
		saveStep = true;
		_data = new MatchGemsData {
			upperLeftSwapCell = new Cell(5, 2),
			lowerRightSwapCell = new Cell(5, 3),
			targetCell = new Cell(5, 3),
			targetSide = ObjectSide.Right,
			swapOrientation = ObjectOrientation.Horizontal
		};
		Preparations();
	}

	private void Preparations()
	{
		// Off the level screen the step subscribes to nothing and shows nothing.
		if (!IsLevelScreen())
		{
			return;
		}
		// Removing each handler before adding it keeps exactly one subscription if Preparations
		// runs again.
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
		// The as casts give null when a cell's fixed brick has any other state type, and the check
		// below treats that as a mismatch.
		SimpleBrickState simpleBrickState = LevelScreen.Instance.Level.field.GetCell(3, 2, checkLimits: false).fixedBrick.State as SimpleBrickState;
		SimpleBrickState simpleBrickState2 = LevelScreen.Instance.Level.field.GetCell(4, 2, checkLimits: false).fixedBrick.State as SimpleBrickState;
		SimpleBrickState simpleBrickState3 = LevelScreen.Instance.Level.field.GetCell(5, 0, checkLimits: false).fixedBrick.State as SimpleBrickState;
		SimpleBrickState simpleBrickState4 = LevelScreen.Instance.Level.field.GetCell(5, 1, checkLimits: false).fixedBrick.State as SimpleBrickState;
		SimpleBrickState simpleBrickState5 = LevelScreen.Instance.Level.field.GetCell(5, 3, checkLimits: false).fixedBrick.State as SimpleBrickState;
		// If any of the five bricks is missing or has another colour id, nothing is shown. The
		// fail and complete handlers stay subscribed, so the step can still finish or restart.
		if (simpleBrickState == null || simpleBrickState.Color.id != 5 || simpleBrickState2 == null || simpleBrickState2.Color.id != 5 || simpleBrickState3 == null || simpleBrickState3.Color.id != 5 || simpleBrickState4 == null || simpleBrickState4.Color.id != 5 || simpleBrickState5 == null || simpleBrickState5.Color.id != 5)
		{
			return;
		}
		Show();
		if (utility != null)
		{
			// The swap only removes the visuals. The step completes later, through
			// OnLevelComplete.
			utility.WaitForSwap(Clear);
		}
	}

	private void OnLevelComplete(LevelLibItem levelLib)
	{
		// Both handlers unsubscribe so that neither event can act on this step a second time.
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		Complete();
	}

	private void OnLevelFailed(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		ClearForRestart();
		// This is the first link of a chain: the replay event, then the start-animation event,
		// then a new step. Each handler removes itself, so each fires once.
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
		// The step started is MatchTCombination, not this class.
		TutorialManager.Instance.StartStep<MatchTCombination>(UserTutorialData.EStory.MainStory);
	}

	protected override void Show()
	{
		if (!IsLevelScreen())
		{
			return;
		}
		_swapArrows = utility.SwapArrows(_data.upperLeftSwapCell.row, _data.upperLeftSwapCell.col, _data.lowerRightSwapCell.row, _data.lowerRightSwapCell.col, _data.swapOrientation);
		LevelScreen.Instance.Level.field.disableHints = true;
		// The pulsed ranges (5,0)-(5,3) and (3,2)-(4,2) use the same coordinates as the cells
		// checked in Preparations.
		_tweenSequence1 = utility.PulseBricks(5, 0, 5, 3);
		_tweenSequence2 = utility.PulseBricks(3, 2, 4, 2);
		base.Show();
	}

	private void ClearForRestart()
	{
		RestartStep();
		if (_swapArrows != null)
		{
			UnityEngine.Object.Destroy(_swapArrows);
		}
		// Hints are turned back on even if Show returned before it disabled them.
		LevelScreen.Instance.Level.field.disableHints = false;
		ClearTweenSequence();
	}

	private void Clear()
	{
		if (_swapArrows != null && _swapArrows.gameObject != null)
		{
			UnityEngine.Object.Destroy(_swapArrows);
		}
		LevelScreen.Instance.Level.field.disableHints = false;
		ClearTweenSequence();
	}

	private void ClearTweenSequence()
	{
		// Kill(true) puts each tween in its completed state before killing it, so pulsing bricks
		// do not stay mid-animation.
		_tweenSequence1?.Kill(true);
		_tweenSequence2?.Kill(true);
		_tweenSequence1 = null;
		_tweenSequence2 = null;
	}

	public override void Complete()
	{
		// LevelComplete needs no removal here, because OnLevelComplete has already removed it
		// before it calls Complete.
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		base.Complete();
	}
}
