/*
 * On entering an animator state, places the animator's parent at startPosition, turns it toward
 * endPosition, tweens it there linearly over duration and then plays nextStateName.
 */
using DG.Tweening;
using UnityEngine;

public class AnimatorStateMove: StateMachineBehaviour
{
    public Vector3 startPosition;
    public Vector3 endPosition;
    public float duration;
    public string nextStateName;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        animator.transform.parent.localPosition = startPosition;
        Transform grandParent = animator.transform.parent.parent;
        // endPosition is local to the parent's parent, so it is converted to world space for
        // DOLookAt; with no grandparent it is used as is.
        Vector3 lookTarget = grandParent != null ? grandParent.TransformPoint(endPosition) : endPosition;
        animator.transform.parent.DOLookAt(lookTarget, 0.1f);
        animator.transform.parent.DOLocalMove(endPosition, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            animator.Play(nextStateName);
        });
    }
}
