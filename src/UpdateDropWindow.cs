using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gift for updating the game: shows the settings' updateDrop and grants it when the button is
/// pressed, the same way AutoQuestsCompensationWindow grants its compensation. The drop visual
/// closes the window when it ends. options[0] is the Action run once the window has closed.
/// </summary>
public class UpdateDropWindow : WindowController
{
    [SerializeField] private HorizontalLayoutGroup _layoutGroup;
    [SerializeField] private Button _button;

    private Action _callback;
    private VisualizeDrop _vDrop;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _callback = (Action)options[0];

        var drops = new List<DropData>();
        if (SettingsLibrary.Instance.client.updateDrop != null)
            drops.AddRange(SettingsLibrary.Instance.client.updateDrop);

        _vDrop = new VisualizeDrop();
        _vDrop.Load(_layoutGroup, drops, Close);
        _vDrop.StartDrop(0.3f);

        _button.onClick.AddListener(DropEnd);
    }

    private void DropEnd()
    {
        // Removed first, so repeated taps cannot grant the drop twice.
        _button.onClick.RemoveAllListeners();
        _vDrop.SaveDrop(true);
        _vDrop.DropEnd(true);
    }

    protected override void OnClose()
    {
        base.OnClose();

        if (_callback != null)
            _callback();
    }
}
