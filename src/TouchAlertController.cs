/*
 * Counts showings of an alert, sets the animator's isEnd flag from the second call to
 * CountOffShowing, and clears both the count and the flag in OnEndingIdle.
 */
using UnityEngine;

public class TouchAlertController : MonoBehaviour
{
    int colOfShowing = 0;
    Animator animator;
    int maxColOfShowing = 2;

    void Start()
    {
        animator = transform.GetComponent<Animator>();
    }

    public void CountOffShowing()
    {
        // Pre-increment: the first call gives 1, which is not above 1; the second gives 2 and sets
        // isEnd.
        if ((++colOfShowing) > maxColOfShowing - 1)
        {
            animator.SetBool("isEnd", true);
        }
    }

    public void OnEndingIdle()
    {
        colOfShowing = 0;
        animator.SetBool("isEnd", false);
    }
}
