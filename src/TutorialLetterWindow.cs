using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial message with a title, a text and one button that closes it, like AlertWindow.
/// options: [0] string title, [1] string description, [2] Action run once the window has closed.
/// </summary>
public class TutorialLetterWindow : WindowController
{
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Text _description;
    [SerializeField] private Button _okBtn;

    private Action _callback;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _title.text = (string)options[0];
        _description.text = (string)options[1];
        _callback = (Action)options[2];

        _okBtn.onClick.AddListener(Close);
    }

    public override void Show()
    {
        base.Show();

        ShowAnimForElement(_okBtn.gameObject, 0.3f);
    }

    protected override void OnClose()
    {
        base.OnClose();

        if (_callback != null)
            _callback();
    }
}
