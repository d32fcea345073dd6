/*
 * Shows a chest's possible rewards. Load reads the drop list, an event type string and a close
 * callback from options. SetDropInfo then shows skin rarities, crystal and key ranges and a boost
 * range, each shown entry raising _activeItemsCount. With fewer than three entries, two spacer
 * rects pad both ends. The about texts depend on whether the type is "auto" or "simple". A
 * coroutine on the MainBehavior singleton sets the skin spacing from the count and forces the
 * layout to rebuild over two frames. The close button calls base.Close and then the callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventChestDropInfo : WindowController
{
    [SerializeField]
    private TMP_Text _title;
    
    [SerializeField]
    private Button _closeBtn;

    [SerializeField]
    private TMP_Text _aboutText;

    [SerializeField]
    private TMP_Text _aboutText2;

    [Header("Skins"), SerializeField]
    private List<SkinChestsAboutWindowSkinDropItem> _skins;

    [Header("Crystals")]
    [SerializeField]
    private TMP_Text _crystalCountText;

    [SerializeField]
    private GameObject _crystal;

    [Header("Keys")]
    
    [SerializeField]
    private TMP_Text _keysCountText;

    [SerializeField]
    private GameObject _key;
    
    [Header("Boosts")]
    
    [SerializeField]
    private TMP_Text _boostCountText;

    [SerializeField]
    private GameObject _boost;

    [SerializeField]
    private RectTransform _invisibleItem;

    [SerializeField]
    private RectTransform _invisibleItem2;

    [SerializeField]
    private HorizontalLayoutGroup _layout;

    [SerializeField]
    private HorizontalLayoutGroup _layoutSkins;

    [SerializeField]
    private float _skinSpacingDefault;

    /// <summary>
    /// This spacing is used once the active entry count reaches _maxDefaultSpacingCol.
    /// </summary>
    [SerializeField]
    private float _skinSpacingAll = -195f;

    [SerializeField]
    private float _maxDefaultSpacingCol = 6f;

    private WaitForEndOfFrame _waitFrame = new WaitForEndOfFrame();

    private string _eventType;
    private List<DropData> _drop;
    private System.Action _onClose;
    /// <summary>
    /// This counts shown reward entries; the Set methods raise it, and the padding and spacing read
    /// it.
    /// </summary>
    private int _activeItemsCount;

    public override void Load(object[] options)
    {
        base.Load();
        // The options order is [0] List<DropData>, [1] event type string, [2] Action, and each
        // cast throws on a wrong type.
        _drop = (List<DropData>)options[0];
        _eventType = (string)options[1];
        _onClose = (System.Action)options[2];

        foreach (SkinChestsAboutWindowSkinDropItem item in _skins)
        {
            item.Init();
        }

        // This must run before UpdateLayout starts, because the spacing reads _activeItemsCount.
        SetDropInfo();

        AddListeners();
        _title.text = Localization.Instance.locale.windows.events.chestWindowTitle;

        // Any other type string leaves both about texts as they were.
        if(_eventType == "auto")
        {
            _aboutText.text = Localization.Instance.locale.windows.autoEvent.chestInfoAbout1;
            _aboutText2.text = Localization.Instance.locale.windows.autoEvent.chestInfoAbout2;
        }
        else if(_eventType == "simple")
        {
            _aboutText.text = Localization.Instance.locale.windows.events.chestInfoAbout1;
            _aboutText2.text = Localization.Instance.locale.windows.events.chestInfoAbout2;
        }

        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(UpdateLayout());
    }

    private IEnumerator UpdateLayout()
    {
        // For example, 6 entries with a limit of 6 picks _skinSpacingAll (-195 by default).
        _layoutSkins.spacing = _activeItemsCount >= _maxDefaultSpacingCol ? _skinSpacingAll : _skinSpacingDefault;
        // The wait lets sizes settle before the forced rebuild, and turning the layout off for a
        // frame and on again makes it recompute.
        yield return _waitFrame;
        _layout.SetLayoutHorizontal();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_layout.GetComponent<RectTransform>());
        _layout.gameObject.SetActive(false);
        yield return _waitFrame;
        _layout.gameObject.SetActive(true);
    }

    public void AddListeners()
    {
        // Removing first keeps repeated calls from stacking CloseByCloseBtn.
        RemoveListeners();
        _closeBtn.onClick.AddListener(CloseByCloseBtn);
    }

    public void RemoveListeners()
    {
        _closeBtn.onClick.RemoveAllListeners();
    }

    public override void Show()
    {
        base.Show();
        ShowAnimForElement(_closeBtn.gameObject, .3F);
    }

    private void SetDropInfo()
    {
        SetSkinsDropInfo();

        SetCurrencyInfo(Price.Currency.Crystal);
        SetCurrencyInfo(Price.Currency.Key);

        SetBoostsDropInfo();

        if(_activeItemsCount < 3)
        {
            // For example, 1 entry gives 2 missing, so both spacers become 220×220 and are placed
            // first and last.
            var invisibleItemsCount = 3 - _activeItemsCount;
            var invisibleItemSize = 110 * invisibleItemsCount;
            var sizeDelta = new Vector2(invisibleItemSize, invisibleItemSize);
            _invisibleItem.sizeDelta = sizeDelta;
            _invisibleItem2.sizeDelta = sizeDelta;

            _invisibleItem.gameObject.SetActive(true);
            _invisibleItem.SetAsFirstSibling();
            _invisibleItem2.gameObject.SetActive(true);
            _invisibleItem2.SetAsLastSibling();
        }
    }

    private void SetSkinsDropInfo()
    {
        foreach (DropData item in _drop)
        {
            if (item.data.skinRarity == null)
                continue;

            foreach (DropData.Data.DropDataSkin item1 in item.data.skinRarity)
            {
                // Find takes the first item of the matching rarity, and the Setted check counts
                // each rarity once even when several drops list it.
                var drop = _skins.Find(o => o.SkinRarity == (PetSkinLibrary.Rarity)item1.skinRarity);
                if (drop != null && !drop.Setted)
                {
                    drop.SetSkinsDropInfo();
                    _activeItemsCount++;
                }
            }
        }

        foreach (DropData item in _drop)
        {
            if (item.data.skin == null || item.data.skin.Length == 0)
                continue;

            foreach (DropData.Data.DropDataSkinPet item1 in item.data.skin)
            {
                // Concrete skin ids are mapped to a rarity through user data, and the shared
                // Setted check keeps a rarity already shown by the first pass from being counted
                // again.
                var rarity = UserData.Instance.petSkin.GetSkinRarity(item1.id);
                var drop = _skins.Find(o => o.SkinRarity == rarity);
                if (drop != null && !drop.Setted)
                {
                    drop.SetSkinsDropInfo();
                    _activeItemsCount++;
                }
            }
        }
    }

    private void SetCurrencyInfo(Price.Currency currency)
    {
        // int.MaxValue and 0 serve as the "none found" pair that SetCrystal and SetKey test for.
        int minCount = int.MaxValue;
        int maxCount = 0;

        foreach (DropData item in _drop)
        {
            if (item.data.currency == null || item.data.currency.Length == 0)
                continue;

            // minCount keeps the lowest amount across drops while maxCount adds up each drop's
            // highest. For example, drops of {5,10} and {20} crystals give a min of 5 and a max of
            // 30, shown as "5-30".
            var currencies = item.data.currency.Where(o => o.currency == (int)currency).ToList();

            if (currencies == null || currencies.Count == 0)
                continue;

            var min = currencies.Min(o => o.count);
            if (min < minCount)
                minCount = min;

            var max = currencies.Max(o => o.count);
            maxCount += max;
        }

        // For Paw and any unlisted currency, the range is computed but nothing is shown.
        switch (currency)
        {
            case Price.Currency.Paw:
                break;
            case Price.Currency.Crystal:
                SetCrystal(minCount, maxCount);
                break;
            case Price.Currency.Key:
                SetKey(minCount, maxCount);
                break;
            default:
                break;
        }
    }

    private void SetCrystal(int minCount, int maxCount)
    {
        // The untouched pair means no drop held this currency, so the icon is hidden and not
        // counted, though the text is still written.
        if (minCount == int.MaxValue && maxCount == 0)
        {
            _crystal.gameObject.SetActive(false);
        }
        else
        {
            _activeItemsCount++;
        }

        // When min and max are equal, a single number is shown.
        _crystalCountText.text = minCount == maxCount ? maxCount.ToString() : string.Format("{0}-{1}", minCount, maxCount);
    }

    private void SetKey(int minCount, int maxCount)
    {
        if (minCount == int.MaxValue && maxCount == 0)
        {
            _key.gameObject.SetActive(false);
        }
        else
        {
            _activeItemsCount++;
        }

        _keysCountText.text = minCount == maxCount ? maxCount.ToString() : string.Format("{0}-{1}", minCount, maxCount);
    }

    private void SetBoostsDropInfo()
    {
        int minCount = int.MaxValue;
        int maxCount = 0;

        foreach (DropData item in _drop)
        {
            if (item.data.boost == null || item.data.boost.Length == 0)
                continue;

            // minCount is the lowest across drops, while maxCount takes the highest of the last
            // drop that has boosts. For example, {1,3} then {2} gives "1-2".
            var min = item.data.boost.ToList().Min(o => o.count);
            if (min < minCount)
                minCount = min;

            var max = item.data.boost.ToList().Max(o => o.count);
            maxCount = max;
        }

        if (minCount == int.MaxValue && maxCount == 0)
        {
            _boost.gameObject.SetActive(false);
        }
        else
        {
            _activeItemsCount++;
        }

        _boostCountText.text = minCount == maxCount ? maxCount.ToString() : string.Format("{0}-{1}", minCount, maxCount);
    }

    public void CloseByCloseBtn()
    {
        // The window closes first, and then the callback from Load runs if it was given.
        base.Close();

        if (_onClose != null) _onClose();
    }

    public void CloseByBuyBtn()
    {
       
    }
}
