/*
 * Lowers the animator's repeatCount integer parameter by one on every exit from the attached
 * state, with no lower bound.
 */
using UnityEngine;

public class AnimatorStateRepeat : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateExit(animator, stateInfo, layerIndex, controller);
        animator.SetInteger("repeatCount", animator.GetInteger("repeatCount") - 1);
    }
}
