// Stand-in for the page-curl book asset's PageFlipper (the page-curl animation is not rebuilt).
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Turns one page of a book by script: after the given time the book's CurrentPaper moves one paper,
/// OnFlip is raised and onComplete runs.
/// </summary>
public class PageFlipper : MonoBehaviour
{
    public static void FlipPage(BookPro book, float duration, FlipMode mode, Action OnComplete)
    {
        book.StartCoroutine(Flip(book, duration, mode, OnComplete));
    }

    private static IEnumerator Flip(BookPro book, float duration, FlipMode mode, Action onComplete)
    {
        if (duration > 0f)
            yield return new WaitForSeconds(duration);
        else
            yield return null;

        book.CurrentPaper += mode == FlipMode.RightToLeft ? 1 : -1;
        book.OnFlip.Invoke();
        if (onComplete != null)
            onComplete();
    }
}
