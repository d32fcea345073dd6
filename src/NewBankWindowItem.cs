/*
 * One purchasable store entry view: Load shows the amount and price and attaches the buy handler.
 * A click first makes the owning NewBankWindow drop all listeners, then checks the connection.
 * With a connection and an initialized IAP manager it buys by store identifier and bank id, and
 * the result reaches the window through the IAP event. Otherwise the no-internet alert is shown
 * and the window's listeners are restored. Show and ShowCompleteDrop are empty hooks for
 * subclasses.
 */
using System;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Purchasing;
using TMPro;

public class NewBankWindowItem : MonoBehaviour
{
	[SerializeField] private TMP_Text _count;
	[SerializeField] protected Text _priceWithLocalize;
	[SerializeField] private Button _buyButton;
	public GameObject _socialImage;

	protected BankLibItem _lib;
	private Action<string> _callback;
	protected decimal _price;
	private NewBankWindow _bankWindow;

	public virtual void Load(BankLibItem lib, string priceWithLocalize, decimal price, Action<string> callback , NewBankWindow bankWindow, Sprite socialImage = null)
	{
		if (lib != null)
		{
			_lib = lib;
			_count.text = lib.amount.ToString();
		}
		
		_callback = callback;
		_bankWindow = bankWindow;
		_price = price;
		_priceWithLocalize.text = priceWithLocalize;

		// The social badge is set and shown only when a sprite is passed; a null sprite leaves it
		// as it was.
		if (socialImage != null)
		{
			_socialImage.GetComponent<Image>().sprite = socialImage;
			_socialImage.SetActive(true);
		}
		
		_buyButton.onClick.AddListener(OnClick);
	}

	public void RemoveListener()
	{
		_buyButton.onClick.RemoveAllListeners();
	}

	public void SetListener()
	{
		_buyButton.onClick.AddListener(OnClick);
	}
	
	protected virtual void OnClick()
	{
		_bankWindow.RemoveAllListeneres();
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
			OnInternetFail();
		}
		
		// Runs whether or not the purchase started, so the window counts this as a click.
		_callback?.Invoke(string.Empty);
	}

	public virtual void Show(float dt)
	{
	}

	public virtual void ShowCompleteDrop()
	{
	}
}
