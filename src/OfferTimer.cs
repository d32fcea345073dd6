/*
 * Shows a countdown for a special offer. Load binds the offer listener once. Show turns the timer
 * on when the offer can show and starts a once-per-second loop on MainBehavior that rewrites the
 * text. When the offer stops qualifying or Hide has been called, the loop reports expiry if time
 * is out, clears _started, hides the timer and exits. Hide also stops the loop directly.
 */
using System;

using System.Collections;

using TMPro;

using UnityEngine;


public class OfferTimer : MonoBehaviour
{
    [SerializeField] private TMP_Text _timeText;
    [SerializeField] private GameObject _timer;

    private bool _manuallyHided = false;
    private bool _targetingCheckSuccess;

    private Coroutine _updateTimerCoroutine;
    private ISpecialOfferListener _specialOfferListener;

    private Action _onTimeEnded;

    private bool _loaded = false;
    /// <summary>
    /// Blocks Show from starting a second loop while one is running.
    /// </summary>
    private bool _started = false;

    private WaitForSeconds _delay1 = new WaitForSeconds(1f);

    public bool CanShowTimer
    {
        get
        {
            //don't want show when out of window
            return !_manuallyHided && _specialOfferListener != null &&
                   (_specialOfferListener.IsActive || _specialOfferListener.IsActiveOnServer);
        }
    }

    public void Load(ISpecialOfferListener listener, Action onTimeEnded = null)
    {
        // Later Load calls are ignored, so the listener and callback set first stay in place.
        if (_loaded) return;
        _loaded = true;

        _specialOfferListener = listener;
        _onTimeEnded = onTimeEnded;
        if (_specialOfferListener != null)
        {
            SetTime();
        }

        _timer.SetActive(false);
    }

    private IEnumerator UpdateOfferTimer()
    {
        // Waits in one-second steps until a listener exists.
        while (_specialOfferListener == null)
        {
            yield return new WaitForSeconds(1f);
        }

        while (true)
        {
            if (CanShowTimer)
            {
                SetTime();
            }
            else
            {
                // Calls back only once the remaining time is zero or less; a manual hide with time
                // left just ends the loop.
                if (_specialOfferListener.TimeOfAction(false) <= 0)
                    _onTimeEnded?.Invoke();

                // The loop has ended, so a later Show starts it again, also when the timer never
                // showed. The loop runs on another object, so this component may already be
                // destroyed.
                _started = false;
                if (this != null && _timer != null && _timer.activeSelf)
                {
                    _timer.SetActive(false);
                }

                yield break;
            }

            yield return _delay1;
        }
    }

    private void SetTime()
    {
        // Adding 60 s rounds the shown minutes up. 90 s left shows 2 minutes, 3599 s shows 1 hour
        // 0 minutes, and 90000 s shows 1 day 1 hour.
        var time = _specialOfferListener.TimeOfAction(true) + 60;
        var timeSpan = TimeSpan.FromSeconds(time);
        
        var days = (int) timeSpan.TotalDays;
        // TotalHours is truncated; it is below 24 whenever the hours format is used, because a day
        // or more takes the first branch.
        var hours = (int) timeSpan.TotalHours;

        var dayText = Localization.Instance.locale.common.time.shortDay;
        var hoursText = Localization.Instance.locale.common.time.shortHour;
        var minutesText = Localization.Instance.locale.common.time.shortMinute;
        
        var daysTextFormatting = days + dayText + ' ' + timeSpan.Hours + hoursText;
        var hoursTextFormatting = hours + hoursText + ' ' + timeSpan.Minutes + minutesText;
        var minTextFormatting = timeSpan.Minutes + minutesText;
        
        if (days > 0)
        {
            _timeText.text = daysTextFormatting;
        }
        else if (hours > 0)
        {
            _timeText.text = hoursTextFormatting;
        }
        else
        {
            _timeText.text = minTextFormatting;
        }
    }

    public void Hide()
    {
        _manuallyHided = true;
        _started = false;
        StopCoroutine();
        _timer.SetActive(false);
    }

    public void Show()
    {
        if (_started)
            return;

        _started = true;

        if (_specialOfferListener != null)
            SetTime();

        _manuallyHided = false;
        // If the offer cannot show, the expiry callback fires right away without checking the
        // remaining time. The loop still starts, and with a listener it exits on its first pass.
        if (CanShowTimer)
        {
            _timer.SetActive(true);
        }
        else
        {
            _onTimeEnded?.Invoke();
        }

        StartCoroutine();
    }

    private void StartCoroutine()
    {
        // With no MainBehavior there is nothing to run the loop on, so no loop starts.
        if (MainBehavior.Instance == null)
            return;

        StopCoroutine();

        _updateTimerCoroutine = MainBehavior.Instance.StartCoroutine(UpdateOfferTimer());
    }

    private void StopCoroutine()
    {
        if (MainBehavior.Instance == null)
            return;

        if (_updateTimerCoroutine != null)
            MainBehavior.Instance.StopCoroutine(_updateTimerCoroutine);
    }

    /// <summary>
    /// The loop runs on MainBehavior rather than this object, so it is stopped explicitly here.
    /// </summary>
    private void OnDestroy()
    {
        StopCoroutine();
    }
}
