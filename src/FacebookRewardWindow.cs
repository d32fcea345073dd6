/*
 * Shows the login reward from ViralityManager as an animated drop, hiding the current screen UI
 * while it plays and restoring it or keeping it hidden on close. Load marks the rewards as
 * received and saves the drop before Show starts the animation. The window closes when the drop
 * animation ends, or straight from the OK button when no screen UI was found.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class FacebookRewardWindow : WindowController
{
    [SerializeField] private Text _description;
    [SerializeField] private Button _okButton;
    [SerializeField] private GameObject _dropsContainer;

    private Action _callback;
    private VisualizeDrop _vDrop;
    private ICanShowMoneyPanel _ui;
    private bool _showUIAfterComplete = true;

    public FacebookRewardWindow() { }

    public override void Load(params object[] options)
    {
        base.Load();

        // Both options are optional: a callback run on Close, and whether to show the UI again
        // afterwards, which defaults to true.
        if (options.Length > 0)
            _callback = (Action)options[0];

        if (options.Length > 1)
            _showUIAfterComplete = (bool)options[1];

        _description.text = Localization.Instance.locale.windows.facebookreward.description;

        // When no LocationUI is present this falls back to a LevelScreen, which may also be absent
        // and leave _ui null.
        _ui = FindObjectOfType<LocationUI>() as ICanShowMoneyPanel;

        if (_ui is LocationUI)
        {
            (_ui as LocationUI).HideUI(true, true, true, true, true);
        }
        else
        {
            _ui = FindObjectOfType<LevelScreen>();
        }

        _vDrop = new VisualizeDrop();
        _vDrop.Load(GetComponentInChildren<HorizontalLayoutGroup>(), ViralityManager.Instance.LoginRewardDrop, OnDropAnimationEnd, _dropsContainer);
        ViralityManager.Instance.MarkRewardsAsReceived();
        _vDrop.SaveDrop();

        _okButton.onClick.AddListener(OnOkClick);
        // The description starts fully transparent so that Show can fade it in over one second.
        var color = _description.color;
        color.a = 0;
        _description.color = color;
    }

    public override void Show()
    {
        base.Show();
        _description.DOFade(1, 1);
        _vDrop.StartDrop();
    }

    private void OnOkClick()
    {
        if (_ui != null)
        {
            _ui.ShowHardMoneyPanel(-73);
            _vDrop.DropEnd();
        }
        else
        {
            OnDropAnimationEnd();
        }
        // Disabling the button keeps a second click from repeating the money panel and drop end.
        _okButton.interactable = false;
    }

    void OnDropAnimationEnd()
    {
        Close();
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        // Closing waits for the one-second fade-out of the description before onAnimateComplete is
        // invoked.
        _description.DOFade(0, 1).OnComplete(() => onAnimateComplete.Invoke());
    }

    public override void Close()
    {
        base.Close();
        if (_callback != null)
            _callback.Invoke();

        if (_ui is LocationUI)
        {
            if (_showUIAfterComplete)
                (_ui as LocationUI).ShowUI();
            else
                (_ui as LocationUI).HideUI(true, true, true, true, true);
        }
        else if (_ui != null)
        {
            if (_showUIAfterComplete)
                (_ui as LevelScreen).ShowUI(false);
            else
            {
                (_ui as LevelScreen).HideUI();
                (_ui as LevelScreen).HideHardMoneyPanel();
            }
        }
    }
}
