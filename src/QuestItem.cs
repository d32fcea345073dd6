/*
 * One quest slot in a list. An id of 0 shows the empty panel and disables the button. Any other id
 * fills the caption, the price (red when the user cannot cover it) and the reward, and wires the
 * button to pass the quest item to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestItem : MonoBehaviour
{
    [SerializeField] private GameObject _emptyPanel;
    [SerializeField] private GameObject _infoPanel;
    [SerializeField] private Text _infoText;
    [SerializeField] private Image _infoImage;
    [SerializeField] private Button _button;
    [SerializeField] private Text _infoRewardText;
    [SerializeField] private CurrencyImage _infoRewardCurrencyImage;
    [SerializeField] private Text _infoRewardCurrencyCount;
    [SerializeField] private CurrencyImage _infoPriceCurrencyImage;
    [SerializeField] private Text _infoPriceCurrencyCount;
    [SerializeField] private Text _emptyRewardText;
    [SerializeField] private Text _emptyMessage;
    [SerializeField] private Text _infoNeedsText;

    private QuestLibItem _libItem;
    private Action<QuestLibItem> _callback;

    public void Load(int id, Action<QuestLibItem> callback)
    {
        // In the empty case the callback is not stored and the button is disabled, so no click
        // reaches a caller.
        if (id == 0) {
            _emptyPanel.SetActive(true);
            _infoPanel.SetActive(false);
            _button.interactable = false;
        }
        else {
            (_infoPanel as UnityEngine.Object).name = "Quest block " + id;
            (_button.gameObject as UnityEngine.Object).name = "Quest button " + id;
            _emptyPanel.SetActive(false);
            _infoPanel.SetActive(true);
            
            _libItem = QuestLibrary.Instance.GetItem(id);
            _callback = callback;
            
            _infoText.text = Macros.Pet(_libItem.caption);

            _infoPriceCurrencyImage.Load(_libItem.Price);
            _infoPriceCurrencyCount.text = _libItem.Price.Count.ToString();
            var isCoverPrice = UserData.Instance.money.TestCovers(_libItem.Price);
            // An affordable price shows white text with a brown outline; an unaffordable one shows
            // red text with a black outline.
            _infoPriceCurrencyCount.color = isCoverPrice ? Color.white : new Color(0.95f, 0.28f, 0.28f);
            _infoPriceCurrencyCount.GetComponent<Outline>().effectColor = isCoverPrice
                ? new Color(0.34f, 0.2f, 0.02f)
                : Color.black;

            _infoRewardCurrencyImage.Load(_libItem.Drop);
            // Shows the paw amount when it is positive, otherwise the crystal amount.
            _infoRewardCurrencyCount.text = _libItem.Drop.currency.paw > 0 ? _libItem.Drop.currency.paw.ToString() : _libItem.Drop.currency.crystal.ToString();

            LoadImage();

            // Each Load with a nonzero id adds this listener; this method does not remove earlier
            // listeners.
            _button.onClick.AddListener(OnClick);
        }
    }

    /// <summary>
    /// Only resizes the Image to the native size of the sprite it already holds; no sprite is
    /// assigned here.
    /// </summary>
    private void LoadImage() {
        _infoImage.SetNativeSize();
    }
    
    private void OnClick()
    {
        _callback?.Invoke(_libItem);
    }
}
