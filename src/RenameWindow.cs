/*
 * Rename dialog that pre-fills the current user name, saves the entered text on apply, and hides
 * the location UI while it is open.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RenameWindow : WindowController
{
    [SerializeField]
    private InputField _name;
    [SerializeField]
    private Button _cancelButton;
    [SerializeField]
    private Button _applyButton;
    [SerializeField]
    private TMP_Text _title;

    public override void Load(params object[] options)
    {
        base.Load(options);
        _title.text = Localization.Instance.locale.windows.rename.title;
        _name.text = UserData.Instance.UserName;
        _cancelButton.onClick.AddListener(Close);
        // The text is passed to SetNewName without any check here before the window closes.
        _applyButton.onClick.AddListener(() =>
        {
            UserData.Instance.SetNewName(_name.text);
            Close();
        });
        FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
    }
}
