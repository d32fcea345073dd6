/*
 * Shows an alert with a title, a description and one OK button, and runs an optional callback when
 * the window closes. Load reads the texts and the callback from the options array by position and
 * wires the button to Close; Show first resets the title and the button's parent to transparent
 * and double size, then plays a pop-in on both.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlertWindow : WindowController
{
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private Text _description;
    [SerializeField]
    private Button _okBtn;

    private Action _callback;

    /// <summary>
    /// Expects options[0] and options[1] as strings and options[2] as an Action or null; a value of
    /// another type throws on the cast.
    /// </summary>
    public override void Load(object[] options)
    {
        base.Load();

        _title.text = (string) options[0];
        _description.text = (string) options[1];
        _callback = (Action) options[2];
        _okBtn.onClick.AddListener(delegate
        {
            Close();
        });
    }

    /// <summary>
    /// Sets the starting pose for Show's tweens: transparent and scaled to 2, so the sequence can
    /// shrink them into place.
    /// </summary>
    private void InitAnimation()
    {
        _title.alpha = 0;
        _title.transform.localScale = new Vector3(2f, 2f, 2f);
        _okBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _okBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
    }

    public override void Show()
    {
        InitAnimation();

        base.Show();
        // Timeline in seconds from the start: fade in and shrink to 0.9 from 0.2 to 0.4, overshoot
        // to 1.05 until 0.55, dip to 0.95 until 0.7 and rest at 1 at 0.8; the title and the button
        // group share this timeline.
        var sequence = DOTween.Sequence();

        var tempShowTime = 0.2f;

        sequence.Insert(tempShowTime, _title.DOFade(1f, 0.2f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime, _title.transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime + 0.2f, _title.transform.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime + 0.35f, _title.transform.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime + 0.5f, _title.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime, _okBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime, _okBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime + 0.2f, _okBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime + 0.35f, _okBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear));
        sequence.Insert(tempShowTime + 0.5f, _okBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear));
    }

    public override void Close()
    {
        // The callback runs only after base.Close has returned.
        base.Close();

        if(_callback != null)
        {
            _callback();
        }
    }
}
