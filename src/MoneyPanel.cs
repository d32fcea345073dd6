/*
 * Displays one currency's amount and animates its changes. _prevMoney holds the value the panel is
 * heading toward. On the general money-change event, the text jumps to the old value and a
 * coroutine counts toward the new one in shrinking steps. The one-off event instead advances the
 * shown value by a given amount, capped at the saved amount. Crystal changes also play a sound and
 * a squash tween.
 */
using System.Collections;

using DG.Tweening;

using TMPro;

using UnityEngine;


public class MoneyPanel : MonoBehaviour
{
    [SerializeField] private Price.Currency _currency;
    [SerializeField] private Animator _animator;
    [SerializeField] private TMP_Text _count;
    [SerializeField] private GameObject _discountLabel;

    private int _prevMoney;
    private int _counter;
    /// <summary>
    /// Set by SetManually; if that runs before Start, Start keeps the manual value instead of
    /// reading the saved amount.
    /// </summary>
    private bool _setManually;

    private void Start ()
    {
        if (!_setManually)
        {
            _prevMoney = UserData.Instance.money.GetCount((int)_currency);
        }

        UserData.Instance.money.onMoneyChange += OnMoneyChange;
        UserData.Instance.money.onMoneyChangeOnce += OnMoneyChangeOnce;

        if (!_setManually)
            StartCoroutine(DelayedSetText());
    }

    public void SetManually(int val)
    {
        _setManually = true;
        _prevMoney = val;
        SetText(_prevMoney.ToString());
    }

    private IEnumerator DelayedSetText()
    {
        // Defers the first text write until the end of the first frame.
        yield return new WaitForEndOfFrame();

        SetText(_prevMoney.ToString());
    }

    private void OnMoneyChange(int currencyid = -1, float idle = 0.01f)
    {
        // A currency id of -1 means the event applies to every currency.
        if (currencyid != -1 && currencyid != (int) _currency)
            return;

        if (_prevMoney != UserData.Instance.money.GetCount((int)_currency))
        {
            StartUpdate(idle);
        }
    }

    private void OnMoneyChangeOnce(int count, int currencyid)
    {
        if (currencyid != -1 && currencyid != (int) _currency)
            return;

        var currentMoney = UserData.Instance.money.GetCount((int)_currency);
        if (_prevMoney != currentMoney)
        {
            _prevMoney += count;
            if (_prevMoney > currentMoney)
            {
                // Caps the shown value at the saved amount: previous 100 plus count 30 with 120
                // saved gives 130, which is lowered to 120.
                _prevMoney -= _prevMoney - currentMoney;
            }
            // _counter follows the shown value, so a later Counter run starts from it.
            _counter = _prevMoney;
            SetText(_prevMoney.ToString());
        }

        if (_currency == Price.Currency.Crystal)
        {
            //call "crystal came" sound twice for better feedback
            AudioManager.Instance.PlaySound("crystalCount", false, 0.05f);
            AudioManager.Instance.PlaySound("crystalCount", false, 0.05f);

            // Both checks pass only near scale 1. Mid-squash, y is 0.85–0.9, so 1 - y is at least
            // 0.1 and new squashes are skipped until the tween ends.
            if (transform.localScale.x - 1 < 0.02f)
            if (1 - transform.localScale.y < 0.04f)
            {
                // The animator stays off during the tween and is re-enabled after the return to
                // scale 1.
                _animator.enabled = false;
                transform.DOScale(new Vector3(UnityEngine.Random.Range(1.04f, 1.06f),
                    UnityEngine.Random.Range(0.85f, 0.9f),
                    1), 0.07f).OnComplete(() =>
                    {
                        transform.DOScale(1f, 0.2f).OnComplete(() => _animator.enabled = true);
                    });
            }
        }
    }

    private void StartUpdate(float idle = 0.01f)
    {
        // Counting starts from the previously displayed value, and _prevMoney becomes the new
        // target.
        _counter = _prevMoney;
        SetText(_prevMoney.ToString());
        _prevMoney = UserData.Instance.money.GetCount((int) _currency);
        StartCoroutine(Counter(idle));
    }

    private IEnumerator Counter(float idle = 0.01f)
    {
        // Step size depends on the remaining gap. Going from 0 to 1234 takes eight +100 steps to
        // 800, thirty-nine +10 steps to 1190, then forty-four +1 steps: 91 waits of idle seconds
        // in all.
        while (_counter != _prevMoney)
        {
            if (_counter < _prevMoney)
            {
                if (_prevMoney - _counter > 50000)
                {
                    _counter += 10000;
                }
                else if (_prevMoney - _counter > 5000)
                {
                    _counter += 1000;
                }
                else if (_prevMoney - _counter > 500)
                {
                    _counter += 100;
                }
                else if (_prevMoney - _counter > 50)
                {
                    _counter += 10;
                }
                else
                    _counter += 1;
            }
            else if (_counter > _prevMoney)
            {
                if (_counter - _prevMoney > 50000)
                {
                    _counter -= 10000;
                }
                else if (_counter - _prevMoney > 5000)
                {
                    _counter -= 1000;
                }
                else if (_counter - _prevMoney > 500)
                {
                    _counter -= 100;
                }
                else if (_counter - _prevMoney > 50)
                {
                    _counter -= 10;
                }
                else
                    _counter -= 1;
            }

            // The text updates after each wait, so the final pass shows the target value.
            yield return new WaitForSeconds(idle);

            SetText(_counter.ToString());
        }
    }

    private void SetText(string text)
    {
        if (_count != null)
        {
            _count.text = text;
        }
        else
        {
            Debug.LogWarning("[MoneyPanel] Count text reference is missing! Cannot set text!");
        }
    }

    /// <summary>
    /// Unsubscribes so the shared money events stop calling into a destroyed panel.
    /// </summary>
    private void OnDestroy()
    {
        UserData.Instance.money.onMoneyChange -= OnMoneyChange;
        UserData.Instance.money.onMoneyChangeOnce -= OnMoneyChangeOnce;
    }
}
