using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start window of the super level. It shows the turns collected for it; Play starts the event's
/// level with those turns (LevelData reads them from the event). options[0] is the close callback,
/// which runs only when the player does not play, as in LevelStartWindow.
/// </summary>
public class SuperLevelStartWindow : WindowController
{
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Text _description;
    [SerializeField] private Text _turns;
    [SerializeField] private Button _startBtn;
    [SerializeField] private Button _cancelBtn;

    private Action _onCloseCallback;
    private bool _playConfirmed;

    public override void Load(params object[] options)
    {
        base.Load(options);

        _onCloseCallback = (Action)options[0];

        _title.text = Localization.Instance.locale.windows.superLevel.title;
        _description.text = Localization.Instance.locale.windows.superLevel.description;
        _turns.text = Localization.Instance.locale.windows.superLevel.youHave + " " + UserData.Instance.events.SuperLevelEvent.MoveCount;

        _startBtn.onClick.AddListener(StartPlay);
        _cancelBtn.onClick.AddListener(Close);
    }

    public override void Show()
    {
        base.Show();

        ShowAnimForElement(_startBtn.gameObject, 0.3f);
        ShowAnimForElement(_cancelBtn.gameObject, 0.4f);
    }

    private void StartPlay()
    {
        LevelLibItem level = GetSuperLevel();
        if (level == null)
        {
            Close();
            return;
        }

        _startBtn.interactable = false;
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());
        LevelScreen.levelId = level.id;
        LevelScreen.startBoosts = new List<BoostLibItem>();
        _playConfirmed = true;
        Close();
    }

    /// <summary>
    /// The event's level at its current order; the first one when the order is out of range.
    /// </summary>
    private LevelLibItem GetSuperLevel()
    {
        EventLibItem eventItem = UserData.Instance.events.SuperLevelEvent.EventItem;
        if (eventItem == null || eventItem.levels == null || eventItem.levels.Count == 0)
            return null;

        int order = UserData.Instance.events.CurrentOrder(UserData.Instance.events.SuperLevelEvent);
        if (order < 0 || order >= eventItem.levels.Count)
            order = 0;

        return LevelLibrary.Instance.GetItem(eventItem.levels[order].level);
    }

    protected override void OnClose()
    {
        base.OnClose();

        if (_playConfirmed)
        {
            SceneLoader.LoadLevel();
        }
        else if (_onCloseCallback != null)
        {
            _onCloseCallback();
        }
    }
}
