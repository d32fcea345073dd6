/*
 * Shows a boost icon in a popup that scales in and then pulses until the panel's button hides it.
 * ShowAppearing first resets leftover tweens and the pulse coroutine. It then loads the sprite for
 * the boost id, activates the panel, plays the splash animation and scales the icon from half size
 * to full. The repeating pulse starts only when that scale-in tween completes.
 */
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class ApplyPanelController : ButtonPanelController {

    [SerializeField]
    private Image           _boostIcon;
    [SerializeField]
    private Animator        _animator;

    private Coroutine _showPulseEffectCoroutine;

    private WaitForSeconds _waitForSeconds1 = new WaitForSeconds(1.5f);

    /// <summary>
    /// Puts the icon back to its starting state. It stops the pulse, kills any scale tweens still
    /// running on the icon transform so none can overwrite the new value, and sets scale 0.5 as the
    /// starting point for the next scale-in.
    /// </summary>
    public void ResetAll() {
        if (_showPulseEffectCoroutine != null) {
            StopCoroutine(_showPulseEffectCoroutine);
        }
        _boostIcon.transform.DOKill();
        _boostIcon.transform.localScale = Vector3.one * 0.5f;
    }

    public void ShowAppearing(int boostId) {
        ResetAll();
        SetBoostIcon(boostId);
        gameObject.SetActive(true);
        ShowSplashEffect();

        _boostIcon.transform.DOScale(1f, 0.4f).SetEase(Ease.OutBack, 1f).OnComplete(() => {
            // The panel may have been hidden during the 0.4-second tween, and Unity cannot start a
            // coroutine on an inactive object.
            if (gameObject.activeInHierarchy) {
                _showPulseEffectCoroutine = StartCoroutine(ShowPulseEffectEnumerator());
            }
        });
    }

    private System.Collections.IEnumerator ShowPulseEffectEnumerator() {
        while (true) {
            // Unity's overloaded equality makes this true once the component is destroyed, which
            // ends the loop.
            if (this == null) { yield break; }
            // Each cycle spends 0.2 s growing to 1.1 and 0.2 s shrinking back to 1, then rests for
            // the remainder of the cached 1.5-second wait.
            _boostIcon.transform.DOScale(1.1f, 0.2f).OnComplete(() => {
                _boostIcon.transform.DOScale(1f,0.2f);
            });
            yield return _waitForSeconds1;
        }
    }

    private void ShowSplashEffect() {
        _animator.Play("Play");
    }

    private void SetBoostIcon(int boostId) {
        var boostIcon = Resources.Load<Sprite>("Pictures/Boosts/boost_" + boostId);
        _boostIcon.overrideSprite = boostIcon;
        var aspectController = _boostIcon.GetComponent<ImageAspectController>();
        aspectController.Setup();
    }

    protected override void ButtonClickHandler() {
        // Deactivating the object also stops the running pulse coroutine.
        gameObject.SetActive(false);
    }

    protected override string ButtonText {
        get { return Localization.Instance.locale.progressPanel.apply; }
    }

    public Button Button {
        get { return _button; }
    }
}
