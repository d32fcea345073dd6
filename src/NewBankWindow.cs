/*
 * Builds and runs the in-game store window. Load takes a close callback and a place tag from its
 * options, wires the buttons and fills pre-placed item views with bank library entries chosen by
 * order and by the player's highest past payment. A clicked item calls RemoveAllListeneres before
 * it buys, and the result comes back through the IAP manager's event. On success the item's
 * currency is added to its drop, the drop is animated, the payment is logged and a complete panel
 * fades in, and the window closes when the drop ends. The more-offers button swaps the main layout
 * for a scrollable one that shows the first twelve sorted entries in full.
 */
using System;
using System.Collections;
using Garmerel.Native.Crossplatform;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Purchasing;
using TMPro;
using ZalmeNex;

public class NewBankWindow : WindowController
{
	[SerializeField] private Button _closeBtn;
	[SerializeField] private GameObject _bankSetItemPrefab;
	[SerializeField] private GameObject _bankSingleItemPrefab;

	[SerializeField] private RectTransform _mainLayoutGroup;
	[SerializeField] private RectTransform _singleLayoutGroup;

	/// <summary>
	/// Number of entries GetSetItems takes when the player's highest payment does not exceed the
	/// first entry's price.
	/// </summary>
	[SerializeField] private int _bankSetItemsCount;
	/// <summary>
	/// GetSingleItems uses this both as the length of every range it takes and as the start index
	/// of its fallback range.
	/// </summary>
	[SerializeField] private int _bankSingleItemsCount;

	[SerializeField] private Sprite _okImage;
	[SerializeField] private Sprite _vkImage;

	[SerializeField] private RectTransform _moreOffersItemTransform;
	[SerializeField] private TMP_Text _moreOffersButtonText;
	[SerializeField] private TMP_Text _moreOffersItemDescription;
	[SerializeField] private Button _moreOffersButton;
	[SerializeField] private RectTransform _scrollableMainGroup;
	[SerializeField] private RectTransform _bodyRectTransform;
	
	[Header("Complete")]
	[SerializeField] private TMP_Text _completeTitle;
	[SerializeField] private HorizontalLayoutGroup _dropLayoutGroup;
	[SerializeField] private Button _completeButton;
	[SerializeField] private CanvasGroup _completeCanvasGroup;
	
	[Header("Items Lists")]
	[SerializeField] private NewBankWindowItem[] _mainLayoutSetItems;
	[SerializeField] private NewBankWindowItem[] _mainLayoutSingleItems;
	[SerializeField] private NewBankWindowItem[] _scrollableLayoutSetItems;
	[SerializeField] private NewBankWindowItem[] _scrollableLayoutSingleItems;

	private Action _onCloseCallback;
	/// <summary>
	/// Set to true by any item's click callback; OnClose logs a plain close only while it is still
	/// false.
	/// </summary>
	private bool _itemsClicked;
	private string _place;
	private Sprite _socialImage;
	private VisualizeDrop _vDrop;
	private List<DropData> _drop;
	/// <summary>
	/// Views loaded so far, in load order. Show, CloseAnimation, ShowCompleteDrop and the listener
	/// methods walk this list.
	/// </summary>
	private readonly List<NewBankWindowItem> _items = new List<NewBankWindowItem>();
	private List<BankLibItem> _libraryItems = new List<BankLibItem>();
	private BankLibItem _purchasingBankItem;
	/// <summary>
	/// Size of each block of sorted library entries: indices 0–5 go to the single views and 6–11 to
	/// the set views, so GetRange throws unless the library has at least twelve entries.
	/// </summary>
	private const int LIB_ITEMS = 6;
	
	/// <summary>
	/// options[0] must be an Action, and it may be null; it is invoked when the close animation
	/// starts. options[1] is the place tag used in logs. The close button is put at x −360 so that
	/// Show can slide it in to x 25.
	/// </summary>
	public override void Load(object[] options)
	{
		base.Load();
		transform.parent.GetComponent<Canvas>().worldCamera = CameraHelper.GetUiCamera(); 
		_onCloseCallback = (Action) options[0];
		_place = options[1].ToString();
		SetListenersOnLoad();
		SetLocale();
		_closeBtn.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-360, -25);
		_vDrop = new VisualizeDrop();
		_drop = new List<DropData>();
		SetItems();
	}

	private void SetLocale()
	{
		_closeBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.bank.backBtn;
		_moreOffersButtonText.text = Localization.Instance.locale.windows.bank.moreOffersButton;
		_moreOffersItemDescription.text = Localization.Instance.locale.windows.bank.moreOffersDescription;
	}

	private void Start()
	{
		// Subscribed in Start and removed in OnDestroy, so purchase results reach this window only
		// while it exists.
		IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;
	}

	private void OnDestroy()
	{
		IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
	}

	private void PurchaseFinished(int bankId, string storeSpecificId, PurchaseResult result)
	{
		// The entry is looked up by bank id first, and by the store-specific id when no entry has
		// that id.
		_purchasingBankItem = BankLibrary.Instance.GetItem(bankId).DeepClone();
		if (_purchasingBankItem == null)
		{
			Debug.LogErrorFormat("BankWindow PurchaseFinished bankItemError: bankItem with id {0} not found, try find by storeSpecificId: {1} ", bankId, storeSpecificId);
			_purchasingBankItem = BankLibrary.Instance.GetItemByStoreId(storeSpecificId).DeepClone();
		}
		switch (result)
		{
			case PurchaseResult.success:
				Debug.Log("Bank window buy success");
				if (_purchasingBankItem != null)
				{
					AddCurrencyToDrop(ref _purchasingBankItem);
					// Event id for the payment log: the current level's library id when a level
					// screen exists and its level type is "event", otherwise 0.
					int id = LevelScreen.Instance != null && LevelScreen.Instance.Level.LibItem.Type == "event" ? LevelScreen.Instance.Level.LibItem.id : 0;
					// The drop is loaded into the complete panel's layout, saved, then played.
					// OnDropEnd runs when it finishes.
					_vDrop.Load(_dropLayoutGroup, _purchasingBankItem.drop, OnDropEnd);
					_vDrop.SaveDrop();
					_vDrop.StartDrop();
					StartCoroutine(ShowCompleteDrop());
					LogManager.Instance.Table.AddPayment(_purchasingBankItem.id, _purchasingBankItem.amount, LogManager.Instance.Table.GetPlace(), id);
					LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, _purchasingBankItem.id, LogTable.ActionLogTable.ActionLogTableStatus.buy, _place);
					UserData.Instance.SetNonSyncBilling(_purchasingBankItem);
				}
				AudioManager.Instance.PlaySound("buy");
				break;

			case PurchaseResult.failure:
				// Failure and cancel both restore the listeners the clicked item removed, so the
				// player can try again.
				SetAllListeners();
				Debug.LogError("PurchaseResult.failure");
				break;

			case PurchaseResult.cancel:
				SetAllListeners();
				Debug.Log("PurchaseResult.cancel");
				LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, _purchasingBankItem.id, LogTable.ActionLogTable.ActionLogTableStatus.close, _place);
				break;
		}
	}

	/// <summary>
	/// Sets the back-key close state, waits 0.5 s, then shrinks the body to zero over 0.6 s, hides
	/// the close button and fades the complete panel in over 1.5 s. Listeners are restored last, so
	/// the complete button can end the drop.
	/// </summary>
	private IEnumerator ShowCompleteDrop()
	{
		Main.SetCloseOnBackKeyState(true);
		yield return new WaitForSeconds(0.5f);
		
		foreach (var item in _items)
		{
			item.ShowCompleteDrop();
		}
		
		_bodyRectTransform.DOScale(0, 0.6f);
		_closeBtn.gameObject.SetActive(false);
		_completeCanvasGroup.gameObject.SetActive(true);
		_completeCanvasGroup.DOFade(1, 1.5f);
		
		SetAllListeners();
	}

	/// <summary>
	/// Resets the back-key close state and fades the complete panel out over one second, then
	/// closes the window.
	/// </summary>
	private void OnDropEnd()
	{
		Main.SetCloseOnBackKeyState(false);
		_completeCanvasGroup.DOFade(0, 1f).OnComplete(Close);
	}
	
	/// <summary>
	/// Appends a drop entry of currency type 2 with the item's amount, so an amount of 500 adds
	/// {currency 2, count 500}. Nothing is added when the amount is zero or less, or when the drop
	/// list is null.
	/// </summary>
	private void AddCurrencyToDrop(ref BankLibItem bankItem)
	{
		if (bankItem.amount > 0)
		{
			var temp = new DropData
			{
				data = new DropData.Data
				{
					currency = new DropData.Data.DropDataCurrency[1]
				}
			};

			temp.data.currency[0] = new DropData.Data.DropDataCurrency
			{
				currency = 2,
				count = bankItem.amount
			};

			bankItem.drop?.Add(temp);
		}
	}

	private void OnCompleteDrop()
	{
		if (_vDrop != null)
		{
			// The complete button's listeners are removed before the drop ends, so a second press
			// does not end it again.
			_completeButton.onClick.RemoveAllListeners();
			_vDrop.DropEnd();
		}
	}
	
	/// <summary>
	/// Copies the library and sorts it by order, ascending. The first six entries feed the main
	/// layout's single views and the next six its set views. Set views are loaded first, so _items
	/// lists them ahead of the singles.
	/// </summary>
	private void SetItems()
	{
		_libraryItems = new List<BankLibItem>(BankLibrary.Instance.Items);
		_libraryItems.Sort(CompareBankItems);
		List<BankLibItem> mainLayoutItems = _libraryItems.GetRange(LIB_ITEMS*0, LIB_ITEMS);
		List<BankLibItem> scrollableItems = _libraryItems.GetRange(LIB_ITEMS*1, LIB_ITEMS);
		LoadSetItem(scrollableItems);
		LoadSingleItems(mainLayoutItems);
	}

	private void LoadSetItem(List<BankLibItem> setItems)
	{
		List<BankLibItem> itemsToLoad = GetSetItems(setItems);
		LoadItems(itemsToLoad, _mainLayoutSetItems, _bankSetItemPrefab);
	}

	private void LoadSingleItems(List<BankLibItem> singleItems)
	{
		List<BankLibItem> itemsToLoad = GetSingleItems(singleItems);
		LoadItems(itemsToLoad, _mainLayoutSingleItems, _bankSingleItemPrefab);
	}

	private void LoadAllItems(List<BankLibItem> setItems, List<BankLibItem> singleItems)
	{
		// The set call clears _items first. Afterwards _items holds only scrollable views, and the
		// main-layout views no longer animate or have their listeners changed.
		LoadItems(setItems, _scrollableLayoutSetItems, _bankSetItemPrefab, true);
		LoadItems(singleItems, _scrollableLayoutSingleItems, _bankSingleItemPrefab);
	}

	/// <summary>
	/// For each entry, activates the view at the same index and loads it with both a display price
	/// and a numeric price. Views at indices past items.Count are left as they were.
	/// </summary>
	private void LoadItems(List<BankLibItem> items, NewBankWindowItem[] bankWindowItems, GameObject _prefab, bool clearItems = false)
	{
		if (clearItems)
			_items.Clear();
		
		for (int i= 0; i < items.Count; i++)
		{
			var item = bankWindowItems[i];
			item.gameObject.SetActive(true);
			var priceToStr = SetPriceWithLocalizeToItem(items[i]);
			var price = SetPriceWithItem(items[i]);
			item.Load(items[i], priceToStr, price, str => { _itemsClicked = true; }, this, _socialImage);
			_items.Add(item);
		}
	}
	
	/// <summary>
	/// If the highest payment is below the first price, takes from the start. Otherwise it takes
	/// from i+1 for the first i where price[i] ≤ maxPaid &lt; price[i+1] and at least three entries
	/// follow i. Example: prices 1,2,5,10,20,50 and maxPaid 5 match at i=2, which leaves three
	/// entries, so the range starts at index 3. If fewer than three entries follow i first, it
	/// falls back to the range starting at _bankSingleItemsCount.
	/// </summary>
	private List<BankLibItem> GetSingleItems(List<BankLibItem> bankLibItems)
	{
		List<BankLibItem> result = new List<BankLibItem>();
		float maxPaid = UserData.Instance.GetMaxPaid();
		
		if (maxPaid < bankLibItems[0].price)
		{
			result.AddRange(bankLibItems.GetRange(0, _bankSingleItemsCount));
			return result;
		}

		for (int i = 0; i < bankLibItems.Count; i++)
		{
			if (maxPaid >= bankLibItems[i].price && maxPaid < bankLibItems[i+1].price && bankLibItems.Count - (i+1) >= 3)
			{
				result.AddRange(bankLibItems.GetRange(i+1, _bankSingleItemsCount));
				break;
			}
			
			if (bankLibItems.Count - (i+1) < 3)
			{
				result.Clear();
				result.AddRange(bankLibItems.GetRange(_bankSingleItemsCount, _bankSingleItemsCount));
				break;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// If maxPaid is at most the first price, takes the first _bankSetItemsCount entries. Otherwise
	/// it returns the pair i, i+1 for the first i where price[i] ≤ maxPaid &lt; price[i+1], or the
	/// last two entries once maxPaid reaches the last price. Example: prices 5,10,20 with maxPaid
	/// 12 fail at i=0 and match at i=1, which returns the 10 and 20 entries.
	/// </summary>
	private List<BankLibItem> GetSetItems(List<BankLibItem> bankLibItems)
	{
		List<BankLibItem> result = new List<BankLibItem>();
		float maxPaid = UserData.Instance.GetMaxPaid();
		
		if (maxPaid <= bankLibItems[0].price)
		{
			result.AddRange(bankLibItems.GetRange(0, _bankSetItemsCount));
			return result;
		}

		for (int i = 0; i < bankLibItems.Count; i++)
		{
			if (maxPaid >= bankLibItems[i].price && maxPaid < bankLibItems[i+1].price)
			{
				result.Add(bankLibItems[i]);
				result.Add(bankLibItems[i+1]);
				break;
			}

			if (maxPaid >= bankLibItems[bankLibItems.Count-1].price)
			{
				result.Add(bankLibItems[bankLibItems.Count-2]);
				result.Add(bankLibItems[bankLibItems.Count-1]);
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Returns "$" plus the library price, unless the IAP manager is initialized; then it returns
	/// the store product's localized price string, looked up by the item's store identifier.
	/// </summary>
	private string SetPriceWithLocalizeToItem(BankLibItem item)
	{
		string priceToString = "$"+item.price;

		if (IAPManager.Instance.IsInitialized())
		{
			Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(item.StoreIdentifier);
			priceToString = product.metadata.localizedPriceString;
		}
		
		return priceToString;
	}
	
	/// <summary>
	/// Same lookup, but it returns the numeric localized price and falls back to the library price
	/// as a decimal.
	/// </summary>
	private decimal SetPriceWithItem(BankLibItem item)
	{
		decimal price = (decimal)item.price;

		if (IAPManager.Instance.IsInitialized())
		{
			Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(item.StoreIdentifier);
			price = product.metadata.localizedPrice;
		}
		
		return price;
	}
	
	private int CompareBankItems(BankLibItem one, BankLibItem two)
	{
		return one.order.CompareTo(two.order);
	}

	/// <summary>
	/// Descending order. It is used only to reverse each block for paying players in the
	/// more-offers view.
	/// </summary>
	private int ReverseCompareBankItems(BankLibItem one, BankLibItem two)
	{
		return two.order.CompareTo(one.order);
	}

	/// <summary>
	/// Views start from last to first, with delays that rise by 0.1 s from 0.2. With four views the
	/// last starts at 0.2 and the first at 0.5, and the close button's slide is then inserted at
	/// that final delay.
	/// </summary>
	public override void Show()
	{
		base.Show();
		Debug.Log("Bank window open");
		
		var sequence = DOTween.Sequence();
		float dt = 0.1f;
		
		for (int i = _items.Count - 1; i >= 0; i--)
		{
			dt += 0.1f;
			_items[i].Show(dt);
		}
		
		sequence.Insert(0.5f, _moreOffersItemTransform.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutBack, 1));
		sequence.Insert(dt, _closeBtn.GetComponent<RectTransform>().DOAnchorPosX(25, 0.5f).SetEase(Ease.OutBack, 2));

		// The event UI's offer timer is hidden while the store is open; OnClose asks it to try its
		// offers again.
		var eventUi = FindObjectOfType<EventUI>();
		if (eventUi != null)
		{
			eventUi.HideOfferTimer();
		}
	}

	/// <summary>
	/// Logs a close with bank id 0 only when no item was clicked. Then the location and event UIs,
	/// if present, try to show their offers.
	/// </summary>
	protected override void OnClose()
	{
		base.OnClose();
		
		if (!_itemsClicked)
		{
			LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, 0, LogTable.ActionLogTable.ActionLogTableStatus.close, _place);
		}
		
		var locationUi = FindObjectOfType<LocationUI>();
		if (locationUi != null)
		{
			locationUi.TryShowOffers();
		}
		
		var eventUi = FindObjectOfType<EventUI>();
		if (eventUi != null)
		{
			eventUi.TryShowOffers();
		}
	}

	/// <summary>
	/// Slides the more-offers item to y 1300 and every loaded view to y 1800, and moves the close
	/// button back to x −360. The completion callback fires when the 0.3 s button tween ends, while
	/// the 0.5 s tweens may still be running. The close callback from Load is invoked right away,
	/// not after the animation.
	/// </summary>
	protected override void CloseAnimation(Action onAnimateComplete)
	{
		_moreOffersItemTransform.DOAnchorPosY(1300, 0.5f);
		_closeBtn.GetComponent<RectTransform>().DOAnchorPosX(-360, 0.3f)
			.OnComplete(() => { onAnimateComplete.Invoke(); });
		
		foreach (var item in _items)
		{
			item.GetComponent<RectTransform>().DOAnchorPosY(1800, 0.5f);
		}

		_onCloseCallback?.Invoke();
	}

	/// <summary>
	/// Called by an item on click, so that no button responds while the purchase is pending.
	/// </summary>
	public void RemoveAllListeneres()
	{
		foreach (var item in _items)
		{
			item.RemoveListener();
		}
		_closeBtn.onClick.RemoveAllListeners();
		_moreOffersButton.onClick.RemoveAllListeners();
		_completeButton.onClick.RemoveAllListeners();
	}
	
	/// <summary>
	/// Counterpart of RemoveAllListeneres. It runs after a failed or cancelled purchase, after the
	/// complete drop is shown, and when an item's buy cannot start.
	/// </summary>
	public void SetAllListeners()
	{
		foreach (var item in _items)
		{
			item.SetListener();
		}
		_closeBtn.onClick.AddListener(Close);
		_moreOffersButton.onClick.AddListener(OnMoreOffersButtonClick);
		_completeButton.onClick.AddListener(OnCompleteDrop);
	}

	/// <summary>
	/// Window buttons only; each item's buy button gets its listener in NewBankWindowItem.Load.
	/// </summary>
	private void SetListenersOnLoad()
	{
		_closeBtn.onClick.AddListener(Close);
		_moreOffersButton.onClick.AddListener(OnMoreOffersButtonClick);
		_completeButton.onClick.AddListener(OnCompleteDrop);
	}

	/// <summary>
	/// Reloads entries 6–11 into the scrollable set views and 0–5 into the scrollable single views.
	/// Each block is reversed by order when the player has paid anything. The main layout slides to
	/// x 2500 over one second and is then deactivated. The scroll area is reset to its start, and
	/// its parent slides to x 0 over two seconds.
	/// </summary>
	private void OnMoreOffersButtonClick()
	{
		bool isPayer = UserData.Instance.GetMaxPaid() > 0;
		List<BankLibItem> mainLayoutItems = _libraryItems.GetRange(LIB_ITEMS*0, LIB_ITEMS);
		List<BankLibItem> scrollableItems = _libraryItems.GetRange(LIB_ITEMS*1, LIB_ITEMS);

		if (isPayer)
		{
			mainLayoutItems.Sort(ReverseCompareBankItems);
			scrollableItems.Sort(ReverseCompareBankItems);
		}
		
		LoadAllItems(scrollableItems, mainLayoutItems);
		
		_mainLayoutGroup.DOAnchorPosX(2500, 1f)
			.OnComplete(() =>
			{
				_mainLayoutGroup.gameObject.SetActive(false);		
			});

		_scrollableMainGroup.GetComponentInParent<ScrollRect>().horizontalNormalizedPosition = 0;
		_scrollableMainGroup.transform.parent.GetComponent<RectTransform>().DOAnchorPosX(0, 2);
	}
}
