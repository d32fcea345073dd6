using DG.Tweening;
using UnityEngine;

/// <summary>
/// Full-screen cover shown while something loads. WindowsManager keeps one at a time: Show fades
/// it in and Hide fades it out and destroys it, after which a new one can be shown.
/// </summary>
public class LoaderHider : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;

    private bool _isHiding;

    public void Show()
    {
        gameObject.SetActive(true);
        if (_canvasGroup != null)
        {
            _canvasGroup.DOKill();
            _canvasGroup.alpha = 0;
            _canvasGroup.DOFade(1f, 0.3f);
        }
    }

    public void Hide()
    {
        if (_isHiding)
            return;
        _isHiding = true;

        if (_canvasGroup == null)
        {
            Destroy(gameObject);
            return;
        }

        _canvasGroup.DOKill();
        _canvasGroup.DOFade(0f, 0.3f).OnComplete(() => { Destroy(gameObject); });
    }
}
