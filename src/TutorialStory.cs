/*
 * Runs one tutorial story's steps in order, resuming after the step name saved in user tutorial
 * data, with each step's completion callback starting the next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class TutorialStory
{
	public TutorialStory(UserTutorialData.EStory story)
	{
		this._story = story;
	}

	public void AddStep(TutorialStep step)
	{
		// Orders are numbered from startOrder + 1, so with startOrder 10 the third added step gets
		// 13.
		step.order = this.startOrder + this._steps.Count + 1;
		step.EStory = this._story;
		this._steps.Add(step);
	}

	public bool IsComplete(string storyStep)
	{
		// Only true for the final step's name; an unknown name gives -1 + 1, which is true only
		// when the list is empty.
		return this.GetStepIndexByName(storyStep) + 1 == this._steps.Count;
	}

	public void TryStartNextStep()
	{
		string storyStep = UserData.Instance.tutorial.GetStoryStep(this._story);
		// No saved step means the story starts from its first step.
		if (string.IsNullOrEmpty(storyStep))
		{
			this._stepIndex = 0;
			this.TryStartStep();
			return;
		}
		int stepIndexByName = this.GetStepIndexByName(storyStep);
		if (stepIndexByName < 0)
		{
			return;
		}
		// Resume with the step after the saved one; a saved name that matches no step starts
		// nothing.
		this._stepIndex = stepIndexByName + 1;
		this.TryStartStep();
	}

	private void TryStartStep()
	{
		if (this._stepIndex >= this._steps.Count)
		{
			return;
		}
		// The post-increment leaves _stepIndex one past the running step, and passing this method
		// as the callback chains steps until the list ends.
		TutorialStep tutorialStep = this._steps[this._stepIndex++];
		tutorialStep.Start(new Action(this.TryStartStep));
	}

	public TutorialStep GetLastStep()
	{
		return this._steps[this._steps.Count - 1];
	}

	public TutorialStep GetFirstStep()
	{
		UnityEngine.Debug.LogWarning("GetFirstStep: " + this._steps[0].Name);
		return this._steps[0];
	}

	public TutorialStep GetStep(int stepId)
	{
		// stepId is 1-based, so GetCurrentStep's _stepIndex maps to the running step.
		return (stepId <= 0) ? null : this._steps[stepId - 1];
	}

	public TutorialStep GetCurrentStep()
	{
		return this.GetStep(this._stepIndex);
	}

	public void ForceComplete()
	{
		// The running step sits one before _stepIndex.
		int num = this._stepIndex - 1;
		if (num < 0)
		{
			return;
		}
		TutorialStep tutorialStep = this._steps[num];
		tutorialStep.saveStep = false;
		// Moving the index to the end makes the completion callback's TryStartStep return without
		// starting another step.
		this._stepIndex = this._steps.Count;
		tutorialStep.Complete();
	}

	public int GetStepIndexByName(string name)
	{
		// Returns the last step with a matching name, or -1 if none.
		return this._steps.FindLastIndex((TutorialStep s) => s.Name == name);
	}

	public void StartStep(string name)
	{
		this._stepIndex = this.GetStepIndexByName(name);
		this.TryStartStep();
	}

	public TutorialStep GetLastStepOnLevel(int levelId)
	{
		return this._steps.LastOrDefault((TutorialStep o) => o.LevelId <= levelId);
	}

	public int startOrder;

	private readonly List<TutorialStep> _steps = new List<TutorialStep>();

	private int _stepIndex;

	private UserTutorialData.EStory _story;
}
