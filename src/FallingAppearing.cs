/*
 * Plays a UI entrance animation with DOTween. Alpha fades to 1 over half a second while the
 * anchored Y position bounces to the target over one second.
 */
using DG.Tweening;
using UnityEngine;

public class FallingAppearing {
    const float DURATION = 1;

    CanvasGroup _view;
    float _y;

    public FallingAppearing(CanvasGroup view, float toY) {
        _view = view;
        _y = toY;
    }

    public void ShowAppearanceAnim(System.Action onComplete = null) {
        // Альфа анимация
        _view.DOFade(1, 0.5f * DURATION);

        // Вертикальное движение объекта
        RectTransform point = _view.GetComponent<RectTransform>();
        // onComplete waits for the full one-second movement tween, not for the shorter fade.
        point.DOAnchorPosY(_y, DURATION).SetEase(Ease.OutBounce).OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        );
    }
}
