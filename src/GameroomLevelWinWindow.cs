/*
 * Extends the level-win window with a Facebook share button that is hidden unless the user is
 * logged in. Pressing it removes the ok and share listeners until the feed post finishes. A failed
 * post restores them; a successful post completes the drop and logs a level-complete publish
 * event.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameroomLevelWinWindow : MobileLevelWinWindow
{
    private readonly string serverPath = "https://static.game-assets.example/pets/";
    public override void Load(object[] options)
    {
        base.Load(options);
        // When the user is not logged in, the share button is hidden and its listeners are cleared
        // before OnShareBtnClick is added back.
        if(!FacebookManager.Instance.IsLoggedIn){
            _shareButton.gameObject.SetActive(false);
            _shareButton.onClick.RemoveAllListeners();
        }
        _shareButton.onClick.AddListener(OnShareBtnClick);
    }
    

    protected override void OnClose()
    {
        base.OnClose();
    }

    private void OnShareBtnClick()
    {
        // Removing both listeners while the feed post is pending stops a second share and stops
        // the window being completed before the result arrives.
        _okBtn.onClick.RemoveAllListeners();
        _shareButton.onClick.RemoveAllListeners();
        FacebookManager.Instance.Feed(Localization.Instance.locale.windows.levelWin.shareMessage,
            "https://apps.facebook.com/YOUR_APP_ID",
            serverPath + SettingsLibrary.Instance.client.fbShareImage,
            OnShareSuccess, OnShareFail, null);
    }

    private void OnShareFail()
    {
        // Re-attaches both handlers so the player can retry the share or finish with ok.
        _shareButton.onClick.AddListener(OnShareBtnClick);
        _okBtn.onClick.AddListener(OnCompleteDrop);
    }

    private void OnShareSuccess()
    {
        OnCompleteDrop();

        // The event logs one below the current level order; for example, order 12 logs level 11.
        var level = UserData.Instance.levelProgress.GetCurrentLevelOrder() - 1;
        FacebookEventManager.LogLevelCompletePublish(level);
        AppsFlyerHelper.LogLevelCompletePublish(level);
    }
}
