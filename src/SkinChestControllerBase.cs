using ZalmeNex;
using Facebook.Unity;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class SkinChestControllerBase : MonoBehaviour
{
    public Button BuyButton => _buyBtn;
    public MarketLibItem MarketLibItem { get; private set; }
    public BankLibItem BankLibItem { get; private set; }
    public IPurchasable PurchasableItem { get; private set; }
    public List<DropData> Drop { get; private set; }

    public bool IsSkinAvaible { get; set; }
    private bool IsSimpleSkinAvaible { get; set; }
    private bool IsRareSkinAvaible { get; set; }
    private bool IsGreatSkinAvaible { get; set; }
    private bool IsSpecialSkinAvaible { get; set; }

    public bool CanBuyWithoutSkin { get; private set; }
    public bool IsFree { get; private set; }

    [SerializeField] private Button _buyBtn;
    

    [Header("Price")]
    [SerializeField] private GameObject _crystal;
    [SerializeField] private GameObject _socialImage;
    [SerializeField] private Sprite _okImage;
    [SerializeField] private Sprite _vkImage;
    [SerializeField] private Text _priceText;

    private WaitForSeconds _waitFor5 = new WaitForSeconds(5f);
    private Coroutine _freeCoroutine;

    private decimal _price;

    private UnityAction onBuyListener;

    public bool IsSkinAvaibleByRarity(PetSkinLibrary.Rarity rarity)
    {
        switch(rarity)
        {
            case PetSkinLibrary.Rarity.Simple:
                return IsSimpleSkinAvaible;

            case PetSkinLibrary.Rarity.Rare:
                return IsRareSkinAvaible;

            case PetSkinLibrary.Rarity.Great:
                return IsGreatSkinAvaible;

            case PetSkinLibrary.Rarity.HalloweenEvent:
            case PetSkinLibrary.Rarity.HalloweenChest:
                return IsSpecialSkinAvaible;
        }

        return false;
    }

    public bool Load(int marketId, int bankId)
    {
        if(marketId != 0)
        {
            MarketLibItem = MarketLibrary.Instance.GetItem(marketId);
            PurchasableItem = MarketLibItem;

            if (MarketLibItem.drop != null)
            {
                Drop = MarketLibItem.drop.ToList();
            }
        }
        else if(bankId != 0)
        {
            BankLibItem = BankLibrary.Instance.GetItem(bankId);
            PurchasableItem = BankLibItem;

            if (BankLibItem.drop != null)
            {
                Drop = BankLibItem.drop.ToList();
            }
        }

        if(MarketLibItem == null && BankLibItem == null)
        {
            return false;
        }

        return true;
    }

    public bool Load(IPurchasable item)
    {
        if (item is MarketLibItem)
        {
            MarketLibItem = item as MarketLibItem;
            if (MarketLibItem.drop != null)
            {
                Drop = MarketLibItem.drop.ToList();
            }
        }
        else if (item is BankLibItem)
        {
            BankLibItem = item as BankLibItem;
            if (BankLibItem.drop != null)
            {
                Drop = BankLibItem.drop.ToList();
            }
        }

        if (MarketLibItem == null && BankLibItem == null)
        {
            return false;
        }

        return true;
    }

    public void Initialize()
    {
        CanBuyWithoutSkin = SettingsLibrary.Instance.client.skinChests.buyWithoutSkins;

        if (MarketLibItem != null)
        {
            if (MarketLibItem.Price.Count == 0)
            {
                SetFreeState();
            }
            else
            {
                _priceText.text = MarketLibItem.Price.Count.ToString();
                _crystal.SetActive(true);
            }
        }
        else
        {
            _priceText.text = "$" + BankLibItem.price;
            _price = (decimal)BankLibItem.price;

            if (IAPManager.Instance.IsInitialized())
            {
                var product = IAPManager.Instance.storeController.products.WithStoreSpecificID(BankLibItem.StoreIdentifier);

                if (product == null || product.metadata.localizedPriceString == string.Empty)
                {
                    Debug.LogWarning("SkinChestController: проблема с товаром в магазине");
                    return;
                }
                
                _priceText.text = product.metadata.localizedPriceString;
                _price = product.metadata.localizedPrice;
            }

            if (_priceText.text.Equals(string.Empty))
            {
                Debug.LogWarning("SkinChestController: цены нет");
                return;
            }

            try
            {
                string removedSymbols = string.Empty;
                _priceText.text = _priceText.text.Replace(" ", string.Empty);
                _priceText.text = _priceText.text.Replace("\u00a0", string.Empty);
                Regex regex = new Regex("[\\d\\.,]");
                removedSymbols = regex.Replace(_priceText.text, removedSymbols);

                decimal fakePrice = _price * (decimal)BankLibItem.fakePrice;
                fakePrice = Math.Round(fakePrice, 2, MidpointRounding.AwayFromZero);
            }
            catch (Exception e)
            {
                Debug.LogWarning("SkinChestController: " + e);
                Debug.LogWarning("SkinChestController: проблема с приведением фейковой цены к правильному виду");
            }
        }
        SetSkinNotSkinAvaibleState();
       
    }

    public void SetSkinNotSkinAvaibleState()
    {
        CalculateDropDataForItem();

        if (CanBuyWithoutSkin)
        {
            return;
        }
        
        if (!IsSkinAvaible)
        {
            if (_freeCoroutine != null)
            {
                StopCoroutine(_freeCoroutine);
            }
                
            _priceText.text = Localization.Instance.locale.windows.skinChests.sold;
            _buyBtn.interactable = false;
            _crystal.SetActive(false);
            _socialImage.SetActive(false);
        }
    }

    public List<DropData> CalculateDropDataForItem()
    {
        List<DropData> itemDropData = null;
        if (MarketLibItem != null)
        {
            itemDropData = MarketLibItem.drop?.ToList().DeepClone();
        }
        else if (BankLibItem != null)
        {
            itemDropData = BankLibItem.drop?.ToList().DeepClone();
        }

        if(itemDropData == null)
        {
            return null;
        }

        // Временный лист для рассчитанных данных по дропу скинов из сундуков
        List<DropData> calculatedDropData = new List<DropData>();

        // Преобразованный по весам и чанкам список для расчёта доступности скинов
        List<DropData> checkedDropData = new List<DropData>();

        // Сундуки скинов разной редкости, дропающиеся из этого предмета
        DropData skinChestDropData = itemDropData.Find(o => o.data.skinChest != null && o.data.skinChest.Length > 0);
        var skinChestDropDataData = skinChestDropData.data.skinChest;

        for (int i = 0; i < skinChestDropDataData.Length; i++)
        {
            var skinChestItem = SkinChestLibrary.Instance.GetItem(skinChestDropDataData[i].id);
            if(skinChestItem == null)
            {
                continue;
            }

            DropData skinChestDrop = skinChestItem.allDrop.DeepClone();
            UpdateDropDataByRarity(ref skinChestDrop);
            UpdateDropDataBySkins(ref skinChestDrop);

            checkedDropData.Add(skinChestDrop);

            var skinChestWeightedDrop = skinChestDrop.GetDropWithWeight();

            if(skinChestWeightedDrop.Count == 0)
            {
                continue;
            }

            skinChestWeightedDrop = skinChestWeightedDrop.OrderBy(o => o[0].Weight).ToList();
            
            float maxChanks = skinChestWeightedDrop.Sum(o => o[0].Weight);

            float chanks = UnityEngine.Random.Range(1, maxChanks + 1);

            List<IDropWeightable> chestWeightGroup = null;

            float count = 1;
            for (int j = 0; j < skinChestWeightedDrop.Count; j++)
            {
                IDropWeightable item = skinChestWeightedDrop[j][0];

                if (count <= chanks && chanks < (count + item.Weight))
                {
                    List<IDropWeightable[]> weightGroup = skinChestWeightedDrop.FindAll(o => o[0].Weight == item.Weight);
                    chestWeightGroup = weightGroup[UnityEngine.Random.Range(0, weightGroup.Count)].ToList();
                    break;
                }

                count += item.Weight;
            }

            if(chestWeightGroup == null)
            {
                continue;
            }

            chestWeightGroup = chestWeightGroup.OrderBy(o => o.InnerWeight).ToList();
            
            float maxChanksInner = chestWeightGroup.Sum(o => o.InnerWeight);

            float chanksInner = UnityEngine.Random.Range(1, maxChanksInner + 1);

            IDropWeightable skinDrop = null;

            count = 1;
            for (int j = 0; j < chestWeightGroup.Count; j++)
            {
                IDropWeightable item = chestWeightGroup[j];

                if (count <= chanksInner && chanksInner < (count + item.InnerWeight))
                {
                    List<IDropWeightable> weightGroup = chestWeightGroup.FindAll(o => o.InnerWeight == item.InnerWeight);
                    skinDrop = weightGroup[UnityEngine.Random.Range(0, weightGroup.Count)];
                    break;
                }

                count += item.InnerWeight;
            }

            if(skinDrop == null)
            {
                continue;
            }

            if (skinDrop is DropData.Data.DropDataSkinPet)
            {
                calculatedDropData.Add(new DropData()
                {
                    data = new DropData.Data()
                    {
                        skin = new[] { (skinDrop as DropData.Data.DropDataSkinPet) }
                    }
                });
            }

            if (skinDrop is DropData.Data.DropDataSkin)
            {
                calculatedDropData.Add(new DropData()
                {
                    data = new DropData.Data()
                    {
                        skinRarity = new[] { (skinDrop as DropData.Data.DropDataSkin) }
                    }
                });
            }

            if(skinDrop is DropData.Data.DropDataCurrency)
            {
                calculatedDropData.Add(new DropData()
                {
                    data = new DropData.Data()
                    {
                        currency = new[] { (skinDrop as DropData.Data.DropDataCurrency) }
                    }
                });
            }

            if (skinDrop is DropData.Data.DropDataBoost)
            {
                calculatedDropData.Add(new DropData()
                {
                    data = new DropData.Data()
                    {
                        boost = new[] { (skinDrop as DropData.Data.DropDataBoost) }
                    }
                });
            }
        }

        var resultList = StackDropData(calculatedDropData);
        DetermineSkinsAvaibility(checkedDropData);
        return resultList;
    }

    private static void UpdateDropDataBySkins(ref DropData chestDrop)
    {
        if (chestDrop.data.skin != null && chestDrop.data.skin.Length > 0)
        {
            var temp = new List<DropData.Data.DropDataSkinPet>();
            var all = chestDrop.data.skin;

#if !UNITY_EDITOR
            if (!UserData.Instance.events.UsualEvent.IsActiveOnServer)
            {
                var exepts = all.ToList().FindAll(o => PetSkinLibrary.Instance.IsEventSkin(o.id));
                all = all.Except(exepts).ToArray();
            }
#endif
            for (int j = 0; j < all.Length; j++)
            {
                DropData.Data.DropDataSkinPet skinPetDrop = all[j];

                var skinItem = PetSkinLibrary.Instance.GetItem(all[j].id);
                if (skinItem == null)
                {
                    continue;
                }

                if (!PetSkinHelper.IsSkinDropped(skinItem))
                {
                    if (!UserData.Instance.pets.IsEnabled(skinItem.pet))
                    {
                        continue;
                    }

                    temp.Add(skinPetDrop);
                }
            }

            chestDrop.data.skin = temp.Count > 0 ? temp.ToArray() : null;
        }
    }

    private static void UpdateDropDataByRarity(ref DropData chestDrop)
    {
        if (chestDrop.data.skinRarity != null && chestDrop.data.skinRarity.Length > 0)
        {
            var temp = new List<DropData.Data.DropDataSkin>();
            var all = chestDrop.data.skinRarity;

#if !UNITY_EDITOR
            if (!UserData.Instance.events.UsualEvent.IsActiveOnServer)
            {
                var exepts = all.ToList().FindAll(o => PetSkinLibrary.Instance.IsEventRarity((PetSkinLibrary.Rarity)o.skinRarity));
                all = all.Except(exepts).ToArray();
            }
#endif
            for (int j = 0; j < all.Length; j++)
            {
                DropData.Data.DropDataSkin all_j = all[j];

                if (!PetSkinHelper.IsAllDroppedByRarity((PetSkinLibrary.Rarity)all[j].skinRarity))
                {
                    temp.Add(all_j);
                }
            }

            chestDrop.data.skinRarity = temp.Count > 0 ? temp.ToArray() : null;
        }
    }

    private void DetermineSkinsAvaibility(List<DropData> checkedDropData)
    { 
        // Определяем, доступны ли скины
        IsSkinAvaible = checkedDropData.Exists(o => o.data.skinRarity != null && o.data.skinRarity.Length > 0);

        // Определяем, какие редкости и сундуки скинов доступны на данный момент
        foreach (DropData skinChestDrop in checkedDropData)
        {
            if (skinChestDrop.data.skinRarity == null)
            {
                continue;
            }

            foreach (var rarityDrop in skinChestDrop.data.skinRarity)
            {
                SetSkinAvaibleByRarity((PetSkinLibrary.Rarity)rarityDrop.skinRarity);
            }

            if (skinChestDrop.data.skin == null)
            {
                continue;
            }

            foreach (var skinDrop in skinChestDrop.data.skin)
            {
                var skinItem = PetSkinLibrary.Instance.GetItem(skinDrop.id);
                if (skinItem == null)
                {
                    continue;
                }

                SetSkinAvaibleByRarity(skinItem.Rarity);
            }
        }
    }

    private void SetSkinAvaibleByRarity(PetSkinLibrary.Rarity rarity)
    {
        switch (rarity)
        {
            case PetSkinLibrary.Rarity.Simple:
                IsSimpleSkinAvaible = true;
                break;

            case PetSkinLibrary.Rarity.Rare:
                IsRareSkinAvaible = true;
                break;

            case PetSkinLibrary.Rarity.Great:
                IsGreatSkinAvaible = true;
                break;

            case PetSkinLibrary.Rarity.HalloweenEvent:
            case PetSkinLibrary.Rarity.HalloweenChest:
                IsSpecialSkinAvaible = true;
                break;
        }
    }
    
    private List<DropData> StackDropData(List<DropData> calculatedDropData)
    {
        List<DropData> resultData = new List<DropData>();

        // Дроп валюты
        List<DropData> currencyDrop = calculatedDropData.FindAll(o => o.data.currency != null && o.data.currency.Length > 0);
        if(currencyDrop.Count > 0)
        {
            DropData stakedDrop = currencyDrop[0];
            for(int i = 1; i < currencyDrop.Count; i++)
            {
                stakedDrop.data.currency[0].count += currencyDrop[i].data.currency[0].count;
            }
            resultData.Add(stakedDrop);
            calculatedDropData.RemoveAll(currencyDrop.Contains);
        }

        // Дроп вещей
        List<DropData> boostDrop = calculatedDropData.FindAll(o => o.data.boost != null && o.data.boost.Length > 0);
        if (boostDrop.Count > 0) // и есть вещи в дропе
        {
            List<int> availableBoosts = new List<int>();
            foreach (DropData itemDrop in boostDrop)
            {
                if(!availableBoosts.Contains(itemDrop.data.boost[0].boostID))
                {
                    availableBoosts.Add(itemDrop.data.boost[0].boostID);
                }
            }

            foreach (int boostID in availableBoosts)
            {
                List<DropData> itemStackResult = new List<DropData>();

                foreach (DropData itemDrop in boostDrop)
                {
                    if (itemDrop.data.boost[0].boostID == boostID)
                    {
                        DropData itemStacked = itemStackResult.Find(o => o.data.boost != null && o.data.boost.Length > 0 && o.data.boost[0].boostID == boostID);

                        if (itemStacked == null)
                        {
                            itemStacked = itemDrop.DeepClone();
                            itemStacked.data.boost[0].count = 0;
                            itemStackResult.Add(itemStacked);
                        }

                        itemStacked.data.boost[0].count += itemDrop.data.boost[0].count;
                    }
                }

                resultData.AddRange(itemStackResult);
            }

            calculatedDropData.RemoveAll(boostDrop.Contains);
        }

        // Остальное
        resultData.AddRange(calculatedDropData);
        return resultData;
    }

    public void SetSocialImage()
    {
        Debug.LogWarning("SetSocialImage");
        _socialImage.SetActive(true);
    }

    public string GetTimeForNexFreetDrop()
    {
        var t = PFExtension.GetTimestamp();

        DateTime fromUnixTimeStampDate = PFExtension.UNIX_EPOCH.AddSeconds(t);
        DateTime nextTime = fromUnixTimeStampDate.AddDays(1);
        DateTime nextTimeDate = new DateTime(nextTime.Year, nextTime.Month, nextTime.Day, 0, 0, 0, DateTimeKind.Utc);

        int secounds = (int)(nextTimeDate - fromUnixTimeStampDate).TotalSeconds;

        TimeSpan timeSpan = TimeSpan.FromSeconds(secounds);

        return (timeSpan.Hours > 0 ? timeSpan.Hours + Localization.Instance.locale.common.time.shortHour + " " : string.Empty) +
                timeSpan.Minutes + Localization.Instance.locale.common.time.shortMinute;
    }

    public bool IsFreeEnabled()
    {
        int lastTimeDrop = UserData.Instance.chestSkin.GetLastDropTime();
        var lastDropDate = PFExtension.UNIX_EPOCH.AddSeconds(lastTimeDrop);  //Last time day free

        int lastDay = (int)(lastDropDate - PFExtension.UNIX_EPOCH).TotalDays;
        int today = (int)(DateTime.UtcNow - PFExtension.UNIX_EPOCH).TotalDays;

        return today > lastDay; // Compare dates
    }

    public IEnumerator UpdateFreeChestTimer()
    {
        while (true)
        {
            yield return _waitFor5;
            if (IsFreeEnabled())
            {
                // The free chest is ready again: the free label, the button and its click, as a
                // ready free chest has from Initialize and Show.
                _priceText.text = Localization.Instance.locale.windows.skinChests.free;
                _buyBtn.interactable = true;
                if (onBuyListener != null)
                {
                    AddListeners(onBuyListener);
                }
                yield break;
            }

            _priceText.text = DailyBonusManager.Instance.GetTimeForNextDrop();
        }
    }

    public void SetFreeState()
    {
        IsFree = true;

        if (IsFreeEnabled())
        {
            _priceText.text = Localization.Instance.locale.windows.skinChests.free;
        }
        else
        {
            _buyBtn.interactable = false;
            _priceText.text = GetTimeForNexFreetDrop();
            if(gameObject.activeInHierarchy)
            {
                if (_freeCoroutine != null)
                {
                    StopCoroutine(_freeCoroutine);
                }

                _freeCoroutine = StartCoroutine(UpdateFreeChestTimer());
            }
            
            LocationUI locationUI = FindObjectOfType<LocationUI>();
            if (locationUI != null)
            {
               locationUI.UpdateDailyBonusButton();
            }
        }
    }

    public void AddListeners(UnityAction onClick)
    {
        RemoveListeners();
        // Kept also while a free chest waits, so the timer can attach it once the chest is free.
        onBuyListener = onClick;
        if (CanBuyWithoutSkin || IsSkinAvaible)
        {
            if (!IsFree || IsFreeEnabled())
            {
                BuyButton.onClick.AddListener(onBuyListener);
            }
        }
    }

    public void RemoveListeners()
    {
        if (onBuyListener != null)
        {
            BuyButton.onClick.RemoveListener(onBuyListener);
        }
    }

    public void OnDestroy()
    {
        if (_freeCoroutine != null)
        {
            StopCoroutine(_freeCoroutine);
        }
    }
}
