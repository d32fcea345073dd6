/*
 * Plays a PlayableDirector timeline on its own GameObject and hides the object when playback
 * finishes, then runs an optional one-time callback.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

public class CutsceneController : MonoBehaviour
{
    [SerializeField]
    private PlayableDirector _director;
    /// <summary>
    /// Holds the director state from the previous frame so that the end can be detected as a change
    /// of state.
    /// </summary>
    private PlayState _lastState;
	
    private Action _onEnd;

    public void Play(Action onEnd = null)
    {
        _onEnd = onEnd;
        gameObject.SetActive(true);
        _director.Play();
    }
	
    public void Stop()
    {
        // Stopping does not invoke _onEnd; the callback stays stored until the next Play replaces
        // it.
        _director.Stop();
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!gameObject.activeSelf)
            return;

        // The end is taken as a move from Playing to Paused between two frames. Deactivating the
        // object then stops Update until the next Play.
        if (_lastState == PlayState.Playing && _director.state == PlayState.Paused)
        {
            Debug.Log("Cutscene '" + gameObject.name + "' end.");
            gameObject.SetActive(false);
			
            if (_onEnd != null)
            {
                _onEnd();
                // Cleared after the call so the callback runs at most once per Play.
                _onEnd = null;
            }
        }
        else
        {
            _lastState = _director.state;
        }
    }
}
