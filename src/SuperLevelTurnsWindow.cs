using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-level banner shown after a won level while the super-level event runs: it reports the turns
/// collected for the super level and closes itself after a timeout, like MoneyBoxTurnsWindow.
/// options[0] is the Action run once the window has closed.
/// </summary>
public class SuperLevelTurnsWindow : WindowController
{
    private const float CLOSE_TIMEOUT = 3f;

    [SerializeField] private TMP_Text _title;
    [SerializeField] private Text _count;

    private Action _onCloseCallback;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _onCloseCallback = (Action)options[0];

        _title.text = Localization.Instance.locale.windows.superLevel.turnsCollected;
        _count.text = UserData.Instance.events.SuperLevelEvent.MoveCount.ToString();
    }

    private void Start()
    {
        StartCoroutine(CloseTimeout());
    }

    private IEnumerator CloseTimeout()
    {
        yield return new WaitForSeconds(CLOSE_TIMEOUT);
        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();

        if (_onCloseCallback != null)
            _onCloseCallback();
    }
}
