/*
 * Shows an event level's rewards through VisualizeDrop, which saves and animates them. Load
 * unpacks the drop array and a callback, sets EventUI's waitForDrop flag and starts the drop; the
 * OK button ends it, and OnDestroy clears the flag and runs the callback.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EventLevelDropWindow : WindowController {
    [SerializeField]
    private TMPro.TMP_Text _completeTitle;

    [SerializeField]
    private Button _okButton;

    [SerializeField]
    private CanvasGroup _itemsGroup;

    [SerializeField]
    private HorizontalLayoutGroup _layoutGroup;

    private System.Action _callback;

    private VisualizeDrop _vDrop;

    private DropData[] _drop;

    public override void Load(object[] options) {
        base.Load();
        // options[0] must hold the DropData array and options[1] the callback; a null callback is
        // tolerated because OnDestroy invokes it null-conditionally.
        _drop = (DropData[]) options[0];
        _callback = (System.Action) options[1];

        _completeTitle.text = Localization.Instance.locale.windows.daily.completeTitle;
        _okButton.onClick.AddListener(OnOkClick);

        _itemsGroup.alpha = 0;

        _vDrop = new VisualizeDrop();
        // Close is handed to VisualizeDrop here.
        _vDrop.Load(_layoutGroup, _drop.ToList(), Close, null, null);
        _vDrop.SaveDrop(true);
        
        var evData = ActiveEventData.Instance.CurrentEvent;
        var eventUi = FindObjectOfType<EventUI>();
        eventUi.waitForDrop = true;
        UserData.Instance.events.MoveOnEvent(ActiveEventData.Instance.CurrentEvent);

        _vDrop.StartDrop(0.3f, true, false, null);
        
        InputUtility.UnlockSpecialInput();
    }

    public override void Show() {
        base.Show();

        _itemsGroup.DOFade(1, 1f);
    }

    private void OnOkClick() {
        // Listeners are removed first so repeated taps cannot call DropEnd more than once.
        _okButton.onClick.RemoveAllListeners();
        _vDrop.DropEnd(true);
    }

    public override void Close() {
        base.Close();
        Main.SetCloseOnBackKeyState(false);
    }

    /// <summary>
    /// Cleanup sits in OnDestroy rather than Close, so the flag reset and the callback happen only
    /// when the object is destroyed.
    /// </summary>
    private void OnDestroy() {
        var eventUi = FindObjectOfType<EventUI>();
        eventUi.waitForDrop = false;
        _callback?.Invoke();
        InputUtility.UnlockSpecialLeanTouch();
        InputUtility.UnlockSpecialUi();
    }
}
