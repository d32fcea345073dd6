using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Renames one pet, like RenameWindow does for the player. The field is prefilled with the pet's
/// name; Apply stores a non-empty name and closes. options: [0] int pet id, [1] Action run once the
/// window has closed. OnEnd is raised after that callback, whichever way the window closed. The
/// close is logged to the petRename table (apply or close, with the seconds the window was open).
/// </summary>
public class PetRenameWindow : WindowController
{
    [SerializeField] private InputField _name;
    [SerializeField] private Button _cancelButton;
    [SerializeField] private Button _applyButton;
    [SerializeField] private TMP_Text _title;

    /// <summary>
    /// Raised when any pet rename window has closed (the forced rename of a new pet waits on it).
    /// </summary>
    public static event Action OnEnd;

    private int _petId;
    private Action _onClose;
    private int _openTime;
    private bool _applied;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _petId = (int)options[0];
        _onClose = (Action)options[1];
        _openTime = ZalmeNex.PFExtension.GetTimestamp();

        _title.text = Localization.Instance.locale.windows.petRename.title;
        _applyButton.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.petRename.applyBtn;
        _name.text = UserData.Instance.pets.GetName(_petId);

        _cancelButton.onClick.AddListener(Close);
        _applyButton.onClick.AddListener(Apply);
    }

    private void Apply()
    {
        string newName = _name.text == null ? string.Empty : _name.text.Trim();
        if (newName.Length > 0)
        {
            UserData.Instance.pets.SetName(_petId, newName);
            _applied = true;
        }

        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();

        LogManager.Instance.Table.AddRenameWindow(_applied ? LogTable.ActionLogTable.ActionLogTableStatus.apply : LogTable.ActionLogTable.ActionLogTableStatus.close,
            ZalmeNex.PFExtension.GetTimestamp() - _openTime);

        if (_onClose != null)
            _onClose();

        if (OnEnd != null)
            OnEnd();
    }
}
