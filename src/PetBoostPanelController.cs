/*
 * Progress-panel pet slot that shows the chosen pet as a live model or a sprite, along with the
 * fruit matching its color. It also runs the boost spinner and flies collected fruit bubbles to
 * the icon. SetFruitImage stores the fruit id that CreateConditionFruit later compares against,
 * and SetPetImage stores currentPet, which ProgressComplete makes dance. A click opens the pets
 * window with a callback that resets the progress panel.
 */
using DG.Tweening;
using QuickPool;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PetBoostPanelController : ButtonPanelController
{
    [SerializeField]
    private Image _petImage;
    [SerializeField]
    private Image _petFruitIcon;
    [SerializeField]
    private BoostSpinnerController _spinner;
    [SerializeField]
    private BoostPetBase _boostCat;
    [SerializeField]
    private BoostPetBase _boostDog;
    [SerializeField]
    private BoostPetBase _boostRabbit;
    [SerializeField]
    private BoostPetBase _boostHamster;

    /// <summary>
    /// Color id of the current pet's fruit, set by SetFruitImage; it is zero until then.
    /// </summary>
    private int _fruitId;

    private BoostPetBase currentPet;

    public void SetPetImage(int petId)
    {
        if (_petImage == null) { return; }
        // Ids 2, 3, 4 and 11 have models; each branch shows only that model and hides the sprite.
        if (petId == 2)
        {
            _petImage.gameObject.SetActive(false);
            _boostCat.gameObject.SetActive(true);
            _boostDog.gameObject.SetActive(false);
            _boostRabbit.gameObject.SetActive(false);
            _boostHamster.gameObject.SetActive(false);
            currentPet = _boostCat;
        }
        else if (petId == 3)
        {
            _petImage.gameObject.SetActive(false);
            _boostCat.gameObject.SetActive(false);
            _boostDog.gameObject.SetActive(true);
            _boostRabbit.gameObject.SetActive(false);
            _boostHamster.gameObject.SetActive(false);
            currentPet = _boostDog;

        }
        else if (petId == 4)
        {
            _petImage.gameObject.SetActive(false);
            _boostCat.gameObject.SetActive(false);
            _boostDog.gameObject.SetActive(false);
            _boostRabbit.gameObject.SetActive(true);
            _boostHamster.gameObject.SetActive(false);
            currentPet = _boostRabbit;
        }
        else if (petId == 11)
        {
            _petImage.gameObject.SetActive(false);
            _boostCat.gameObject.SetActive(false);
            _boostDog.gameObject.SetActive(false);
            _boostRabbit.gameObject.SetActive(false);
            _boostHamster.gameObject.SetActive(true);
            currentPet = _boostHamster;
        }
        else
        {
            // Other ids use a sprite; for example, id 5 loads Pictures/Preview/pets/pet_5. If
            // there is no sprite, the method returns before any skin is applied.
            _petImage.gameObject.SetActive(true);
            _boostCat.gameObject.SetActive(false);
            _boostDog.gameObject.SetActive(false);
            _boostRabbit.gameObject.SetActive(false);
            _boostHamster.gameObject.SetActive(false);

            var sprite = Resources.Load<Sprite>($"Pictures/Preview/pets/pet_{petId}");
            if (sprite == null) { return; }
            _petImage.overrideSprite = sprite;
            var petAspect = _petImage.GetComponent<ImageAspectController>();
            petAspect.Setup();
        }

        if (currentPet != null)
            currentPet.TryApplyPetSkin(petId, null);
    }

    public void SetFruitImage(int petId)
    {
        if (_petFruitIcon == null) { return; }

        _fruitId = PetLibrary.Instance.GetPetColor(petId);
        var sprite = Resources.Load<Sprite>($"Pictures/Conditions/cond_10_{_fruitId}");

        // A missing sprite hides the icon but keeps _fruitId, so matching bubbles still fly.
        if (sprite == null)
        {
            _petFruitIcon.gameObject.SetActive(false);
            return;
        }

        _petFruitIcon.gameObject.SetActive(true);
        _petFruitIcon.overrideSprite = sprite;
        var petAspect = _petFruitIcon.GetComponent<ImageAspectController>();
        petAspect.Setup();
    }

    public void ActivateSpinner(IEnumerable<BoostData> boosts, System.Action onDone)
    {
        var ids = new List<int>();
        foreach (var boost in boosts)
        {
            ids.Add(boost.id);
        }
        // A single boost needs no spin, so onDone fires at once; any other count, empty included,
        // goes to the spinner.
        if (ids.Count == 1)
        {
            onDone?.Invoke();
            return;
        }

        _spinner.Run(ids, onDone);
    }


    protected override void ButtonClickHandler()
    {
        WindowsManager.Instance.ShowMyPetsWindow(() => LevelScreen.Instance.ResetProgressPanel(), null);
    }

    protected override string ButtonText
    {
        get { return Localization.Instance.locale.progressPanel.change; }
    }


    public void CreateConditionFruit(Vector3 worldPosition, int typeOfColor)
    {
        // Only fruit of the current pet's color gets a bubble, and only when a condition panel
        // exists.
        if (_fruitId != typeOfColor) { return; }

        if (LevelScreen.conditionPanel == null) { return; }

        var bubble = PFPoolManager.Instance.Spawn("bubble", false);
        // Parented without keeping world position; the following lines then set its world
        // position, scale and alpha, since a pooled bubble may keep values from its last use.
        bubble.transform.SetParent(LevelScreen.conditionPanel.transform, false);
        bubble.transform.Find("Image").GetComponent<Image>().sprite = _petFruitIcon.overrideSprite;
        bubble.transform.position = worldPosition;
        var canvasGroup = bubble.transform.GetComponent<CanvasGroup>();

        // Scales follow the field scale; with multiplier 2, the start is 3 and the pre-end is 1.4
        // on each axis.
        var startValue = new Vector3(1.5f, 1.5f, 1.5f) * BaseFieldView.FieldScaleMultipiller;
        var preEndValue = new Vector3(0.7f, 0.7f, 0.7f) * BaseFieldView.FieldScaleMultipiller;
        bubble.transform.localScale = Vector2.one * BaseFieldView.FieldScaleMultipiller;
        canvasGroup.alpha = 1;

        var seq = DOTween.Sequence();
        // Timeline: from 0 to 0.2 s the bubble grows to startValue. From 0.2 to 0.7 s it moves to
        // the fruit icon while shrinking to preEndValue, and a scale to 1 starting at 0.5 s
        // overlaps the last 0.2 s. At 0.7 s the bubble returns to the pool.
        seq.Insert(0, bubble.transform.DOScale(startValue, 0.2f));
        seq.Insert(0.2f, bubble.transform.DOMove(_petFruitIcon.transform.position, 0.5f));
        seq.Insert(0.2f, bubble.transform.DOScale(preEndValue, 0.5f));

        seq.Insert(0.5f, bubble.transform.DOScale(Vector3.one, 0.2f));
        seq.OnComplete(() =>
        {
            bubble.Despawn();
        });
    }

    public void ResetButton()
    {
        Activate();   
    }

    public void ProgressComplete()
    {
        if (currentPet != null)
            currentPet.PlayDance();
    }
}
