/*
 * Points an arrow at the brick at (4,4), pulses it, and keeps board hints off until the first
 * mouse release, which removes those visuals. Among these steps it alone sets saveStep to true.
 * The step completes when the level completes. A failed level removes the visuals and, after the
 * replay and start animation, restarts the tutorial at ShowIdleBoostPanel.
 */
using UnityEngine;

using DG.Tweening;

public class UseIdleBoost : TutorialStep
{
	UiPointerController _pointer;
	Sequence _tweenSequence;

	public UseIdleBoost(int levelId) : base(levelId, TutorialScene.Unknow) { }

	protected override void Init()
	{
		saveStep = true;
		// Removing before adding keeps one subscription per handler if Init runs again.
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		Show ();
		// Clear only removes the visuals; completion waits for the level to complete.
		if (utility != null) utility.WaitForMouseUp(Clear);
	}

	

	protected override void Show()
	{
		_pointer = utility.PointArrowToCell(4, 4, ObjectSide.Bottom, ObjectFlipMode.Right, ObjectPositionMode.Close);
		LevelScreen.Instance.Level.field.disableHints = true;
		_tweenSequence = utility.PulseBrick(4, 4);
		base.Show();
	}

	void Clear()
	{
		if (_pointer != null && _pointer.gameObject != null)
			Object.Destroy(_pointer.gameObject);

		LevelScreen.Instance.Level.field.disableHints = false;
		ClearTweenSequence();
	}


	void OnLevelComplete(LevelLibItem level)
    {
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		Complete();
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
		RestartStep();
		
		if (bubble != null)
			Object.Destroy(bubble);

		if (_pointer != null && _pointer.gameObject != null)
			Object.Destroy(_pointer.gameObject);

		ClearTweenSequence();
	}

	void ClearTweenSequence()
    {
		if (_tweenSequence != null)
		{
			_tweenSequence.Kill(true);
		}

		// Nulling after Kill(true) makes later calls from Clear or ClearForRestart skip the kill.
		_tweenSequence = null;
	}
}
