/*
 * Runs a click-to-dismiss tutorial hint for the level whose order is 10. It locks the fruit field,
 * shows a text bubble and starts a pulse on WebCED cell objects through utility, then completes on
 * the next released click. Init starts at once when the level scene is already loaded with that
 * level. Otherwise it waits for sceneLoaded and, if needed, the level start animation before
 * Preparations calls Show. A level failure tears the hint down and, after replay and the next
 * start animation, asks the tutorial manager to start the UseJamJar step.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChainsStep : TutorialStep
{
	private ClickData _data;

	private Sequence _tweenSequence1;

	public ChainsStep(int levelId)
		: base(levelId, TutorialScene.Unknow)
	{
	}

	protected override void Init()
	{
		// saveStep is false here, while every other step in these files sets it true.
		saveStep = false;
		_data = new ClickData
		{
			bubbleText = Localization.Instance.locale.tutorial.level.destroyChains,
			bubbleSide = ObjectSide.Top
		};
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		// Removing before adding keeps a single subscription if Init runs more than once, since
		// removing a handler that is not attached is a no-op.
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		if (SceneManager.GetSceneByName(LEVEL_SCENE_NAME).isLoaded && LevelScreen.Instance.Level.LibItem.order == 10)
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
		if (!(scene.name == LEVEL_SCENE_NAME) || !scene.isLoaded)
		{
			return;
		}
		// When the loaded level has another order, the handler stays subscribed, so the check
		// repeats on the next scene load.
		if (LevelScreen.Instance.Level.LibItem.order == 10)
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

	private void LevelStartAnimDone()
	{
		LevelScreen.Instance.OnStartAnimDone -= LevelStartAnimDone;
		Preparations();
	}

	protected override void Show()
	{
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToSide(_data.bubbleSide);
		// The sequence is stored so that Complete and ClearForRestart can kill it.
		_tweenSequence1 = utility.PulseCellObjects<WebCED>(0, 0, 7, 9, 1.1f);
		base.Show();
		if (utility != null)
		{
			utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
		}
	}

	private void Preparations()
	{
		InputUtility.LockFruitField();
		if (LevelScreen.Instance.IsStartAnimDone)
		{
			Show();
		}
		else
		{
			// Show waits for the start animation, so the bubble is not drawn while the level is
			// still animating in.
			LevelScreen.Instance.OnStartAnimDone += DelayedStart;
		}
	}

	private void DelayedStart()
	{
		LevelScreen.Instance.OnStartAnimDone -= DelayedStart;
		Show();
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
		TutorialManager.Instance.StartStep<UseJamJar>(UserTutorialData.EStory.MainStory);
	}

	private void ClearForRestart()
	{
		RestartStep();
		if (bubble != null)
		{
			UnityEngine.Object.Destroy(bubble);
		}
		// Kill(true) completes the sequence before killing it, so the pulsed objects end in their
		// final tween state rather than mid-pulse.
		_tweenSequence1?.Kill(true);
	}

	public override void Complete()
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		if (bubble != null)
		{
			bubble.Close();
		}
		_tweenSequence1?.Kill(true);
		// This releases the lock taken in Preparations; ClearForRestart does not call it.
		InputUtility.UnlockFruitField();
		base.Complete();
	}
}
