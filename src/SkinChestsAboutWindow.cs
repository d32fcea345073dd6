/*
 * Fills an information window about a skin chest's possible drops and keeps its layout tidy. Load
 * takes the chest source, a fallback purchasable and a close callback, and prepares the shared
 * chest controller. It then reads the chest's drop list and counts how many reward slots it turns
 * on: skin rarity slots, crystals, keys and boosts. When more than _maxDefaultSpacingCol slots are
 * shown, the skin row uses tighter spacing and the skin labels are hidden. Closing runs through
 * either the close button or the buy button, and the buy path only closes when the price can be
 * paid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class SkinChestsAboutWindow : WindowController
{
	[SerializeField] private TMP_Text _title;
	[SerializeField] private Button _closeBtn;
	[SerializeField] private TMP_Text _aboutText;

	[Header("Skins")]

	[SerializeField] private List<SkinChestsAboutWindowSkinDropItem> _skins;

	[Header("Crystals")]

	[SerializeField] private TMP_Text _crystalCountText;
	[SerializeField] private GameObject _crystal;

	[Header("Keys")]

	[SerializeField] private TMP_Text _keysCountText;
	[SerializeField] private GameObject _key;

	[Header("Boosts")]

	[SerializeField] private TMP_Text _boostCountText;

	/// <summary>
	/// Negative spacing makes the skin slots overlap when many items are shown; it replaces
	/// _skinSpacingDefault only above _maxDefaultSpacingCol.
	/// </summary>
	[SerializeField] private float _skinSpacingAll = -195f;

	[SerializeField] private SkinChestControllerBase _skinChestBase;

	[SerializeField] private HorizontalLayoutGroup _layout;
	[SerializeField] private HorizontalLayoutGroup _layoutSkins;
	[SerializeField] private float _skinSpacingDefault;
	[SerializeField] private float _maxDefaultSpacingCol = 4;

	private WaitForEndOfFrame _waitFrame = new WaitForEndOfFrame();

	private SkinChestController _skinChestSource;
	private Action _onClose;
	/// <summary>
	/// Counts every slot turned on by the SetSkins, SetCrystal, SetKey and SetBoosts steps, and
	/// sets spacing and whether skin labels show. It is never reset here, so it builds up over
	/// repeated Load calls on the same instance.
	/// </summary>
	private int _activeItemsCount = 0;

	/// <summary>
	/// options must hold, in order, a SkinChestController (may be null), an IPurchasable that is
	/// used only when the controller is null, and the Action to run on close.
	/// </summary>
	public override void Load(object[] options)
	{
		base.Load();

		_skinChestSource = (SkinChestController)options[0];
		IPurchasable purchasable = (IPurchasable)options[1];

		_onClose = (Action)options[2];

		// _skinChestBase must be loaded and initialized before SetDropInfo, because that method
		// reads its Drop and availability checks.
		_skinChestBase.Load(_skinChestSource != null ? _skinChestSource.PurchasableItem : purchasable);
		_skinChestBase.Initialize();

		// Init hides every rarity slot first, so that only the slots SetDropInfo fills are shown.
		foreach (SkinChestsAboutWindowSkinDropItem item in _skins)
		{
			item.Init();
		}

		SetDropInfo();
		AddListeners();

		_title.text = Localization.Instance.locale.windows.skinChestAbout.title;
		_aboutText.text = Localization.Instance.locale.windows.skinChestAbout.about;

		// Runs as a coroutine on MainBehavior.Instance, not on this component. The layout work
		// waits a frame for the newly shown slots.
		MainBehavior.Instance.StartCoroutine(UpdateLayout());
	}

	private System.Collections.IEnumerator UpdateLayout()
	{
		// For example, with 3 rarity slots plus crystals and keys the count is 5, which is above
		// 4, so the row uses _skinSpacingAll.
		_layoutSkins.spacing = _activeItemsCount > _maxDefaultSpacingCol ? _skinSpacingAll : _skinSpacingDefault;

		yield return _waitFrame;

		_layout.SetLayoutHorizontal();
		LayoutRebuilder.ForceRebuildLayoutImmediate(_layout.GetComponent<RectTransform>());
		// After the forced rebuild, the group is switched off and then back on one frame later.
		_layout.gameObject.SetActive(false);

		yield return _waitFrame;

		_layout.gameObject.SetActive(true);
	}

	public void AddListeners()
	{
		// Clearing first means that repeated calls do not stack a second handler on the buttons.
		RemoveListeners();

		_skinChestBase.AddListeners(CloseByBuyBtn);

		_closeBtn.onClick.AddListener(CloseByCloseBtn);
	}

	public void RemoveListeners()
	{
		_skinChestBase.RemoveListeners();

		_closeBtn.onClick.RemoveAllListeners();
	}

	public override void Show()
	{
		base.Show();

		ShowAnimForElement(_closeBtn.gameObject);
	}

	private void SetDropInfo()
	{
		List<DropData> drop = _skinChestBase.Drop;
		// Uses the first drop entry that lists at least one nested skin chest. Each of the four
		// steps below walks those nested chests through SkinChestLibrary.
		DropData itemsDrop = drop.Find(o => o.data.skinChest != null && o.data.skinChest.Length > 0);

		DropData.Data.DropDataSkinChest[] skinChests = itemsDrop.data.skinChest;

		SetSkinsDropInfo(skinChests);
		SetCurrencyInfo(Price.Currency.Crystal, skinChests);
		SetCurrencyInfo(Price.Currency.Key, skinChests);
		SetBoostsDropInfo(skinChests);

		// Runs after all four counts, so the check sees the final total.
		if (_activeItemsCount > _maxDefaultSpacingCol)
		{
			foreach (SkinChestsAboutWindowSkinDropItem skin in _skins)
			{
				skin.HideSkinText();
			}
		}
	}

	#region Skins

	private void SetSkinsDropInfo(DropData.Data.DropDataSkinChest[] skinChests)
	{
		bool isSkinChest = _skinChestBase.CanBuyWithoutSkin && !_skinChestBase.IsSkinAvaible;

		foreach (DropData.Data.DropDataSkinChest skinChest in skinChests)
		{
			SkinChestLibItem libItem = SkinChestLibrary.Instance.GetItem(skinChest.id);

			if (libItem == null)
			{
				continue;
			}

			DropData chestDrop = libItem.allDrop;

			if (chestDrop.data.skinRarity == null)
			{
				continue;
			}

			SetSkinsDropInfoRarity(chestDrop);
			SetSkinsDropInfoSkins(chestDrop);
		}
	}

	private void SetSkinsDropInfoRarity(DropData chestDrop)
	{
		if (chestDrop.data.skinRarity == null)
		{
			return;
		}

		foreach (DropData.Data.DropDataSkin item in chestDrop.data.skinRarity)
		{
			// Matches a slot by the rarity's integer value. The Setted check means a rarity that
			// appears in several chests turns on and counts its slot only once.
			SkinChestsAboutWindowSkinDropItem itemDrop = _skins.Find(o => (int)o.SkinRarity == item.skinRarity);

			if (itemDrop != null
				&& !itemDrop.Setted)
			{
				// The slot is marked sold when the controller reports no skins still available at
				// that rarity.
				itemDrop.SetSkinsDropInfo(!_skinChestBase.IsSkinAvaibleByRarity((PetSkinLibrary.Rarity)item.skinRarity));
				_activeItemsCount++;
			}
		}
	}

	private void SetSkinsDropInfoSkins(DropData chestDrop)
	{
		if (chestDrop.data.skin == null)
		{
			return;
		}

		foreach (DropData.Data.DropDataSkinPet skinPet in chestDrop.data.skin)
		{
			PetSkinLibItem skinLibItem = PetSkinLibrary.Instance.GetItem(skinPet.id);

			if (skinLibItem == null)
			{
				continue;
			}

			// Individual skins are mapped to the slot for their library rarity, so they share the
			// same once-only guard as the rarity entries.
			SkinChestsAboutWindowSkinDropItem itemDrop = _skins.Find(o => o.SkinRarity == skinLibItem.Rarity);

			if (itemDrop != null
				&& !itemDrop.Setted)
			{
				itemDrop.SetSkinsDropInfo(!_skinChestBase.IsSkinAvaibleByRarity(skinLibItem.Rarity));
				_activeItemsCount++;
			}
		}
	}

	#endregion

	#region Currency

	/// <summary>
	/// min is the smallest single count across all chests, and max adds up each chest's largest
	/// count. For example, crystal counts {5,10} and {3,8} give min 3 and max 18, shown as "3-18".
	/// </summary>
	private void SetCurrencyInfo(Price.Currency currency, DropData.Data.DropDataSkinChest[] skinChests)
	{
		int min = int.MaxValue;
		int max = 0;

		foreach (DropData.Data.DropDataSkinChest skinChest in skinChests)
		{
			SkinChestLibItem libItem = SkinChestLibrary.Instance.GetItem(skinChest.id);

			if (libItem == null)
			{
				continue;
			}

			DropData chestDrop = libItem.allDrop;

			if (chestDrop.data.currency == null ||
				chestDrop.data.currency.Length == 0)
			{
				continue;
			}

			List<DropData.Data.DropDataCurrency> drop = chestDrop.data.currency.ToList().FindAll(o => o.currency == (int)currency);
			if (drop == null ||
				drop.Count == 0)
			{
				continue;
			}

			int minCurrency = drop.Min(o => o.count);
			if (minCurrency < min)
			{
				min = minCurrency;
			}

			int maxCurrency = drop.Max(o => o.count);
			max += maxCurrency;
		}

		switch (currency)
		{
			// Paw is collected but has no display.
			case Price.Currency.Paw:
				break;
			case Price.Currency.Crystal:
				SetCrystal(min, max);
				break;
			case Price.Currency.Key:
				SetKey(min, max);
				break;
		}
	}

	private void SetCrystal(int minCount, int maxCount)
	{
		// The untouched start values mean no chest drops this currency, so the icon is hidden. The
		// text is still written.
		if (minCount == int.MaxValue && maxCount == 0)
		{
			_crystal.SetActive(false);
		}
		else
		{
			_activeItemsCount++;
		}

		_crystalCountText.text = minCount == maxCount ? maxCount.ToString() : $"{minCount}-{maxCount}";
	}

	private void SetKey(int minCount, int maxCount)
	{
		if (minCount == int.MaxValue && maxCount == 0)
		{
			_key.SetActive(false);
		}
		else
		{
			_activeItemsCount++;
		}

		_keysCountText.text = minCount == maxCount ? maxCount.ToString() : $"{minCount}-{maxCount}";
	}

	#endregion

	#region Boosts

	private void SetBoostsDropInfo(DropData.Data.DropDataSkinChest[] skinChests)
	{
		// Works in the same way as SetCurrencyInfo, but reads the boost entries and has no
		// currency filter.
		int min = int.MaxValue;
		int max = 0;

		foreach (DropData.Data.DropDataSkinChest skinChest in skinChests)
		{
			SkinChestLibItem libItem = SkinChestLibrary.Instance.GetItem(skinChest.id);

			if (libItem == null)
			{
				continue;
			}

			DropData chestDrop = libItem.allDrop;

			if (chestDrop.data.boost == null ||
				chestDrop.data.boost.Length == 0)
			{
				continue;
			}

			int minCurrency = chestDrop.data.boost.ToList().Min(o => o.count);
			if (minCurrency < min)
			{
				min = minCurrency;
			}

			int maxCurrency = chestDrop.data.boost.ToList().Max(o => o.count);
			max = maxCurrency;
		}

		if (min == int.MaxValue && max == 0)
		{
			_boostCountText.gameObject.SetActive(false);
		}
		else
		{
			_activeItemsCount++;
		}

		_boostCountText.text = min == max ? max.ToString() : $"{min}-{max}";
	}

	#endregion

	#region Close

	public void CloseByCloseBtn()
	{
		base.Close();

		_onClose?.Invoke();
	}

	/// <summary>
	/// Does nothing without a source controller. The window closes only when there is no market
	/// item or the user's money covers its price, but OnBuy is called in either case.
	/// </summary>
	public void CloseByBuyBtn()
	{
		if (_skinChestSource != null)
		{
			if (_skinChestBase.MarketLibItem == null || UserData.Instance.money.TestCovers(_skinChestBase.MarketLibItem.Price))
			{
				base.Close();
			}

			_skinChestSource.OnBuy();
		}
	}

	#endregion

	private class SkinView
	{
		public Sprite skin;
		public Sprite border;
	}
}
