/*
 * Adds a Facebook invite option to the out-of-turns window. It uses the same daily rationing as
 * the lives window, but with its own PlayerPrefs keys and the askInvitationsPerDay setting, so the
 * two allowances are counted separately. A sent invite sets the boost effect count and closes the
 * window instead of granting a life.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using ZalmeNex;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Advertisements;

public class GameroomOutTurnsWindow :  MobileOutTurnsWindow
{
    public override void Load(object[] options)
    {
        base.Load(options);
        if(CheckIfCanShowAskButton())
            _askButton.gameObject.SetActive(true);
        _askButton.onClick.AddListener(OnAskClick);
        _askButtonText.text = Localization.Instance.locale.windows.levelFail.buttonTitle;
    }

    protected override void OnAskClick()
    {
        string message = Localization.Instance.locale.windows.levelFail.inviteMessage;
        var filters = new List<object>() {"app_non_users"};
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

        // A "cancelled" key ends handling without a reward.
        if (result.ResultDictionary.TryGetValue("cancelled", out _))
        {
            Debug.Log("Request invite friend cancelled");
            return;
        }

        if (result.ResultDictionary.TryGetValue("request", out _))
        {
            Debug.Log("Request invite friend sent");
            // Grants the boost effect from the boost's first property, or 0 without a boost, as
            // the purchase path does.
            _boostEffectCount = _boost != null ? _boost.properties[0].value : 0;
            int askTurnsLeft = PlayerPrefs.GetInt("askTurnsLeft") - 1;
            if (askTurnsLeft == 0)
            {
                // Stamps the day the allowance ran out so CheckIfCanShowAskButton can refill it on
                // a later day.
                PlayerPrefs.SetFloat("lastDayTurnsAsked", PFExtension.GetTimestamp());
            }
            PlayerPrefs.SetInt("askTurnsLeft", askTurnsLeft--);
            Close();
        }
    }

    /// <summary>
    /// Seeds the counter on first use, refills it when it is used up and the stamp is from an
    /// earlier day, and hides the button when it is used up today or the setting is zero.
    /// </summary>
    private bool CheckIfCanShowAskButton()
    {
        if (SettingsLibrary.Instance.client.askInvitationsPerDay == 0)
            return false;
        if (!PlayerPrefs.HasKey("askTurnsLeft"))
        {
            PlayerPrefs.SetInt("askTurnsLeft", SettingsLibrary.Instance.client.askInvitationsPerDay);
        }
        else
        {
            float lastDayAsked = PlayerPrefs.GetFloat("lastDayTurnsAsked");
            if (PlayerPrefs.GetInt("askTurnsLeft") <= 0 
                && !lastDayAsked.IsSameDay(DateTime.Now) 
                && lastDayAsked >= 0)
            {
                PlayerPrefs.SetInt("askTurnsLeft", SettingsLibrary.Instance.client.askInvitationsPerDay);
            }
            else if (PlayerPrefs.GetInt("askTurnsLeft") <= 0 && lastDayAsked.IsSameDay(DateTime.Now))
            {
                return false;
            }
        }
        return true;
    }
}
