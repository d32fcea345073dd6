/*
 * Invites the player to play: the close button just closes, while Play closes the window and opens
 * the level start window for the current level.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LetsPlayWindow : WindowController {
    [SerializeField]
    private Button _closeBtn;

    [SerializeField]
    private TMPro.TMP_Text _title;

    [SerializeField]
    private Text _description;

    [SerializeField]
    private Button _playBtn;

    public override void Load(object[] options) {
        base.Load();

        _closeBtn.onClick.AddListener(Close);
        _playBtn.onClick.AddListener(OnPlayClick);
        _title.text = Localization.Instance.locale.windows.letsPlay.title;
        _description.text = Localization.Instance.locale.windows.letsPlay.description;
        _playBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.letsPlay.playBtn;
    }

    /// <summary>
    /// The level id is read from UserData's level progress at click time, not when the window was
    /// loaded.
    /// </summary>
    private void OnPlayClick() {
        Close();
        WindowsManager.Instance.ShowLevelStartWindow(UserData.Instance.levelProgress.GetCurrentLevel().id, null, false);
    }

    protected override void OnClose() {
        base.OnClose();
    }
}
