/*
 * Introduces the progress panel on the step's level: it sets a tutorial random boost, locks the
 * fruit field, pulses the panel under a bubble, and completes on the first click release. Init
 * starts at once when the level scene is loaded for this level; otherwise it waits for a
 * simple-type level scene with a matching order, then for the start animation. When
 * GetAnimEnabledForPet(2) returns an empty list, or no progress panel is found, nothing is shown
 * and finishing the level saves UseIdleBoost instead. A failed level restarts this same step after
 * the replay and start animation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

using DG.Tweening;

public class ShowIdleBoostPanel : TutorialStep
{
	ClickData _data;
	Sequence _progressPanelSequence;

	public ShowIdleBoostPanel(int levelId) : base(levelId, TutorialScene.Unknow) { }

	protected override void Init()
	{
		saveStep = false;
		_data = new ClickData
		{
			showHider = false, uiElementName = "ProgressPanel", bubbleText = Localization.Instance.locale.tutorial.level.showIdleBoostPanel
		};
		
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


	void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
		// Unlike the immediate check in Init, this path also requires LibItem.type to be "simple";
		// loads that do not match keep the handler subscribed.
		if (scene.name == LEVEL_SCENE_NAME && scene.isLoaded && 
			LevelScreen.Instance.Level.LibItem.order == LevelId && LevelScreen.Instance.Level.LibItem.type == "simple")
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

	

	void Preparations()
    {
		// LevelFailed is hooked before the level order check, so the restart on failure is in
		// place even when this call returns early.
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		if (LevelScreen.Instance.Level.LibItem.order != LevelId)
        {
			return;
        }
		// Empty list: the hint is skipped, hints are turned back on, and LevelComplete is hooked
		// so finishing the level still saves UseIdleBoost.
		if (UserData.Instance.GetAnimEnabledForPet(2).Count == 0)
		{
			LevelScreen.Instance.Level.field.disableHints = false;
			LevelRoundFlow.LevelComplete -= OnLevelComplete;
			LevelRoundFlow.LevelComplete += OnLevelComplete;
			return;
		}

		ProgressPanel progressPanel = LevelScreen.Instance.GetProgressPanel ();
		if (progressPanel != null)
			progressPanel.SetRandomBoostForTutorial (12);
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

	void OnLevelComplete(LevelLibItem levelLib)
	{
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		TutorialManager.Instance.SaveStep<UseIdleBoost>(UserTutorialData.EStory.MainStory);
	}

	void DelayedStart()
    {
		LevelScreen.Instance.OnStartAnimDone -= DelayedStart;
		Show();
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
		RestartStep ();

		if (bubble != null)
			Object.Destroy(bubble);
	}

	

	protected override void Show()
	{
		LevelScreen.Instance.Level.field.disableHints = true;
		var progressPanel = Object.FindObjectOfType<ProgressPanel>();
		// No panel in the scene falls back the same way as the empty-list case: hints are restored
		// and level completion saves UseIdleBoost.
		if (progressPanel == null)
        {
			LevelScreen.Instance.Level.field.disableHints = false;
			LevelRoundFlow.LevelComplete -= OnLevelComplete;
			LevelRoundFlow.LevelComplete += OnLevelComplete;
			return;
        }
		progressPanel.DisableAnyInput();
		Object.FindObjectOfType<PetBoostPanelController>().Deactivate();

		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToBottom();
		base.Show();
		if (utility != null)
		{
			// The pulse and the click wait are set up only when utility exists; without it,
			// nothing here calls Complete.
			_progressPanelSequence = utility.PulseUIElement(progressPanel.GetComponent<RectTransform>(), 1.1f);
			utility.WaitForAnyClick(Complete, TutorialUtility.WaitForClickType.onUp);
		}
	}


	public override void Complete()
	{
		LevelScreen.Instance.Level.field.disableHints = false;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;

		if (bubble != null)
			bubble.Close();

		if (_progressPanelSequence != null)
			_progressPanelSequence.Kill(false);
		InputUtility.UnlockFruitField();
		// Reactivates the pet boost panel deactivated in Show.
		Object.FindObjectOfType<PetBoostPanelController>().Activate();
		base.Complete();
	}
}
