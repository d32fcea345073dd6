using DG.Tweening;
using UnityEngine;

/// <summary>
/// Reminder bubble over the event chest.
/// </summary>
public class EventChestBubbleController : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;

    /// <summary>
    /// Immediately hides it at once; otherwise it fades out first.
    /// </summary>
    public void Hide(bool immediately)
    {
        if (immediately || _canvasGroup == null || !gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            return;
        }

        _canvasGroup.DOKill();
        _canvasGroup.DOFade(0f, 0.3f).OnComplete(() => { gameObject.SetActive(false); });
    }
}
