/*
 * Introduces treasure objects with a text bubble and pulses the TreasureCED objects found by
 * PulseCellObjects, while the fruit field is locked until any click. Init starts at once if the
 * level scene is loaded with the level whose order equals LevelId. Otherwise it waits for that
 * load and the level's start animation. Level complete finishes the step, and level fail restarts
 * this same step after the replay animation.
 */
using DG.Tweening;

public class TreasureStep : TutorialStep
{
	private ClickData _data;
	private DG.Tweening.Sequence _tweenSequence1;

	public TreasureStep(int levelId) : base(levelId, TutorialScene.Unknow)
	{
	}

	protected override void Init()
	{
		saveStep = true;
		_data = new ClickData {
			bubbleText = Localization.Instance.locale.tutorial.level.introduceTreasure,
			bubbleSide = ObjectSide.Top
		};
		if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded && LevelScreen.Instance.Level.LibItem.order == LevelId)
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
			// Unsubscribes only once the loaded level is LevelId. Otherwise the step keeps
			// listening for later loads.
			if (LevelScreen.Instance.Level.LibItem.order == LevelId)
			{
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
	}

	private void LevelStartAnimDone()
	{
		LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
		Preparations();
	}

	protected override void Show()
	{
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		// This pulses the cell objects of type TreasureCED instead of a single brick as
		// HamsterStep does.
		_tweenSequence1 = utility.PulseCellObjects<TreasureCED>(0, 0, 7, 9, 1.15f);
		base.Show();
	}

	private void Preparations()
	{
		// These subscriptions are made only once the matching level is ready, so fails or
		// completions of earlier levels do not reach this step.
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
		InputUtility.LockFruitField();
		Show();
		if (utility != null)
		{
			// The click unlocks the field and removes the visuals. The step completes only through
			// OnLevelComplete.
			utility.WaitForAnyClick(Clear, TutorialUtility.WaitForClickType.onUp);
		}
	}

	private void OnLevelFailed(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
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
		TutorialManager.Instance.StartStep<TreasureStep>(UserTutorialData.EStory.MainStory);
	}

	private void ClearForRestart()
	{
		RestartStep();
		// Clear runs after RestartStep, so the field is unlocked before the replay begins.
		Clear();
	}

	public override void Complete()
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		Clear();
		base.Complete();
	}

	private void Clear()
	{
		if (bubble != null)
		{
			bubble.Close();
		}
		// The sequence is not reset to null, so repeated Clear calls kill the same sequence again.
		_tweenSequence1?.Kill(true);
		InputUtility.UnlockFruitField();
	}
}
