/*
 * Opens a pet selection window that pauses the level round and shows the pet's avatar, its fruit
 * colours and the boosts of its last enabled animation. It starts on UserData.PetForLevel and
 * redraws whenever the embedded scroll list raises OnPetSelect. Load takes two callbacks from
 * options: index 0 runs after accept, index 1 from OnClose. Accept writes the scroll list's
 * SelectedPetId into UserData.PetForLevel, closes the window, then runs the accept callback.
 * OnClose runs the close callback and then resumes the round. Fruit and boost icons are rebuilt on
 * every pet change, and the tracked instance lists let the old icons be destroyed first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MyPetsWindow : WindowController
{
    #region FIELDS
    [SerializeField] private Button _acceptBtn;
    [SerializeField] private Button _cancelBtn;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Transform _petsPlace;
    [SerializeField] private Transform _capabilitiesPlace;
    [SerializeField] private TMP_Text _capabilitiesTitle;
    [SerializeField] private Text _petLikesTitle;
    [SerializeField] private Text _attentionText;
    [SerializeField] private Transform _fruits;
    [SerializeField] private Transform _boosts;
    [SerializeField] private Image _avatarImage;
    [SerializeField] private PetsScrollableList _scroll;

    private bool _playConfirmed;
    private int _petId;
    /// <summary>
    /// These lists hold the spawned boost and fruit icons so the next pet change can destroy them;
    /// without them, icons from earlier pets would pile up in the containers.
    /// </summary>
    private List<GameObject> _boostInstances = new List<GameObject>();
    private List<GameObject> _fruitInstances = new List<GameObject>();
    private List<BoostLibItem> _selectedBoosts;
    private Action _onAcceptCallback;
    private Action _onCloseCallback;
    #endregion

    #region HOOKS
    /// <summary>
    /// The options array must have at least two elements, both of which must be Action or null; a
    /// shorter array or another type throws here. Null callbacks are allowed because both are
    /// checked before being invoked.
    /// </summary>
    public override void Load(object[] options)
    {
        LevelRoundFlow.Instance.Pause();
        base.Load(options);
        _onAcceptCallback = (Action)options[0];
        _onCloseCallback = (Action)options[1];

        _scroll.OnPetSelect += ChangePet;
        SetButtonsListeners();
        SetMainTexts();

        // The first display uses the stored level pet, not the scroll list's selection; the two
        // agree only if the list found that pet among its entries.
        ChangePet(UserData.Instance.PetForLevel);
    }
    #endregion


    #region METHODS
    private void ChangePet(int petId)
    {
        _petId = petId;
        SetPet();
    }


    private void SetButtonsListeners()
    {
        _acceptBtn.onClick.AddListener(OnAccept);
        _cancelBtn.onClick.AddListener(Close);
    }


    private void SetPet()
    {
        LoadPetAvatar();
        LoadPetFruits();
        SetPetLikesText();
        LoadPetBoosts();
    }


    private void SetMainTexts()
    {
        _title.SetText(Localization.Instance.locale.windows.pets.myPetsTitle);
        _capabilitiesTitle.text = Localization.Instance.locale.windows.pets.capabilities;
        _attentionText.text = Localization.Instance.locale.windows.pets.changePetAlert;
    }


    private void SetPetLikesText()
    {
        _petLikesTitle.text = Localization.Instance.locale.windows.pets.likes;
    }


    private void LoadPetAvatar()
    {
        // The path is built from the pet id, so pet 3 loads "Pictures/Preview/pets/pet_3". If no
        // such sprite exists, overrideSprite is set to null.
        var avatar = Resources.Load<Sprite>("Pictures/Preview/pets/pet_" + _petId);
        _avatarImage.overrideSprite = avatar;

        var ratioScript = _avatarImage.GetComponent<ImageAspectController>();
        ratioScript.Setup();
    }


    private void LoadPetFruits()
    {
        foreach (var fr in _fruitInstances)
        {
            Destroy(fr);
        }
        _fruitInstances.Clear();

        var prefab = Resources.Load<GameObject>("UI/uiFruitItem");
        var fruits = PetLibrary.Instance.GetPetColors(_petId);

        // The old icons are already destroyed at this point, so a missing prefab or colour list
        // leaves the container empty rather than showing the previous pet's fruits.
        if (prefab == null || fruits == null)
        {
            return;
        }

        foreach (var fruit in fruits)
        {
            var sprite = Resources.Load<Sprite>("Pictures/Conditions/cond_10_" + fruit);
            var instance = Instantiate(prefab);
            var image = instance.GetComponent<Image>();
            image.overrideSprite = sprite;

            var resizingScript = instance.GetComponent<ImageAspectController>();
            resizingScript.Setup();

            // Passing false keeps the prefab's local layout values under the container instead of
            // preserving its world position.
            instance.transform.SetParent(_fruits, false);
            _fruitInstances.Add(instance);
        }      
    }


    private void LoadPetBoosts()
    {
        foreach (var ins in _boostInstances)
        {
            Destroy(ins);
        }
        _boostInstances.Clear();

        var prefab = Resources.Load<GameObject>("UI/uiBoostItem");
        if (prefab == null)
        {
            return;
        }

        // The boosts shown depend on both the pet and the last animation enabled for it, so two
        // pets, or one pet at different progress, can show different sets.
        int animId = UserData.Instance.GetLastEnabledAnim(_petId);
        List<BoostData> boosts = AnimationLibrary.Instance.GetBoosts(_petId, animId);

        foreach (var boost in boosts)
        {
            var sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + boost.id);
            var instance = Instantiate(prefab);
            var image = instance.GetComponent<Image>();
            image.overrideSprite = sprite;

            var rect = instance.GetComponent<RectTransform>();
            // The height is forced to 120 with the width kept, and this happens before the aspect
            // controller's Setup runs on the instance.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 120f);

            var resizingScript = instance.GetComponent<ImageAspectController>();
            resizingScript.Setup();

            instance.transform.SetParent(_boosts, false);
            _boostInstances.Add(instance);
        }
    }


    private void OnAccept()
    {
        // This saves the scroll list's selection rather than _petId. They match whenever the
        // displayed pet came through OnPetSelect.
        UserData.Instance.PetForLevel = _scroll.SelectedPetId;
        Debug.Log("Pet changed. PetId:" + _scroll.SelectedPetId);
        Close();

        if (_onAcceptCallback != null)
        {
            _onAcceptCallback();
        }
    }


    protected override void OnClose()
    {
        base.OnClose();

        if (_onCloseCallback != null)
        {
            _onCloseCallback();
        }

        // The round resumes only after the close callback has run, so the callback still executes
        // while the round is paused.
        LevelRoundFlow.Instance.Resume();
    }
    #endregion
}
