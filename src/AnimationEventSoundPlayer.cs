/*
 * Plays the sound named by an animation event's string, gated by a percent chance.
 */
using UnityEngine;


public class AnimationEventSoundPlayer : MonoBehaviour
{
	public virtual void PlaySound(AnimationEvent ev)
	{
		// A positive intParameter is a percent chance: a roll of 0 to 99 above it skips the sound,
		// so 30 plays on 31 of 100 rolls; zero or less always plays.
		if (ev.intParameter > 0 && Random.Range(0, 100) > ev.intParameter ) return;

		if (AudioManager.Instance != null)
		{
			AudioManager.Instance.PlaySound(ev.stringParameter);
		}
	}
}
