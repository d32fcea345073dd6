/*
 * Floating panel that shows a pet's saved name beside the pet, repositioned every frame by its
 * PlaceUIElementAtWorldPosition component. It destroys itself on a left click outside its
 * rectangle, as measured with the UI camera. It also destroys itself when its rename button is
 * pressed, which then opens the rename window for the same pet id.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class PetNamePanel : MonoBehaviour
{
    [SerializeField] private Text _name;
    [SerializeField] private Button _renameBtn;

    private PlaceUIElementAtWorldPosition _positioner;

    public void Load(int petId, Transform petTransform)
    {
        _positioner = gameObject.GetComponent<PlaceUIElementAtWorldPosition>();
        _positioner.targetTransform = petTransform;
        _name.text = UserData.Instance.pets.GetName(petId);
        _renameBtn.onClick.AddListener(() =>
        {
            Destroy(gameObject);
            WindowsManager.Instance.ShowPetRenameWindow(petId);
        });
        _positioner.SetPosition();
    }

    private void Update()
    {
        CheckIfClickedOutside(gameObject, () =>
        {
           Destroy(gameObject); 
        });
        _positioner.SetPosition();
    }

    private void CheckIfClickedOutside(GameObject panel, Action callback)
    {
        if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(panel.transform.GetComponent<RectTransform>(), Input.mousePosition, CameraHelper.GetUiCamera()))
        {
            Destroy(gameObject);
        }
    }
}
