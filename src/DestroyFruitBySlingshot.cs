/*
 * Points an arrow at the brick in cell (3,5) and pulses it, as a non-saved tutorial step on the
 * level screen. Preparations subscribes to level fail, shows the hint, and registers two waits. A
 * mouse-up on a cell can complete the step or clear it, and the end of a turn completes it. On
 * level fail the hint is torn down, and after the replay's start animation SlingshotBoost is
 * started.
 */
using DG.Tweening;

public class DestroyFruitBySlingshot : TutorialStep
{
	private UiPointerController _pointer;
	private DG.Tweening.Sequence _tweenSequence;

	public DestroyFruitBySlingshot(int levelId) : base(levelId, TutorialScene.Level)
	{
	}

	protected override void Init()
	{
		// Unlike CreateAdditionalCompote, this step sets saveStep to false.
		saveStep = false;
		Preparations();
	}

	private void Preparations()
	{
		if (!IsLevelScreen())
		{
			return;
		}
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		Show();
		if (utility != null)
		{
			// Both waits can call Complete. Complete calls Clear, whose null checks and nulling of
			// the tween keep a second pass harmless.
			utility.WaitForMouseCellUp(Complete, Clear);
			utility.WaitForTurnEnd(Complete);
		}
	}

	protected override void Show()
	{
		if (!IsLevelScreen())
		{
			return;
		}
		_pointer = utility.PointArrowToCell(3, 5, ObjectSide.Left, ObjectFlipMode.Right, ObjectPositionMode.Close);
		LevelScreen.Instance.Level.field.disableHints = true;
		_tweenSequence = utility.PulseBrick(3, 5);
		base.Show();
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
		// A failed level hands over to SlingshotBoost instead of restarting this step.
		TutorialManager.Instance.StartStep<SlingshotBoost>(UserTutorialData.EStory.MainStory);
	}

	private void ClearForRestart()
	{
		RestartStep();
		if (bubble != null)
		{
			UnityEngine.Object.Destroy(bubble);
		}
		if (_pointer != null && _pointer.gameObject != null)
		{
			UnityEngine.Object.Destroy(_pointer.gameObject);
		}
		ClearTweenSequence();
	}

	private void Clear()
	{
		if (_pointer != null && _pointer.gameObject != null)
		{
			UnityEngine.Object.Destroy(_pointer.gameObject);
		}
		// Clear can also run from the mouse-up wait, so it resets hints only while the level
		// screen is current.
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

	public override void Complete()
	{
		// Clear runs before the base completion, so the pointer and pulse are gone when the step
		// finishes.
		Clear();
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		base.Complete();
	}
}
