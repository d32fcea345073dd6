/*
 * Plays the loader's open and close animations and runs the given callback when the animator
 * enters "idle" after StartLoad, or "end" after EndLoad. Start clears all state hooks. StartLoad
 * is ignored while its "idle" hook is still registered.
 */
using UnityEngine;

public class IntroLoaderScene : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private AnimatorStateEvent _stateEvent;

	private System.Action _action;

	private void Start()
	{
		_stateEvent.statesEnterActions.Clear();
	}

	public void StartLoad(System.Action action)
	{
		if (_stateEvent.statesEnterActions.ContainsKey("idle"))
			return;

		_action = action;

		_animator.SetBool("start", true);

		_stateEvent.statesEnterActions.Add("idle", OnIdle);

		AudioManager.Instance.PlaySound("windowLoadOpen", false, 0.8f);
	}

	public void EndLoad(System.Action action)
	{
		if (TutorialManager.Instance.IsComplete(UserTutorialData.EStory.MainStory))
		{
			Main.SetCloseOnBackKeyState(false);
		}

		// Replaces any callback from StartLoad, so OnIdle would also run this one from now on.
		_action = action;

		_animator.SetBool("isLoaded", true);

		_stateEvent.statesEnterActions.Add("end", OnEnd);
	}

    private void OnEnd()
	{
		_action?.Invoke();
	}

    private void OnIdle()
    {
	    _action?.Invoke();
    }
}
