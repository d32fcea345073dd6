/*
 * Displays one purchasable bank slot and starts its purchase. Load shows the item's amount and
 * price and wires the background button. A click blocks all window buttons, checks connectivity
 * and asks IAPManager to buy by store id and bank id. Each failure before the store call hands the
 * listeners back through the owning BankWindow; a started purchase leaves that to
 * BankWindow.PurchaseFinished.
 */
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class BankWindowItem : MonoBehaviour
{
    [SerializeField] private Animator _anim;
    [SerializeField] private Text _count;
    [SerializeField] protected Text _priceWithLocalize;
    [SerializeField] private Button _button;
    [SerializeField] private Button _buttonBg;
    [SerializeField] private GameObject _actionLabel;
    [SerializeField] private GameObject _discountLabel;
    public GameObject _socialImage;

    private BankLibItem _lib;
    private Action<string> _callback;
    protected decimal _price;
    private BankWindow _bankWindow;

    public virtual void Load(BankLibItem lib, string priceWithLocalize, decimal price, Action<string> callback, BankWindow bankWindow, Sprite socialImage = null)
    {
        if (lib != null)
        {
            _lib = lib;
            _count.text = lib.amount.ToString();

            // Ids 2 and 6 switch on a localized action label; other ids leave the label as it was.
            if (lib.id == 2)
            {
                _actionLabel.SetActive(true);
                _actionLabel.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.bank.hit;
            }
            else if (lib.id == 6)
            {
                _actionLabel.SetActive(true);
                _actionLabel.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.bank.top;
            }
        }

        _callback = callback;
        _bankWindow = bankWindow;
        _price = price;

        _priceWithLocalize.text = priceWithLocalize;

        if (socialImage != null)
        {
            _socialImage.GetComponent<Image>().sprite = socialImage;
            _socialImage.SetActive(true);
        }

        // Adds without removing, like SetListener; BankWindow.SetAllListeners clears the listeners
        // first to avoid duplicates.
        _buttonBg.onClick.AddListener(OnClick);
    }

    public void RemoveListener()
    {
        _buttonBg.onClick.RemoveAllListeners();
    }

    public void SetListener()
    {
        _buttonBg.onClick.AddListener(OnClick);
    }

    public virtual void Show()
    {
        StartCoroutine(PlayIdleCoroutine());
    }

    public void PlayIdle()
    {
        if (_anim != null)
        {
            _anim.Play("idle");
        }
    }

    private IEnumerator PlayIdleCoroutine()
    {
        if (_anim == null)
            yield break;

        // Replays idle at a random 3 to 10 s interval by starting a fresh coroutine each time;
        // Unity stops it when the object is disabled or destroyed.
        yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 10f));
        _anim.Play("idle");
        StartCoroutine(PlayIdleCoroutine());
    }

    private void OnClick()
    {
        // Blocks every window button before the asynchronous internet check, so a second tap
        // cannot start another purchase.
        _bankWindow.RemoveAllListeneres();
        if (_anim != null)
        {
            _anim.Play("click");
        }

        DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
    }

    private void OnInternetFail()
    {
        WindowsManager.Instance.ShowAlertNoInternetWindow();
        _bankWindow.SetAllListeners();
    }

    private void OnInternetSuccess()
    {
        if (_lib == null)
        {
            Debug.Log("BankWindowItem: item == null");
            _bankWindow.SetAllListeners();
            return;
        }

        // A zero id is only logged, and the purchase still proceeds.
        if (_lib.id == 0)
        {
            Debug.LogErrorFormat("BankWindowItem wrong data: title: {0}, bankId: {1}, crystalAmount: {2}", _lib.title, _lib.id, _lib.amount);
        }

        if (IAPManager.Instance.IsInitialized())
        {
            IAPManager.Instance.Buy(_lib.StoreIdentifier, _lib.id);
        }
        else
        {
            Debug.Log("BankWindowItem: IApManager not initialized");
            // Takes the no-internet path, which shows the alert and restores the listeners.
            OnInternetFail();
        }

        // Runs after a purchase request and after the not-initialized path, but not when the item
        // is null; in BankWindow it marks that an item was clicked.
        _callback?.Invoke(String.Empty);
    }
}
