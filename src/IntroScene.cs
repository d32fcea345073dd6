/*
 * Waits for the timeline's full duration, then loads the intro loader scene; the stored callback
 * runs when this object is destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;

public class IntroScene : MonoBehaviour
{
	[SerializeField] private PlayableDirector _director;

	private System.Action _callback;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds((float)_director.duration);
		SceneLoader.LoadIntroLoader();
	}

	public void SetCallback(System.Action callback)
	{
		_callback = callback;
	}

	public void OnDestroy()
	{
		_callback?.Invoke();
	}
}
