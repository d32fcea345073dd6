/*
 * Introduces a board element by starting a pulse on MarkerBrickElement objects through utility and
 * showing a text bubble while the fruit field is locked. It starts only when the loaded level's
 * order equals LevelId, either at once from Init or from sceneLoaded. On the sceneLoaded path it
 * first waits for the start animation if needed. The first released click calls Clear, which
 * removes the bubble and pulse and unlocks the field, but the step completes only when the level
 * completes. A level failure clears it and, after replay and the start animation, starts
 * MarkerStep again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MarkerStep : TutorialStep
{
	private ClickData _data;

	private Sequence _tweenSequence1;

	public MarkerStep(int levelId)
		: base(levelId, TutorialScene.Unknow)
	{
	}

	protected override void Init()
	{
		saveStep = true;
		_data = new ClickData
		{
			bubbleText = Localization.Instance.locale.tutorial.level.introduceButterfly,
			bubbleSide = ObjectSide.Top
		};
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
		if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded && LevelScreen.Instance.Level.LibItem.order == LevelId)
		{
			Preparations();
		}
		else
		{
			// The handler stays attached until a level scene with the matching order loads.
			SceneManager.sceneLoaded += SceneLoaded;
		}
	}

	private void SceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded)
		{
			if (LevelScreen.Instance.Level.LibItem.order == LevelId)
			{
				SceneManager.sceneLoaded -= SceneLoaded;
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
		_tweenSequence1 = utility.PulseElementOnBricks<MarkerBrickElement>(0, 0, 7, 9, 1.4f);
		base.Show();
	}

	private void Preparations()
	{
		InputUtility.LockFruitField();
		// Show has no start-animation check of its own; only the SceneLoaded path waits for
		// OnStartAnimDone first.
		Show();
		if (utility != null)
		{
			// A click only dismisses the visuals; Complete is left to OnLevelComplete.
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
		// Both handlers are removed before Complete, so a later round event cannot reach this
		// finished step.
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
		TutorialManager.Instance.StartStep<MarkerStep>(UserTutorialData.EStory.MainStory);
	}

	private void ClearForRestart()
	{
		RestartStep();
		// RestartStep runs before Clear, and Clear also unlocks the field so the replayed level is
		// playable.
		Clear();
	}

	public override void Complete()
	{
		// Arriving from OnLevelComplete, LevelComplete is already unsubscribed, so only the
		// failure handler is removed here.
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
		_tweenSequence1?.Kill(true);
		// Clear runs on click, on completion and on restart alike, so the unlock may run more than
		// once for one lock.
		InputUtility.UnlockFruitField();
	}
}
