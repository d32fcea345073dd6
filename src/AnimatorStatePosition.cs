/*
 * On entering a state, sets the local position and rotation of the animator's parent, either
 * absolutely or as an offset from its current pose.
 */
using UnityEngine;

public class AnimatorStatePosition: StateMachineBehaviour
{
    public Vector3 newPosition;
    public Vector3 newRotation;
    public bool isAdditional;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex, controller);
        if (isAdditional)
        {
            // rotate the position by the given angles, then
            // move the position itself and rotate the character:
            var actualRotation = Quaternion.Euler(animator.transform.parent.localRotation.eulerAngles + newRotation);
            animator.transform.parent.localPosition += actualRotation * newPosition;
            animator.transform.parent.localRotation = actualRotation;
            return;
        }     

        // Absolute mode replaces the pose, with newRotation read as Euler angles.
        animator.transform.parent.localPosition = newPosition;
        animator.transform.parent.localRotation = Quaternion.Euler(newRotation);
    }
}
