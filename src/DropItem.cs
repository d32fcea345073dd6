using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward tile of VisualizeDrop ("UI/DropItem"). Load gets the whole drop and the id of the
/// part this tile shows, found in the order VisualizeDrop lists the parts: currency, boost, feed,
/// key, small pet, bird, skin. Pets, birds and skins are shown as objects, not counts.
/// </summary>
public class DropItem : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private Text _count;

    public DropData Data { get; private set; }

    public Text TextCount
    {
        get { return _count; }
    }

    public bool IsMeshObject { get; private set; }

    public void Load(DropData data, int id)
    {
        Data = data;
        IsMeshObject = false;

        Sprite icon = null;
        string count = string.Empty;

        if (data.GetCurrencyCount(id) > 0)
        {
            icon = Resources.Load<Sprite>("Pictures/Currency/ico_currency_0" + id + "_01");
            count = data.GetCurrencyCount(id).ToString();
        }
        else if (data.GetBoostCount(id) > 0)
        {
            icon = Resources.Load<Sprite>("Pictures/Boosts/boost_" + id);
            count = "x" + data.GetBoostCount(id);
        }
        else if (data.GetFeedCount(id) > 0)
        {
            icon = Resources.Load<Sprite>("Pictures/Feeding/feed_ico_" + id);
            count = "x" + data.GetFeedCount(id);
        }
        else if (id == (int)VisualizeDrop.SpecialRewardType.Key && data.data.key != 0)
        {
            icon = Resources.Load<Sprite>("Pictures/Currency/ico_currency_0" + (int)Price.Currency.Key + "_01");
            count = data.data.key.ToString();
        }
        else
        {
            // Small pet, bird or skin.
            IsMeshObject = true;
        }

        if (_icon != null)
        {
            _icon.sprite = icon;
            _icon.gameObject.SetActive(icon != null);
        }
        if (_count != null)
            _count.text = count;
    }
}
