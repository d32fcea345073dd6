/*
 * Shows a window that refills lives for hard currency, counts down to the next free life, and can
 * offer a Facebook invite that grants one life. Load reads the close callback, wires the buttons
 * and localized text, and subscribes to lives changes. Show animates the elements in and starts
 * the countdown through OnLivesChange. UpdateLivesTimer runs again every tick while lives are not
 * full and recomputes the count and price that BuyLives later charges. Invites are rationed per
 * day by PlayerPrefs counters, which CheckIfCanShowAskButton checks and refills and InviteDone
 * spends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using static LogTable.ActionLogTable;
using ZalmeNex;
using Garmerel.Server;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameroomGetLivesWindow : WindowController
{
    [SerializeField] private Button     _closeBtn;
    [SerializeField] private Button     _buyBtn;
    [SerializeField] private TMP_Text _descriptionText;

    [SerializeField] private TMP_Text _title;
    [SerializeField] private Text       _price;
    [SerializeField] private TMP_Text _buyCount;
    [SerializeField] private TMP_Text _additionalText;
    [SerializeField] private GameObject _dog;
    [SerializeField] private Button     _askButton;
    [SerializeField] private Text       _askButtonText;

    /// <summary>
    /// Set by UpdateLivesTimer and read by BuyLives, so both stay at zero until Show has run the
    /// timer once.
    /// </summary>
    private int         _livesToBuy;
    /// <summary>
    /// Cost of refilling to full, set by UpdateLivesTimer and charged by BuyLives.
    /// </summary>
    private int         _totalPrice;
    private Action        _onCloseCallback;
    /// <summary>
    /// True while the self-rescheduling timer loop is active, so OnLivesChange does not start a
    /// second loop.
    /// </summary>
    private bool        _livesTimerRunning;
    
    #region Overrides of WindowController

    public override void Load(object[] options)
    {
        base.Load();
        if (CheckIfCanShowAskButton())
            _askButton.gameObject.SetActive(true);

        // options[0] must cast to Action; a null value is allowed because OnClose invokes it with
        // ?.
        _onCloseCallback = (Action)options[0];
        _closeBtn.onClick.AddListener(CustomClose);
        _buyBtn.onClick.AddListener(BuyLives);
        _askButton.onClick.AddListener(OnAskCkick);

        _title.text = Localization.Instance.locale.windows.getLives.title;
        _additionalText.text = Localization.Instance.locale.windows.getLives.additional;
        _askButtonText.text = Localization.Instance.locale.windows.levelFail.buttonTitle;
        
        
        // Unsubscribed in OnDestroy.
        UserData.Instance.lives.onLivesChange += OnLivesChange;
        // The dog starts 180 units below its rest height so Show can tween it up to 0.
        _dog.transform.localPosition = new Vector3(_dog.transform.localPosition.x, -180f, _dog.transform.localPosition.z);
    }

    public override void Show()
    {
        base.Show();
        ShowAnimForElement(_buyBtn.gameObject, 0.3f);
        ShowAnimForElement(_closeBtn.gameObject, 0.4f);
        _dog.transform.DOLocalMoveY(0f, 0.5f);
        OnLivesChange();
    }


    private void BuyLives()
    {
        // Compares against the price the last timer tick computed, not a fresh count.
        if (UserData.Instance.money.TestCovers(MoneyType.Hard, _totalPrice))
        {
            // The cost is captured before RestoreFully; if that raises onLivesChange while no
            // timer loop is running, UpdateLivesTimer would reset _totalPrice to 0 before the
            // charge and the log.
            var cost = _totalPrice;
            UserData.Instance.lives.RestoreFully();
            UserData.Instance.money.SubtractMoney(MoneyType.Hard, cost);

            Debug.Log("Buy lives success");
            Close();

            // Outside the LocationUI scene the purchase is logged as an in-level boost buy.
            BoostBuyPlace place = SceneManager.GetActiveScene().name == "LocationUI" ? BoostBuyPlace.lives_out_modal : BoostBuyPlace.in_level_boost_buy;
            // With no LevelScreen instance, the condition ids and percentages are logged as empty
            // arrays.
            int[] ids = LevelScreen.Instance == null ? new int[0] : LevelScreen.Instance.Level.conditionManager.GetIds();
            int[] p = LevelScreen.Instance == null ? new int[0] : LevelScreen.Instance.Level.conditionManager.GetPercentages();
            LogManager.Instance.Table.AddBoostBuy(UserData.Instance.levelProgress.GetCurrentLevel().id, UserData.Instance.levelProgress.GetCurrentLevelOrder(), 999, 0, cost, place, 0, ids, p);

            RequestSync.Default();
        }
        else
        {
            // When the player lacks hard currency, the bank window opens instead and nothing is
            // charged.
            WindowsManager.Instance.ShowBankWindow(null, string.Empty, false);
        }
    }
    

        private void OnLivesChange()
    {
        // While the loop is running it already refreshes everything each tick, so a change event
        // only matters once the loop has stopped.
        if (_livesTimerRunning)
        {
            return;
        }
        // Writes the raw seconds first; UpdateLivesTimer then replaces it with formatted time, or
        // hides it if lives are full.
        _descriptionText.text = UserData.Instance.lives.GetTimeToNextAutoIncrement().ToString();
        UpdateLivesTimer();
    }

    private void UpdateLivesTimer()
    {
        if (!UserData.Instance.lives.IsFull())
        {
            int nextTime = UserData.Instance.lives.GetTimeToNextAutoIncrement();
            _descriptionText.text = nextTime.SecondsToTime(false, false, true, true);
            _livesTimerRunning = true;
            // Schedules the next tick of this method, which keeps the countdown running until
            // lives are full.
            this.Invoke(1, UpdateLivesTimer);
        }
        else
        {
            // Clearing the flag lets the next lives change restart the loop.
            _livesTimerRunning = false;
            _descriptionText.gameObject.SetActive(false);
        }

        _livesToBuy = UserData.Instance.lives.CountToFull();
        _buyCount.text = _livesToBuy.ToString();
        // Price is the lives still needed times the Count of the first pointPrice entry; for
        // example, 3 missing lives at 10 each gives 30.
        _totalPrice = _livesToBuy*SettingsLibrary.Instance.client.health.pointPrice[0].Count;
        _price.text = _totalPrice.ToString();
    }

    protected override void OnClose()
    {
        base.OnClose();
        // Runs after the base close logic; the callback came from Load.
        _onCloseCallback?.Invoke();
    }

    private void OnDestroy()
    {
        UserData.Instance.lives.onLivesChange -= OnLivesChange;
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        
        // The slide-down tween starts, but onAnimateComplete runs at once without waiting for it.
        _dog.transform.DOLocalMoveY(-180f, 0.3f);
        onAnimateComplete();
    }
    
    private void OnAskCkick()
    {
        string message = Localization.Instance.locale.windows.levelFail.inviteMessage;
        var filters = new List<object>() {"app_non_users"};
        // The "app_non_users" filter limits the invite to friends who do not use the app;
        // InviteCallback handles the result.
        FB.AppRequest(message, null, filters, null, null, null, Localization.Instance.locale.windows.levelFail.inviteTitle, InviteCallback);
    }

    private void InviteCallback(IAppRequestResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
        }
        else
        {
            Debug.Log(result.RawResult);
        }

        // A "cancelled" key ends handling without a reward, even when Error was null.
        if (result.ResultDictionary.TryGetValue("cancelled", out _))
        {
            Debug.Log("Request invite friend cancelled");
            return;
        }

        // Only a result holding a "request" key grants the life.
        if (result.ResultDictionary.TryGetValue("request", out _))
        {
            InviteDone();
        }
    }
    
    private void InviteDone(string data)
    {
        InviteDone();
    }

    private void InviteDone()
    {
        Debug.Log("Request invite friend sent");
        // The key is seeded in Load by CheckIfCanShowAskButton. With 3 invites per day, the third
        // invite brings the count to 0.
        int askTurnsLeft = PlayerPrefs.GetInt("livesWindowAskTurnsLeft") - 1;
        if (askTurnsLeft == 0)
        {
            // The timestamp of the last invite of the day lets CheckIfCanShowAskButton refill the
            // counter on a later day.
            PlayerPrefs.SetFloat("livesWindowLastDayTurnsAsked", PFExtension.GetTimestamp());
        }
        PlayerPrefs.SetInt("livesWindowAskTurnsLeft", askTurnsLeft--);
        // Grants one life and saves the user data before the window closes.
        UserData.Instance.lives.ChangeCount(1);
        UserData.Instance.Save();
        Close();
    }


    #endregion

    private bool CheckIfCanShowAskButton()
    {
        // A per-day setting of zero turns the ask button off completely.
        if (SettingsLibrary.Instance.client.livesWindowAskInvitationsPerDay == 0)
            return false;
        if (!PlayerPrefs.HasKey("livesWindowAskTurnsLeft"))
        {
            // On first use, the counter is seeded with the full daily allowance.
            PlayerPrefs.SetInt("livesWindowAskTurnsLeft", SettingsLibrary.Instance.client.livesWindowAskInvitationsPerDay);
        }
        else
        {
            float lastDayAsked = PlayerPrefs.GetFloat("livesWindowLastDayTurnsAsked");
            // Refills the counter when it is used up and the last-exhausted timestamp falls on an
            // earlier day, e.g. 0 turns left and stamped yesterday.
            if (PlayerPrefs.GetInt("livesWindowAskTurnsLeft") <= 0 
                && !lastDayAsked.IsSameDay(DateTime.Now) 
                && lastDayAsked >= 0)
            {
                PlayerPrefs.SetInt("livesWindowAskTurnsLeft", SettingsLibrary.Instance.client.livesWindowAskInvitationsPerDay);
            }
            else if (PlayerPrefs.GetInt("livesWindowAskTurnsLeft") <= 0 && lastDayAsked.IsSameDay(DateTime.Now))
            {
                // The turns are used up and the stamp is from today, so the button stays hidden.
                return false;
            }
        }
        // Reached when turns remain, after a seed, or after a refill.
        return true;
    }

    private void CustomClose()
    {
        // Calls the base Close directly; the special-offer check below only follows the close
        // button.
        base.Close();

        // The special offer appears only inside a level scene while the offer is active, and is
        // then marked as opened.
        if (ScenesInfo.CurrentScene.IsLevelScene && UserData.Instance.specialOffer.IsActive)
        {
            WindowsManager.Instance.ShowSpecialOfferWindow(null, false, "simple");
            UserData.Instance.specialOffer.SetWindowOpened();
        }
    }
}
