/*
 * Shows a bubble and pulses ShellCED objects across the board range (0,0) to (7,9) while the fruit
 * field is locked, then completes on the first click release. Init starts at once when the level
 * scene is loaded for this level. Otherwise it waits for sceneLoaded and then for the level's
 * start animation. Complete unlocks the field and unsubscribes; a failed level instead tears the
 * hint down and, after the replay and start animation, restarts the tutorial at UseBird.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class ShellsStep : TutorialStep
{
	ClickData _data;
	Sequence _tweenSequence1;
	public ShellsStep(int levelId) : base(levelId, TutorialScene.Unknow) { }

	protected override void Init()
	{
		saveStep = false;
		_data = new ClickData
		{
			bubbleText = Localization.Instance.locale.tutorial.level.destroyShells, bubbleSide = ObjectSide.UpperLeft
		};
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded
			&& LevelScreen.Instance.Level.LibItem.order == LevelId)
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
		// Other scene loads, or the level scene for a different level order, leave this handler
		// subscribed so it keeps waiting for a matching load.
		if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded &&
			LevelScreen.Instance.Level.LibItem.order == LevelId)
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


	void LevelStartAnimDone()
	{
		LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
		Preparations();
	}

	protected override void Show()
	{
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		_tweenSequence1 = utility.PulseCellObjects<ShellCED>(0, 0, 7, 9);
		base.Show();
		// onUp makes completion fire on click release; Complete closes the bubble, kills the pulse
		// and unlocks the field.
		if (utility != null) utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
	}

	private void Preparations()
	{
		// Locked before deciding when to show, so the lock holds whether Show runs now or after
		// the start animation.
		InputUtility.LockFruitField();
		if (LevelScreen.Instance.IsStartAnimDone)
		{
			Show();
		}
		else
		{
			LevelScreen.Instance.OnStartAnimDone += DelayedStart;
		}
	}

	private void DelayedStart()
	{
		LevelScreen.Instance.OnStartAnimDone -= DelayedStart;
		Show();
	}

	void OnLevelFailed(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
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
		TutorialManager.Instance.StartStep<UseBird>(UserTutorialData.EStory.MainStory);
	}


	void ClearForRestart()
	{
		// The restart path destroys the bubble rather than closing it, and runs RestartStep last,
		// after the pulse is killed.
		if (bubble != null)
			Object.Destroy(bubble);

		if (_tweenSequence1 != null)
        {
			_tweenSequence1.Kill(true);
		}

		RestartStep();
	}


	public override void Complete()
	{
		if (bubble != null)
			bubble.Close();

		if (_tweenSequence1 != null)
        {
			_tweenSequence1.Kill(true);
		}
		InputUtility.UnlockFruitField();
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		base.Complete();
	}
}
