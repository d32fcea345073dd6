/*
 * A tutorial bubble and pointer that slide in on show and out on close, closing on a primary mouse
 * button press.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class LetsPlayPanel : WindowController {
    [SerializeField]
    private TutorialBubble _bubble;

    [SerializeField]
    private UiPointerController _pointer;

    public override void Load(object[] options) {
        base.Load(options);

        // options[0] is the bubble text; both elements are reset to their start positions so Show
        // can tween from there.
        _bubble.Load((string) options[0]);
        _bubble.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        _pointer.GetComponent<RectTransform>().anchoredPosition = new Vector2(-540, 1300);
    }

    public override void Show() {
        base.Show();

        _bubble.GetComponent<RectTransform>().DOAnchorPosY(575, 0.2f).SetEase(Ease.OutBack);
        _pointer.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-200, 300), 0.2f);
    }

    protected override void CloseAnimation(Action onAnimateComplete) {
        _bubble.GetComponent<RectTransform>().DOAnchorPosY(1500, 0.2f);
        // onAnimateComplete is chained to the pointer tween, so closing finishes after 0.2s.
        _pointer.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-60, -120), 0.2f).OnComplete(() => { onAnimateComplete(); });
    }

    private void Update() {
        // Checked every frame; any press of the primary mouse button closes the panel.
        CheckIfClickedInside(gameObject, () => { Close(); });
    }

    private void CheckIfClickedInside(GameObject panel, Action callback) {
        if (Input.GetMouseButtonDown(0)) {
            if (callback != null) {
                callback();
            }
        }
    }
}
