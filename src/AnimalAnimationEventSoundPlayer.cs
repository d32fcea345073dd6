/*
 * Plays animation-event sounds unless this instance is locked or a static mute counter shared by
 * all instances is above zero.
 */
using UnityEngine;

public class AnimalAnimationEventSoundPlayer : AnimationEventSoundPlayer
{
	[SerializeField]
	private bool _lockSound;

	private static int _lockCount = 0;

	public override void PlaySound(AnimationEvent ev)
	{
		if (_lockSound)
			return;
		
		if (_lockCount > 0)
			return;

		base.PlaySound(ev);
	}

	/// <summary>
	/// Counts nest: two Mute calls need two Amplify calls before sound plays again.
	/// </summary>
	public static void Mute()
	{
		_lockCount++;
	}

	public static void Amplify()
	{
		_lockCount--;
	}

}
