/*
 * Forwards an animation-event call to the delegate stored in onAnimationComplete.
 */
using UnityEngine;

public class AnimationCompleteEventProvider : MonoBehaviour
{
	public delegate void AnimationCompleteDelegate();

	public AnimationCompleteDelegate onAnimationComplete;

	public void OnAnimComplete()
	{
   		onAnimationComplete();
	}
}
