using System;
using System.Collections;
using DG.Tweening;
using QuickPool;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Speech bubble over a pet, taken from the pool "PetTextBubblePanel". It follows the pet's
/// transform, hides itself after the settings' petBubbleActiveTime, and Hide gives it back to the
/// pool. onClose runs once per Load, when the bubble hides.
/// </summary>
public class PetTextBubblePanel : MonoBehaviour
{
    [SerializeField] private Text _text;

    private PlaceUIElementAtWorldPosition _positioner;
    private PetController _pet;
    private Action _onClose;
    private Coroutine _hideCoroutine;
    private bool _isShown;

    public void Load(string text, PetController pet, Action onClose)
    {
        _pet = pet;
        _onClose = onClose;
        _text.text = text;

        // Pool objects are not under the canvas; the bubble is UI, so it is moved there.
        Canvas canvas = WindowsManager.Instance.GetCurrentCanvas();
        if (canvas != null)
            transform.SetParent(canvas.transform, false);

        _positioner = GetComponent<PlaceUIElementAtWorldPosition>();
        if (_positioner != null)
        {
            _positioner.targetTransform = pet != null ? pet.transform : null;
            _positioner.SetPosition();
        }
    }

    public void Show()
    {
        _isShown = true;
        gameObject.SetActive(true);
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);

        if (_hideCoroutine != null)
            StopCoroutine(_hideCoroutine);
        _hideCoroutine = StartCoroutine(HideEnumerator(SettingsLibrary.Instance.client.petBubbleActiveTime));
    }

    private IEnumerator HideEnumerator(float delay)
    {
        yield return new WaitForSeconds(delay);
        _hideCoroutine = null;
        Hide();
    }

    /// <summary>
    /// Safe to call more than once: only the first call after Show despawns and reports.
    /// </summary>
    public void Hide()
    {
        if (!_isShown)
            return;
        _isShown = false;

        if (_hideCoroutine != null)
        {
            StopCoroutine(_hideCoroutine);
            _hideCoroutine = null;
        }
        transform.DOKill();
        _pet = null;
        if (_positioner != null)
            _positioner.targetTransform = null;

        gameObject.Despawn();

        Action onClose = _onClose;
        _onClose = null;
        if (onClose != null)
            onClose();
    }

    private void Update()
    {
        // The pet may be disabled or destroyed while it speaks; the bubble goes with it.
        if (_isShown && (_pet == null || !_pet.gameObject.activeInHierarchy))
        {
            Hide();
            return;
        }

        if (_positioner != null)
            _positioner.SetPosition();
    }
}
