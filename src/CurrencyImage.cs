using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Currency icon with an amount: the first currency of a price or of a reward, in the order paw,
/// crystal, key.
/// </summary>
public class CurrencyImage : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private Text _count;

    public void Load(Price price)
    {
        Show(price.GetCurrency(), price.Count);
    }

    public void Load(Drops drops)
    {
        if (drops.currency.paw > 0)
            Show((int)Price.Currency.Paw, drops.currency.paw);
        else if (drops.currency.crystal > 0)
            Show((int)Price.Currency.Crystal, drops.currency.crystal);
        else
            Show((int)Price.Currency.Key, drops.currency.key);
    }

    private void Show(int currency, int count)
    {
        if (_icon != null)
            _icon.sprite = Resources.Load<Sprite>("Pictures/Currency/ico_currency_0" + currency + "_01");
        if (_count != null)
            _count.text = count.ToString();
    }
}
