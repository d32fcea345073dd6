using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One boost of an offer: its icon and "x" count.
/// </summary>
public class SpecialOfferBoost : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TMP_Text _count;

    public void Load(DropData.Data.DropDataBoost boost)
    {
        if (_icon != null)
            _icon.sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + boost.boostID);
        if (_count != null)
            _count.text = "x" + boost.count;
    }
}
