/*
 * Shows a bank item's contents as a reward drop and closes itself when the drop finishes. options
 * must hold the bank item ID, a close callback and a forgotten-purchase flag that picks the title.
 * Load builds and starts the drop at once, and Show fades the panel in. The OK button ends the
 * drop, whose end callback fades the window out, closes it and runs the close callback.
 */
using DG.Tweening;
using ZalmeNex;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CompleteWindow : WindowController
{
	[SerializeField]
	private CanvasGroup _canvasGroup;

	[SerializeField]
	private TMPro.TMP_Text _title;

	[SerializeField]
	private HorizontalLayoutGroup _horizontalLayout;

	[SerializeField]
	private Button _okButton;

	private VisualizeDrop _vDrop;
	private BankLibItem _bankLibItem;
	private Action _closeCallback;
	private bool _forgottenPurchase;

	public override void Load(object[] options)
	{
		base.Load(options);

		// The item is fetched through DeepClone, and AddCurrencyToDrop later appends to this
		// instance's drop list.
		_bankLibItem = BankLibrary.Instance.GetItem((int)options[0]).DeepClone();
		_closeCallback = (Action)options[1];
		_forgottenPurchase = (bool)options[2];

		_title.text = _forgottenPurchase ? Localization.Instance.locale.windows.bank.forgottenPurchase : Localization.Instance.locale.windows.failSpecialOffer.completeTitle;

		_okButton.onClick.AddListener(OnCompleteDrop);

		SetDrop();
	}

	public override void Show()
	{
		base.Show();
		ShowCompleteDrop();
	}

	private void SetDrop()
	{
		AddCurrencyToDrop();
		_vDrop = new VisualizeDrop();
		_vDrop.Load(_horizontalLayout, _bankLibItem.drop, new Action(OnDropEnd), null);
		_vDrop.SaveDrop(true);
		_vDrop.StartDrop(0.3f, true, false, null);
	}

	private void AddCurrencyToDrop()
	{
		// A positive amount becomes an extra one-entry currency drop. That drop is added only when
		// the item already has a drop list.
		if (_bankLibItem.amount > 0)
		{
			DropData currencyDropData = new DropData()
			{
				data = new DropData.Data()
				{
					currency = new DropData.Data.DropDataCurrency[1]
				}
			};
			currencyDropData.data.currency[0] = new DropData.Data.DropDataCurrency()
			{
				currency = 2,
				count = _bankLibItem.amount
			};
			if (_bankLibItem.drop != null)
			{
				_bankLibItem.drop.Add(currencyDropData);
			}
		}
	}

	private void OnDropEnd()
	{
		// The back-key close state is set to false for the fade-out and back to true in
		// ShowCompleteDrop.
		Main.SetCloseOnBackKeyState(false);
		_canvasGroup.DOFade(0f, 1f).OnComplete(Close);
	}

	private void ShowCompleteDrop()
	{
		Main.SetCloseOnBackKeyState(true);
		_canvasGroup.DOFade(1f, 1.5f);
	}

	private void OnCompleteDrop()
	{
		if (_vDrop != null)
		{
			// Listeners are removed first, so later taps cannot call DropEnd again.
			_okButton.onClick.RemoveAllListeners();
			_vDrop.DropEnd(true);
		}
	}

	protected override void OnClose()
	{
		base.OnClose();
		if (_closeCallback != null)
		{
			_closeCallback();
		}
	}
}
