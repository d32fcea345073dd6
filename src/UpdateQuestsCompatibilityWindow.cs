using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the player that the quests were converted for the new version. One button closes it.
/// options[0] is the Action run once the window has closed.
/// </summary>
public class UpdateQuestsCompatibilityWindow : WindowController
{
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Text _about;
    [SerializeField] private Button _button;

    private Action _callback;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _callback = (Action)options[0];

        _title.text = Localization.Instance.locale.windows.updateQuestsCompatibility.title;
        _about.text = Localization.Instance.locale.windows.updateQuestsCompatibility.about;
        _button.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.updateQuestsCompatibility.btn;

        _button.onClick.AddListener(Close);
    }

    public override void Show()
    {
        base.Show();

        ShowAnimForElement(_button.gameObject, 0.3f);
    }

    protected override void OnClose()
    {
        base.OnClose();

        if (_callback != null)
            _callback();
    }
}
