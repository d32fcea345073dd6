/*
 * Guides the player to apply a boost through the progress panel's apply button, then finishes when
 * the pet boost is ready to use or when the player swaps instead. Init builds the bubble data, and
 * Preparations hooks level completion, level failure and boost choice. The boost-choice handler
 * shows the bubble and pointer and starts listening for swaps. When the level ends or the step
 * completes, the handlers are removed; a failed level also waits for the replay and start
 * animation, then restarts the tutorial at ShowIdleBoostPanel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GetIdleBoost : TutorialStep
{
	ClickData _data;
	UiPointerController _pointer;
	/// <summary>
	/// Stays true unless the player swaps first; Complete reads it to choose between resetting the
	/// tutorial random boost and clearing onComplete.
	/// </summary>
	bool _dropBoost = true;

	public GetIdleBoost(int levelId) : base(levelId, TutorialScene.Unknow) { }

	protected override void Init()
	{
		saveStep = false;
		_data = new ClickData
		{
			showHider = false, uiElementName = "ApplyButton", bubbleText = Localization.Instance.locale.tutorial.level.getIdleBoost
		};
		Preparations();
	}


	/// <summary>
	/// Handlers are dropped before ClearForRestart so a later boost choice or swap cannot reopen or
	/// complete the torn-down step.
	/// </summary>
	void OnLevelFailed(LevelLibItem levelLib)
    {
		ProgressPanel.OnBoostChosen -= AfterApplyButtonShowed;
		EndTurnManager.OnSwapMade -= OnPlayerTurn;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		ClearForRestart();
		LevelScreen.Instance.OnLevelReplay += OnLevelReplay;
	}


	void OnLevelReplay()
	{
		LevelScreen.Instance.OnLevelReplay -= OnLevelReplay;
		// Each of these handlers removes itself, so the restart at ShowIdleBoostPanel runs once,
		// after the replay and then the start animation.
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
	}


	void Preparations()
	{
		// Each handler is removed before being added, so repeated calls leave one subscription per
		// event rather than duplicates.
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		LevelRoundFlow.LevelComplete += OnLevelComplete;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelFailed += OnLevelFailed;
		ProgressPanel.OnBoostChosen -= AfterApplyButtonShowed;
		ProgressPanel.OnBoostChosen += AfterApplyButtonShowed;
	}


	void AfterApplyButtonShowed()
	{
		// Unsubscribed first, so only the first boost choice is checked; if the apply button is
		// missing or inactive, the step keeps waiting only on level completion or failure.
		ProgressPanel.OnBoostChosen -= AfterApplyButtonShowed;
		var progressPanel = Object.FindObjectOfType<ProgressPanel>();
		var applyButton = progressPanel.GetComponentInChildren<ApplyPanelController>();
		if (applyButton == null || !applyButton.gameObject.activeSelf)
		{
			return;
		}
		else
        {
			// Swap listening starts only here, so swaps made before the apply button shows do not
			// end the step.
			EndTurnManager.OnSwapMade -= OnPlayerTurn;
			EndTurnManager.OnSwapMade += OnPlayerTurn;
			Object.FindObjectOfType<PetBoostPanelController>().Deactivate();
			Show();
		}
	}

	void OnPlayerTurn()
	{
		// Set before Complete so the random boost is kept and onComplete is cleared instead.
		_dropBoost = false;
		Complete();
	}

	void OnLevelComplete(LevelLibItem levelLib)
    {
		ProgressPanel.OnBoostChosen -= AfterApplyButtonShowed;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		EndTurnManager.OnSwapMade -= OnPlayerTurn;
		// Winning the level saves UseIdleBoost as the step to resume from and resets the tutorial
		// random boost.
		TutorialManager.Instance.SaveStep<UseIdleBoost>(UserTutorialData.EStory.MainStory);
		ProgressPanel progressPanel = LevelScreen.Instance.GetProgressPanel ();
		if (progressPanel != null)
			progressPanel.ResetRandomBoostForTutorial ();
		if (_pointer != null && _pointer.gameObject != null)
			Object.Destroy (_pointer.gameObject);
		if (bubble != null)
			bubble.Close ();

	}


	protected override void Show()
	{
		bubble = WindowsManager.Instance.ShowTutorialBubble(_data.bubbleText);
		bubble.MoveToLowerLeft();
		var progressPanel = Object.FindObjectOfType<ProgressPanel>();
		_pointer = utility.PointArrowToUiElement(progressPanel.ApplyButton.gameObject, ObjectSide.Left, ObjectFlipMode.Right, ObjectPositionMode.Close);
		if (_pointer != null)
			_pointer.transform.position = new Vector3(_pointer.transform.position.x, _pointer.transform.position.y, _pointer.transform.position.z);

		base.Show();
		if (utility != null) utility.WaitOnBoostFromPetReadyToUse(OnBoostReady);
	}

	void OnBoostReady(BoostLibItem boostLibItem)
    {
		Complete();
    }

	public override void Complete()
	{
		// Example: the pet boost becoming ready with no prior swap keeps this true, so the boost
		// is reset; a swap first makes it false, so onComplete is nulled before base.Complete.
		if (_dropBoost)
		{
			ProgressPanel progressPanel = LevelScreen.Instance.GetProgressPanel ();
			if (progressPanel != null)
				progressPanel.ResetRandomBoostForTutorial ();
		}
		else
        {
			onComplete = null;
        }
		LevelRoundFlow.LevelComplete -= OnLevelComplete;
		ProgressPanel.OnBoostChosen -= AfterApplyButtonShowed;
		LevelRoundFlow.LevelFailed -= OnLevelFailed;
		EndTurnManager.OnSwapMade -= OnPlayerTurn;

		if (_pointer != null && _pointer.gameObject != null)
			Object.Destroy(_pointer.gameObject);

		if (bubble != null)
			bubble.Close();

		InputUtility.UnlockFruitField();
		// Reactivates the pet boost panel that AfterApplyButtonShowed deactivated.
		Object.FindObjectOfType<PetBoostPanelController>().Activate();
		base.Complete();
	}


	protected override void OnWindowShow(WindowController windowController)
	{
		base.OnWindowShow(windowController);
		// The pointer is hidden while another window is open and shown again once all windows
		// close.
		if (_pointer != null)
			_pointer.gameObject.SetActive(false);
	}


	protected override void OnAllWindowsClosed()
	{
		base.OnAllWindowsClosed();
		if (_pointer != null)
			_pointer.gameObject.SetActive(true);
	}
}
