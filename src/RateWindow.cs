/*
 * Rating prompt that fills stars as they are tapped and enables the rate button once any star is
 * set. The rate and cancel buttons both close the window and then invoke the callback from
 * options[0]. Rate opens the store page for five stars; for fewer it records a low rating and, per
 * a settings flag, goes through an internet check or to the store page.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Garmerel;

public class RateWindow : WindowController
{
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private Text _description;
    [SerializeField]
    private Button _cancelBtn;
    [SerializeField]
    protected Button _rateBtn;
    [SerializeField]
    private Button[] _starButtons;

    private Action _callback;
    protected int _starsSetted;
    public override void Load(params object[] options)
    {
        base.Load();
        _callback = (Action)options[0];
        _title.text = Localization.Instance.locale.windows.rate.title;
        _description.text = Localization.Instance.locale.windows.rate.description;
        _rateBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.rate.rateBtn;
        // Cancel clears the low-rating flag before closing and calling back.
        _cancelBtn.onClick.AddListener(() =>
        {
            UserData.Instance.rate.CloseWithLowRating = false;
            Close();
            _callback?.Invoke();
        });
        _rateBtn.onClick.AddListener(() =>
        {
            Rate();
            Close();
            _callback?.Invoke();
        });

        for (var i = 0; i < _starButtons.Length; i++)
        {
            // A per-iteration copy, so each listener passes its own 1-based star count.
            var index = i + 1;
            _starButtons[i].onClick.AddListener(() =>
            {
                MarkStars(index);
            });
        }
        UpdateButton();
    }
    public override void Show()
    {
        base.Show();
        ShowAnimForElement(_rateBtn.gameObject, 0.3f);
        ShowAnimForElement(_cancelBtn.gameObject, 0.35f);
    }
    protected virtual void UpdateButton()
    {
        _rateBtn.interactable = _starsSetted > 0;
    }
    private void MarkStars(int count)
    {
        for (var i = 0; i < _starButtons.Length; i++)
        {
            // Raising the count staggers left to right at 0.05 s per star. Lowering it staggers
            // from the right: with 5 stars, star 0 waits 0.25 s and star 4 waits 0.05 s.
            _starButtons[i].transform.Find("full").GetComponent<Image>().DOFade(i < count ? 1 : 0, 0.8f).SetDelay(count > _starsSetted ? i * 0.05f : (_starButtons.Length - i) * 0.05f);
        }
        _starsSetted = count;
        // The cat image on the fifth star shows only at five stars.
        _starButtons[4].transform.Find("likeCat").GetComponent<Image>().DOFade(_starsSetted == 5 ? 1 : 0, 0.5f);
        UpdateButton();
    }

    /// <summary>
    /// With the settings flag set, a low rating passes the support web view opener and a
    /// no-internet alert action to CheckInternet; without it, the store page opens.
    /// </summary>
    protected virtual void Rate()
    {
        if (_starsSetted == 5)
        {
            UserData.Instance.rate.Rated5Stars = true;
            Garmerel.Native.Crossplatform.Store.OpenAppPage();
        }
        else
        {
            UserData.Instance.rate.CloseWithLowRating = true;
            if (SettingsLibrary.Instance.client.rate.isFake)
            {
                Action action = () =>
                {
                    WindowsManager.Instance.ShowAlertNoInternetWindow();
                };
                Garmerel.Native.Crossplatform.DeviceInfo.CheckInternet(PFSupportHelper.OpenSupportWebView, action);
            }
            else
            {
                Garmerel.Native.Crossplatform.Store.OpenAppPage();
            }
        }
    }
}
