/*
 * Shows a localized title and description and calls back when closed. The callback comes from
 * options[0] in Load and runs after base.Close, whether the close comes from the button or from
 * other code.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeysWindow : WindowController
{
    [SerializeField] private TMPro.TMP_Text _tmpTitle;
    [SerializeField] private TMPro.TMP_Text _tmpDescription;
    [SerializeField] private Button _closeButton;

    System.Action _closeCallback;

    public override void Load(object[] options)
    {
        base.Load(options);

        // options[0] must be an Action or null; null just means no callback runs on close.
        _closeCallback = (System.Action) options[0];

        _closeButton.onClick.AddListener(Close);
        SetLocales();
    }

    private void SetLocales()
    {
        _tmpTitle.text = Localization.Instance.locale.windows.firstwin.keyswindow.title;
        _tmpDescription.text = Localization.Instance.locale.windows.firstwin.keyswindow.description;
    }

    /// <summary>
    /// Overrides Close itself rather than OnClose, so the callback follows every Close call made on
    /// this window.
    /// </summary>
    public override void Close()
    {
        base.Close();
        _closeCallback?.Invoke();
    }
}
