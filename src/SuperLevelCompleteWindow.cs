using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when the super level is won. The crystals are credited by LevelRoundFlow before it opens,
/// so this window only shows the count. options: [0] LevelResultStruct (not read), [1] Action run once the
/// window has closed, [2] int crystal count.
/// </summary>
public class SuperLevelCompleteWindow : WindowController
{
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Text _crystalCount;
    [SerializeField] private Button _okBtn;

    private Action _callback;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _callback = (Action)options[1];
        int crystalCount = (int)options[2];

        _title.text = Localization.Instance.locale.windows.levelWin.title;
        _crystalCount.text = crystalCount.ToString();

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
