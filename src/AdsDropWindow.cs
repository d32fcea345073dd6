/*
 * Shows the reward screen that follows a finished ad and hands out the drop list set in the client
 * settings. The first Close, from either the close or the get-rewards button, keeps the window
 * open. It applies the drop to user data, spawns the reward tiles and swaps the body panel for the
 * completion panel. The completion button then starts the tile fly-out. Its end callback saves
 * user data, refreshes the location's ads button and fades into a second Close that really closes
 * the window.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class AdsDropWindow : WindowController
{
    [SerializeField] private TMP_Text _tmpTitle;
    [SerializeField] private TMP_Text _tmpDescription;
    [SerializeField] private TMP_Text _tmpRewardCount;
    [SerializeField] private Text _getRewardsButtonText;
    [SerializeField] private Button _closeBtn;
    [SerializeField] private Button _getRewardsButton;
    [SerializeField] private TMP_Text _completeTitle;
    [SerializeField] private HorizontalLayoutGroup _dropLayoutGroup;
    [SerializeField] private Button _completeButton;
    [SerializeField] private CanvasGroup _completeCanvasGroup;
    [SerializeField] private CanvasGroup _bodyCanvasGroup;

    private VisualizeDrop _vDrop;
    private List<DropData> _drop;
    private Action _onClose;
    private bool _isRewardGiven;
    
    private void OnDestroy()
    {
        _closeBtn.onClick.RemoveAllListeners();
        _getRewardsButton.onClick.RemoveAllListeners();
        _completeButton.onClick.RemoveAllListeners();
    }

    public override void Load(object[] options)
    {
        base.Load(options);

        _onClose = (Action) options[0];
        _vDrop = new VisualizeDrop();
        // Works on a copy of the configured drop list; SetLocales reads its first entry, so an
        // empty list throws there.
        _drop = new List<DropData>(SettingsLibrary.Instance.client.unityAds.drop);
        
        _closeBtn.onClick.AddListener(Close);
        _getRewardsButton.onClick.AddListener(Close);
        _completeButton.onClick.AddListener(OnCompleteDrop);
        SetLocales();
    }

    private void SetLocales()
    {
        _tmpTitle.text = Localization.Instance.locale.windows.ads.title;
        _completeTitle.text = Localization.Instance.locale.windows.birdSpecialOffer.completeTitle;
        _tmpRewardCount.text = _drop[0].GetCurrencyCount(2).ToString();
        _tmpDescription.text = Localization.Instance.locale.windows.ads.thanksForWatching;
        _getRewardsButtonText.text = Localization.Instance.locale.windows.ads.getRewardButton;
    }
    
    private void GiveDrop()
    {
        _vDrop.Load(_dropLayoutGroup, _drop,  OnDropEnd);
        // Passing false credits UserData without saving; OnDropEnd saves once the fly-out has
        // finished.
        _vDrop.SaveDrop(false);
        _vDrop.StartDrop();
        ShowCompleteDrop();
    }

    private void OnDropEnd()
    {
        _completeCanvasGroup.DOFade(0, 1.0f).OnComplete(Close);

        UserData.Instance.ads.UpdateAdsData();
        UserData.Instance.Save();
        UpdateLocation();
    }

    private void ShowCompleteDrop()
    {
        Main.SetCloseOnBackKeyState(true);
        _bodyCanvasGroup.DOFade(0, 1.0f);
        _completeCanvasGroup.gameObject.SetActive(true);
        _completeCanvasGroup.DOFade(1, 1.5f);
    }

    private void OnCompleteDrop()
    {
        if (_vDrop != null)
        {
            // Removing the listener first means repeated taps start the fly-out only once.
            _completeButton.onClick.RemoveAllListeners();
            _vDrop.DropEnd();
        }
    }

    private void UpdateLocation()
    {
        LocationUI point = FindObjectOfType<LocationUI>();
        if (point != null)
        {
            point.ValidateShowAdsButtonActivity();
        }
    }
    
    /// <summary>
    /// Close runs twice per window: the first call gives the reward and keeps the window open, and
    /// the second, from OnDropEnd's fade, closes it and turns back-key closing off again. Button
    /// listeners are removed on each call, so those buttons cannot trigger it again.
    /// </summary>
    public override void Close()
    {
        _closeBtn.onClick.RemoveAllListeners();
        _getRewardsButton.onClick.RemoveAllListeners();
        if (!_isRewardGiven)
        {
            GiveDrop();
            _isRewardGiven = true;
        }
        else
        {
            base.Close();
            Main.SetCloseOnBackKeyState(false);
        }
    }
}
