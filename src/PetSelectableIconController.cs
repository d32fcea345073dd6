/*
 * A pet icon in the selection list shows the pet's head and a row of its fruit colours, and
 * belongs to a shared ToggleGroup. Switching its toggle on shows the selection frame and raises
 * OnSelected with PetId; switching it off only hides the frame. Setup must run before use;
 * ForceToggle marks the icon as selected without relying on the toggle listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PetSelectableIconController : MonoBehaviour
{
	#region FIELDS
	[SerializeField] private GameObject _selectionIcon;
	[SerializeField] private GameObject _avatarIcon;
    [SerializeField] private Toggle _toggle;
    [SerializeField] private Transform _fruits;
    #endregion


    #region HOOKS
    public event Action<int> OnSelected;

    public int PetId { get; private set; }
    #endregion


    #region METHODS
    private void Start()
    {
        // The listener is attached in Start, so a toggle change made right after Instantiate,
        // before Start, does not reach SetSelection. This is why ForceToggle shows the frame
        // itself.
        _toggle.onValueChanged.AddListener(SetSelection);
    }


    public void Setup(int petId, ToggleGroup toggleGroup)
    {
        PetId = petId;
        SetAvatar();
        _toggle.group = toggleGroup;

        LoadPetFruits();
    }


    private void SetAvatar()
    {
        // The head sprite path is built from the id, for example pet 2 loads
        // "Pictures/Preview/pets/pet_head_2".
        var avatar = Resources.Load<Sprite>("Pictures/Preview/pets/pet_head_" + PetId);
        var image = _avatarIcon.GetComponent<Image>();
        image.overrideSprite = avatar;

        var ratioScript = _avatarIcon.GetComponent<ImageAspectController>();
        ratioScript.Setup();
    }


    private void ShowSelection()
    {
        _selectionIcon.SetActive(true);
    }


    private void HideSelection()
    {
        _selectionIcon.SetActive(false);
    }


    public void SetSelection(bool isSelected)
    {
        if (isSelected)
        {
            ShowSelection();
        }
        else
        {
            HideSelection();
        }

        // Only switching on raises the event, so the icon switched off by the group does not
        // report a selection.
        if (isSelected && OnSelected != null)
        {
            OnSelected(PetId);
        }
    }


    public void ForceToggle()
    {
        _toggle.isOn = true;
        ShowSelection();
    }


    private void LoadPetFruits()
    {
        var prefab = Resources.Load<GameObject>("UI/uiFruitItem");
        var fruits = PetLibrary.Instance.GetPetColors(PetId);       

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

            var rect = instance.GetComponent<RectTransform>();
            // The height is fixed at 50 after the aspect controller's Setup has already run.
            // Fruits are added without clearing earlier ones, so each Setup call appends a new
            // row.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 50f);

            instance.transform.SetParent(_fruits, false);
        }

    }
    #endregion
}
