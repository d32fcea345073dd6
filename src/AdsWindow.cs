/*
 * Offers the player a rewarded video ad. Watching starts the ad with HandleShowResult as its
 * result callback and closes this window at once. A finished ad opens the ads drop window 0.7
 * seconds later, while skipped or failed ads are only logged. Each outcome is written to the ad
 * log table and the analytics helpers, and closing without watching also bumps the user's
 * window-open counter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Advertisements;

public class AdsWindow : WindowController
{
    [SerializeField] private TMP_Text _tmpTitle;
    [SerializeField] private TMP_Text _tmpDescription;
    [SerializeField] private Text _lookAdsButtonText;
    [SerializeField] private Button _closeBtn;
    [SerializeField] private Button _lookAdsButton;

    public override void Load(object[] options)
    {
        base.Load(options);
        _closeBtn.onClick.AddListener(ClosewithLogs);
        _lookAdsButton.onClick.AddListener(ShowAdvertisment);
        SetLocales();
    }

    private void SetLocales()
    {
        _tmpTitle.text = Localization.Instance.locale.windows.ads.title;
        _tmpDescription.text = Localization.Instance.locale.windows.ads.description;
        _lookAdsButtonText.text = Localization.Instance.locale.windows.ads.watchBtn;
    }

    private void OnDestroy()
    {        
        _closeBtn.onClick.RemoveAllListeners();
        _lookAdsButton.onClick.RemoveAllListeners();
    }

    private void ShowAdvertisment()
    {
        ShowOptions oprion = new ShowOptions();
        oprion.resultCallback = HandleShowResult;
        Advertisement.Show(SettingsLibrary.Instance.client.unityAds.placementId, oprion);
        LogManager.Instance.Table.AddAdvertisment(UserAdsData.Status.start_watch);
        Close();
        FacebookEventManager.LogAdsOpen();
        AppsFlyerHelper.LogAdsOpen();
    }

    private void HandleShowResult(ShowResult result)
    {
        
        if (result == ShowResult.Finished)
        {
            LogManager.Instance.Table.AddAdvertisment(UserAdsData.Status.end_watch);
            // The delay coroutine is hosted on MainBehavior.Instance, not on this window, on which
            // Close was already called when the ad started.
            MainBehavior.Instance.StartCoroutine(ShowAdsRewardWindow());
        }
        else if (result == ShowResult.Skipped)
        {
            LogManager.Instance.Table.AddAdvertisment(UserAdsData.Status.end_watch_skipped);
            Debug.LogWarning ("Video was skipped - Do NOT reward the player");
        }
        else if (result == ShowResult.Failed)
        {
            LogManager.Instance.Table.AddAdvertisment(UserAdsData.Status.end_watch_failed);
            Debug.LogError ("Video failed to show");
        }

        // Every result, rewarded or not, is reported to both analytics helpers by its enum name.
        var paramValue = result.ToString();
        FacebookEventManager.LogAdsView(paramValue);
        AppsFlyerHelper.LogAdsView(paramValue);
    }
    
    private IEnumerator ShowAdsRewardWindow()
    {
        yield return new WaitForSeconds(0.7f);
        WindowsManager.Instance.ShowAdsDropWindow();
    }

    private void ClosewithLogs()
    {
        // Counted only on this close path; closing after starting the ad leaves the counter
        // unchanged.
        UserData.Instance.ads.WindowOpensCounter++;
        LogManager.Instance.Table.AddAdvertisment(UserAdsData.Status.closed);
        Close();
    }
}
