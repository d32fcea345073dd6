/*
 * Introduces the hamster with a text bubble and a pulsing brick at (4,0), and locks the fruit
 * field until the player clicks. Init subscribes to level fail and complete first. It then starts
 * at once if the level scene is loaded with the level whose order equals LevelId. Otherwise it
 * waits for that level to load and for its start animation to end. Any click releases the lock and
 * removes the visuals. Level complete finishes the step, and level fail restarts this same step
 * after the replay animation.
 */
using DG.Tweening;

public class HamsterStep : TutorialStep
{
	private ClickData _data;
	private DG.Tweening.Sequence _tweenSequence1;

	public HamsterStep(int levelId) : base(levelId, TutorialScene.Unknow)
	{
	}

	protected override void Init()
	{
		saveStep = true;
		_data = new ClickData {
			bubbleText = Localization.Instance.locale.tutorial.level.introduceHamster,
			bubbleSide = ObjectSide.Top
		};
		// These subscriptions are made before the right level is known, so a fail or completion on
		// any level reaches these handlers.
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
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
		// The sceneLoaded handler stays subscribed across loads of other levels and removes itself
		// only when the loaded level's order matches LevelId.
		if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
		{
			if (LevelScreen.Instance.Level.LibItem.order == LevelId)
			{
				UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
				// If the start animation has already finished, its event will not fire again, so
				// Preparations runs at once.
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
		_tweenSequence1 = utility.PulseBrick(4, 0);
		base.Show();
	}

	private void Preparations()
	{
		// The field stays locked from here until Clear unlocks it on the click, on completion or
		// on restart.
		InputUtility.LockFruitField();
		Show();
		if (utility != null)
		{
			// The click only clears the step. Completion waits for the level complete event.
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
		// Restarts HamsterStep itself, so the introduction shows again on the replayed level.
		TutorialManager.Instance.StartStep<HamsterStep>(UserTutorialData.EStory.MainStory);
	}

	private void ClearForRestart()
	{
		RestartStep();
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
		// The sequence is killed but not reset to null, so a later Clear kills the same sequence
		// again.
		_tweenSequence1?.Kill(true);
		InputUtility.UnlockFruitField();
	}
}
