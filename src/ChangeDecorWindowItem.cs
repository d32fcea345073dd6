/*
 * One tile in the decor style list: it shows a preview image and the style's status, and reports
 * its style id through the callback when tapped. Load builds a sprite from the preview texture and
 * picks the background, badges and tap behaviour from the status.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChangeDecorWindowItem : MonoBehaviour
{

    [SerializeField] private Sprite _selected;
    [SerializeField] private Sprite _unselected;
    [SerializeField] private Image _bgImage;
    [SerializeField] private Image _decorImage;
    [SerializeField] private Button _btn;
    [SerializeField] private GameObject _price;
    [SerializeField] private TextMeshProUGUI _priceCount;
    [SerializeField] private TextMeshProUGUI _purchased;
    [SerializeField] private Image _icoCheck;
    [SerializeField] private Image _currencyImage;

    private Action<int> _cb;
    private int _subID;

    public void Load(int subID, UserDecorData.StyleStatus status, Action<int> callback, Texture2D image, int crystalCount, Sprite currencySprite)
    {
        // The sprite covers the whole texture, with its pivot at the bottom-left corner.
        var sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2());
        _subID = subID;
        _cb = callback;

        // A placed style gets the selected background, and both of its images stop receiving
        // raycasts, so taps on them are not picked up.
        if (status == UserDecorData.StyleStatus.Placed)
        {
            _bgImage.sprite = _selected;
            _bgImage.raycastTarget = false;
            _decorImage.raycastTarget = false;
        }
        else
        {
            _bgImage.sprite = _unselected;
            _bgImage.raycastTarget = true;
            _decorImage.raycastTarget = true;
        }

        // At most one of the check mark, the purchased label and the price row is shown: each
        // matches one status, and other statuses show none.
        _icoCheck.gameObject.SetActive(status == UserDecorData.StyleStatus.Placed);
        _purchased.gameObject.SetActive(status == UserDecorData.StyleStatus.Purchased);
        _price.gameObject.SetActive(status == UserDecorData.StyleStatus.AvailableForPurchase);

        _purchased.text = Localization.Instance.locale.windows.changeDecor.isPurchased;
        _priceCount.text = crystalCount.ToString();

        // Each Load call adds one more listener, so a tile is expected to be loaded once.
        _btn.onClick.AddListener(OnBtnClick);
        _decorImage.sprite = sprite;

        _currencyImage.sprite = currencySprite;
    }

    private void OnBtnClick()
    {
        if (_cb != null)
        {
            _cb(_subID);
        }
    }

    public void OnDestroy()
    {
        // Removes the listener added in Load when the tile is destroyed.
        _btn.onClick.RemoveAllListeners();
    }
}
