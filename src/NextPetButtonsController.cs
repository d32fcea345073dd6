/*
 * Drives the pair of arrows that switch between pets. They slide in and out with DOTween, and each
 * arrow shows the icon of the neighbouring pet plus a marker when that pet has skins the user has
 * not applied yet. Load must run first, since it wires the click handlers, places the arrows at
 * their hidden x positions and stores the enabled pet list that every neighbour lookup indexes.
 * After that, SetButtonsByPet refreshes both arrows for the current position, wrapping around the
 * ends of the list.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NextPetButtonsController : MonoBehaviour
{
    [SerializeField]
    private Button _prevPet;
    [SerializeField]
    private Button _nextPet;

    [SerializeField]
    private GameObject _prevPetNewSkin;
    [SerializeField]
    private GameObject _nextPetNewSkin;

    [SerializeField]
    private Image _prevImage;
    [SerializeField]
    private Image _nextImage;

    [SerializeField]
    private Sprite _icoCat;
    [SerializeField]
    private Sprite _icoDog;
    [SerializeField]
    private Sprite _icoRabbit;
    [SerializeField]
    private Sprite _icoHamster;

    #region Private fields

    /// <summary>
    /// Pet type ids in cycling order. A position here is an index, and its value is compared with
    /// PetType to pick an icon and with PetSkinLibItem.pet to find skins.
    /// </summary>
    private List<int> _allPetsEnabled = new List<int>();

    #endregion

    #region Public methods

    public void Load(UnityEngine.Events.UnityAction onPrev, UnityEngine.Events.UnityAction onNext, List<int> allPetsEnabled)
    {
        _prevPet.onClick.AddListener(onPrev);
        _nextPet.onClick.AddListener(onNext);

        // These starting x positions are the same ones HideUI and CloseAnimation tween back to.
        _prevPet.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-100, 0f);
        _nextPet.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(100, 0f);

        // The caller's list object is kept, not copied, so later changes the caller makes to it
        // also change which neighbours are found.
        _allPetsEnabled = allPetsEnabled;
    }

    public void AddNextPetListener(UnityEngine.Events.UnityAction callback)
    {
        _nextPet.onClick.AddListener(callback);
    }

    public void AddPrevPetListener(UnityEngine.Events.UnityAction callback)
    {
        _prevPet.onClick.AddListener(callback);
    }

    public void Show()
    {
        // OutBack with overshoot 2 makes each arrow pass its target of 80 or -80 and settle back
        // over half a second.
        _prevPet.GetComponent<RectTransform>().DOAnchorPosX(80f, 0.5f).SetEase(Ease.OutBack, overshoot: 2.0f);
        _nextPet.GetComponent<RectTransform>().DOAnchorPosX(-80f, 0.5f).SetEase(Ease.OutBack, overshoot: 2.0f);
    }

    public void ShowUI()
    {
        _prevPet.GetComponent<RectTransform>().DOAnchorPosX(80f, 0.5f).SetEase(Ease.OutBack, overshoot: 2.0f);
        _nextPet.GetComponent<RectTransform>().DOAnchorPosX(-80f, 0.5f).SetEase(Ease.OutBack, overshoot: 2.0f);
    }

    public void HideUI()
    {
        _prevPet.GetComponent<RectTransform>().DOAnchorPosX(-100f, 0.3f);
        _nextPet.GetComponent<RectTransform>().DOAnchorPosX(100f, 0.3f);
    }

    public void CloseAnimation()
    {
        _prevPet.GetComponent<RectTransform>().DOAnchorPosX(-100f, 0.3f);
        _nextPet.GetComponent<RectTransform>().DOAnchorPosX(100f, 0.3f);
    }

    public void SetButtonsByPet(int petIndex)
    {
        ActivateNewSkinReminders(petIndex);
        SetPetIcons(petIndex);
    }
    public void ActivateNewSkinReminders(int petIndex)
    {
        _prevPetNewSkin.gameObject.SetActive(IsNotAppliedSkinsExist(petIndex - 1));
        _nextPetNewSkin.gameObject.SetActive(IsNotAppliedSkinsExist(petIndex + 1));
    }

    public void SetPetIcons(int petIndex)
    {
        SetPetIcon(petIndex - 1, _prevImage);
        SetPetIcon(petIndex + 1, _nextImage);
    }

    #endregion

    #region Private methods
    /// <summary>
    /// Wraps one step past either end. With four pets, index -1 becomes 3 and index 4 becomes 0, so
    /// the first pet's left arrow shows the last pet.
    /// </summary>
    private void SetPetIcon(int petIndex, Image image)
    {
        if (petIndex < 0)
            petIndex = _allPetsEnabled.Count - 1;

        if (petIndex > _allPetsEnabled.Count - 1)
            petIndex = 0;

        // A value matching none of the four pet types leaves the image's current sprite in place.
        switch (_allPetsEnabled[petIndex])
        {
            case (int)PetType.Cat:
                image.sprite = _icoCat;
                break;
            case (int)PetType.Dog:
                image.sprite = _icoDog;
                break;
            case (int)PetType.Rabbit:
                image.sprite = _icoRabbit;
                break;
            case (int)PetType.Hamster:
                image.sprite = _icoHamster;
                break;
        }
    }

    /// <summary>
    /// Uses the same wrap rule as SetPetIcon, then scans every library skin. It returns true at the
    /// first skin that belongs to that pet type and is not applied yet, and false if none is found.
    /// </summary>
    private bool IsNotAppliedSkinsExist(int petIndex)
    {
        if (petIndex < 0)
            petIndex = _allPetsEnabled.Count - 1;

        if (petIndex > _allPetsEnabled.Count - 1)
            petIndex = 0;        

        int id = _allPetsEnabled[petIndex];

        foreach (var element in PetSkinLibrary.Instance.itemsDict)
        {
            var item = (PetSkinLibItem)element.Value;
            if (item.pet != id)
            {
                continue;
            }

            if (UserData.Instance.petSkin.IsNotApplied(item.id))
                return true;
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Deactivates both arrow objects; none of the tween methods reactivate them.
    /// </summary>
    public void Disable()
    {
        _prevPet.gameObject.SetActive(false);
        _nextPet.gameObject.SetActive(false);
    }
}
