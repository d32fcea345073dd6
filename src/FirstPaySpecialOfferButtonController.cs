/*
 * Shows the icon of the pet chosen for the first-purchase special offer each time the button is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class FirstPaySpecialOfferButtonController : MonoBehaviour {

    [SerializeField] private Image _currentImage;

    [SerializeField] private Sprite _birdIcon;
    [SerializeField] private Sprite _kittyIcon;
    [SerializeField] private Sprite _puppyIcon;
    [SerializeField] private Sprite _rabbitIcon;

    private void OnEnable() {
        // Any other enum value leaves the current sprite unchanged.
        switch (UserData.Instance.firstPaySpecialOffer.CurrentPet) {
            case FirstPayOfferPet.Bird:
                _currentImage.sprite = _birdIcon;
                break;
            case FirstPayOfferPet.Kitty:
                _currentImage.sprite = _kittyIcon;
                break;
            case FirstPayOfferPet.Puppy:
                _currentImage.sprite = _puppyIcon;
                break;
            case FirstPayOfferPet.Rabbit:
                _currentImage.sprite = _rabbitIcon;
                break;
        }
    }
}
