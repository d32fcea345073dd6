/*
 * Shows a level's boost reward with a button that closes the window. Load reads the level and a
 * close callback, builds the drop visualization from the level's boost drop data, and sets the
 * localized texts. If the level or its drop data is missing, Load returns early and Show then
 * closes the window at once. The callback runs 0.3 s after closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoostDropWindow : WindowController
{
    [SerializeField] private Button _getButton;
    [SerializeField] private TMP_Text _title;

    [SerializeField] private Text _getText;
    [SerializeField] private Text _additionalText;
    [SerializeField] private HorizontalLayoutGroup _boostDropGroup;
    [SerializeField] private DropItem _boostDropItem;
    private Action _onCloseCallback;

    private LevelLibItem _levelLib;
    private DropData _boostDropData;
    private VisualizeDrop _vDrop;

    public override void Load(object[] options)
    {

        _levelLib = (LevelLibItem)options[0];
        _onCloseCallback = (Action)options[1];

        // The early returns skip base.Load, the button listener and the texts, and leave
        // _boostDropData null, which Show checks.
        if (_levelLib == null)
        {
            return;
        }

        _boostDropData = _levelLib.GetBoostDropData();
        if (_boostDropData == null)
        {
            return;
        }

        _vDrop = new VisualizeDrop();
        _vDrop.Load(_boostDropGroup, _boostDropData, null, null, _boostDropItem);
        // Starts the reward drop animation after a 0.3 s delay.
        _vDrop.StartDrop(0.3f, true, false);

        base.Load();

        _getButton.onClick.AddListener(Close);

        _title.text = Localization.Instance.locale.windows.boostDrop.title;
        _additionalText.text = Localization.Instance.locale.windows.boostDrop.about;
        _getText.text = Localization.Instance.locale.windows.boostDrop.get;
    }

    public override void Show()
    {
        base.Show();

        ShowAnimForElement(_getButton.gameObject, 0.3f);

        if (_boostDropData == null)
        {
            Close();
            return;
        }
    }

    private void OnGetClick()
    {
        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();
        // The coroutine runs on MainBehavior, so it does not depend on this window's object
        // staying active after closing.
        MainBehavior.Instance.StartCoroutine(AfterClose());
    }

    private IEnumerator AfterClose()
    {
        yield return new WaitForSeconds(0.3f);

        if (_onCloseCallback != null)
            _onCloseCallback();
    }
}
