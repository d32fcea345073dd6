/*
 * Shows a purchase popup for a single boost during a level. Load reads the boost and a close
 * callback from options, finds the market entry whose drop contains that boost, and fills in the
 * title, description, icon, price, currency and pack count. Show puts the image and both buttons
 * in a hidden start state, then animates them in while the hard-money panel is shown. A buy click
 * either charges the market price and grants the boost, or opens the bank when funds fall short.
 * Closing runs the callback and hides the panel again.
 */
using System;
using DG.Tweening;
using Garmerel.Server;
using UnityEngine;
using UnityEngine.UI;

public class BoostBuyWindow : WindowController
{
    [SerializeField] private Button _closeBtn;
    [SerializeField] private Button _buyBtn;
    [SerializeField] private Text _itemTitle;
    [SerializeField] private Text _description;
    [SerializeField] private Image _image;
    [SerializeField] private Text _price;
    [SerializeField] private CurrencyImage _curImage;
    [SerializeField] private Text _count;
    [SerializeField] private TMPro.TMP_Text _title;

    /// <summary>
    /// Boost being sold; its id selects both the icon and the market entry.
    /// </summary>
    private BoostLibItem _libItem;
    /// <summary>
    /// Market entry whose drop contains this boost; it supplies the price and how many boosts one
    /// purchase adds.
    /// </summary>
    private MarketLibItem _marketLibItem;
    /// <summary>
    /// Runs once on close, whether or not anything was bought.
    /// </summary>
    private Action _callback;

    public override void Load(object[] options)
    {
        base.Load();

        // options[0] must be a BoostLibItem and options[1] an Action; the casts throw on other
        // types, while a null callback is allowed because OnClose checks for it.
        _libItem = (BoostLibItem)options[0];
        _callback = (Action)options[1];

        // Every later line reads _marketLibItem, so Load expects a market entry to exist for this
        // boost id.
        _marketLibItem = MarketLibrary.Instance.FindItemWithDropBoost(_libItem.id);

        _itemTitle.text = _libItem.title;
        _description.text = _libItem.description;
        SetIcon();

        _price.text = _marketLibItem.Price.Count.ToString();
        _curImage.Load(_marketLibItem.Price);

        _count.text = _marketLibItem.GetDropBoostCount(_libItem.id).ToString();

        _closeBtn.onClick.AddListener(Close);
        _buyBtn.onClick.AddListener(OnBuyClick);

        _title.text = Localization.Instance.locale.windows.boostBuy.title;
    }

    private void SetIcon()
    {
        // The icon path is built from the id: for example, id 3 loads Pictures/Boosts/boost_3 from
        // a Resources folder.
        _image.sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + _libItem.id);
    }

    /// <summary>
    /// Puts the parents of the image and both buttons in their start state, transparent and at
    /// double size, so the Show tweens fade and shrink them into place.
    /// </summary>
    private void InitAnimation()
    {
        var cg = _image.transform.parent.GetComponent<CanvasGroup>();
        cg.alpha = 0;

        cg = _closeBtn.transform.parent.GetComponent<CanvasGroup>();
        cg.alpha = 0;

        cg = _buyBtn.transform.parent.GetComponent<CanvasGroup>();
        cg.alpha = 0;

        _image.transform.parent.transform.localScale = new Vector3(2, 2, 2);
        _closeBtn.transform.parent.transform.localScale = new Vector3(2, 2, 2);
        _buyBtn.transform.parent.transform.localScale = new Vector3(2, 2, 2);
    }

    public override void Show()
    {
        // Must run before base.Show so the elements are already hidden and enlarged on the first
        // visible frame.
        InitAnimation();
        base.Show();

        // Each element fades in over 0.2 s while shrinking from 2 to 0.9, then bounces to 1.05 and
        // 0.95 and settles at 1, taking 0.6 s in all. The image and buy button run from 0.2 s to
        // 0.8 s; the close button starts 0.1 s later and ends at 0.9 s.
        var seq = DOTween.Sequence();
        var delay = 0.2f;

        seq.Insert(delay, _image.transform.parent.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutQuad));
        seq.Insert(delay, _image.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.2f, _image.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.35f, _image.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.50f, _image.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.OutQuad));

        delay = 0.2f;
        seq.Insert(delay, _buyBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutQuad));
        seq.Insert(delay, _buyBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.2f, _buyBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.35f, _buyBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.50f, _buyBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.OutQuad));

        delay = 0.3f;
        seq.Insert(delay, _closeBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutQuad));
        seq.Insert(delay, _closeBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.2f, _closeBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.35f, _closeBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutQuad));
        seq.Insert(delay + 0.50f, _closeBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.OutQuad));


        // The hard-money panel stays visible while the window is open; OnClose hides it.
        FindObjectOfType<LevelScreen>().ShowHardMoneyPanel();

        // Fires only after the whole sequence, including the close button's later tweens, has
        // finished.
        seq.OnComplete(() => { UserData.Instance.money.onMoneyChange.Invoke(-1, 0.01f); });
    }

    private void OnBuyClick()
    {
        // The same Price is used for the check and the charge, so the boost is granted only after
        // the full price is deducted.
        if (UserData.Instance.money.TestCovers(_marketLibItem.Price))
        {
            UserData.Instance.money.SubtractMoney(_marketLibItem.Price);
            // Adds as many boosts as the market entry's drop holds for this id, not just one.
            UserData.Instance.boost.AddBoost(_libItem.id, _marketLibItem.GetDropBoostCount(_libItem.id), true);

            // Records the purchase with the current level id and order, the price split into paws
            // and crystals, the turns left, and the level conditions' ids and percentages.
            LogManager.Instance.Table.AddBoostBuy(LevelScreen.levelId, LevelLibrary.Instance.GetItem(LevelScreen.levelId).order, _libItem.id, _marketLibItem.Price.GetPaws(), _marketLibItem.Price.GetCrystals(), LogTable.ActionLogTable.BoostBuyPlace.in_level_boost_buy, LevelScreen.Instance.Level.RealTurnsLeft, LevelScreen.Instance.Level.conditionManager.GetIds(), LevelScreen.Instance.Level.conditionManager.GetPercentages());

            int boostId = _libItem.id;
            int crystalsCount = _marketLibItem.Price.GetCrystals();

            FacebookEventManager.LogSoftMoneySpent(boostId, "boost", crystalsCount);
            AppsFlyerHelper.LogSoftMoneySpent(boostId, "boost", crystalsCount);
            Debug.Log("Level boost buy");

            // Accumulates the crystals spent during this level.
            LevelScreen.Instance.Level.totalHardSpend += _marketLibItem.Price.GetCrystals();

            // The sync is requested only after the money and boost changes have been applied.
            Close();
            RequestSync.Default();
        }
        else
        {
            // Not enough money: the level UI is hidden while the bank window is open and is
            // restored by the bank's close callback; this window stays open.
            LevelScreen.Instance.HideUI();
            WindowsManager.Instance.ShowBankWindow(() => LevelScreen.Instance.ShowUI());
            LevelScreen.Instance.ShowHardMoneyPanel();
        }
    }

    protected override void OnClose()
    {
        if (_callback != null)
            _callback();
        // Undoes the ShowHardMoneyPanel call made in Show.
        FindObjectOfType<LevelScreen>().HideHardMoneyPanel();
        base.OnClose();
    }
}
