using System;
using System.Collections.Generic;
using Assets.Scripts._Main.Main_screen.ScrollBar;
using UnityEngine;

/// <summary>
/// Skin strip of the pet panel: one slot per skin of the shown pet. The paging buttons step one
/// skin at a time and are shown only where there is a skin to go to; their reminders mark a skin
/// not yet applied on that side.
/// </summary>
public class PetPanelScrollBarController : ScrollBarController
{
    private GameObject _leftButton;
    private GameObject _rightButton;
    private GameObject _leftReminder;
    private GameObject _rightReminder;
    private Action<PetItem> _onHided;

    public void Load(GameObject leftButton, GameObject rightButton, GameObject leftReminder, GameObject rightReminder, Action<PetItem> onHided)
    {
        _leftButton = leftButton;
        _rightButton = rightButton;
        _leftReminder = leftReminder;
        _rightReminder = rightReminder;
        _onHided = onHided;

        onChange = OnElementChanged;
    }

    /// <summary>
    /// Replaces the slots with one per item of libItems, in that order, and rests on the first.
    /// Cards are created as their slots come into view, each reported through onLoaded; onAllLoaded
    /// runs once the slots exist.
    /// </summary>
    public void LoadItemsByPet(int petId, Action<PetItem> onClick, Action<PetItem> onInfo, List<PetSkinLibItem> libItems,
        Action<PetSkinLibItem, PetItem> onLoaded, Action onAllLoaded)
    {
        ClearElements();

        foreach (var libItem in libItems)
        {
            var element = Instantiate(_elementPrefab, _content) as PetPanelScrollBarElementMain;
            element.Load(this, libItem, _center, onClick, onInfo, onLoaded, _onHided);
            _arrayOfElements.Add(element);
        }

        ChangeMaxIndex();
        _minElementsNum = 0;
        if (_arrayOfElements.Count > 0)
            SnapToElementImmediately(_arrayOfElements[0]);
        UpdatePagingButtons();

        // Started on MainBehavior: the panel is still inactive while it loads.
        if (_scrollBarCoroutine == null)
            _scrollBarCoroutine = MainBehavior.Instance.StartCoroutine(ScrollBarEnumerator());
        if (_visibleControlCoroutine == null)
            _visibleControlCoroutine = MainBehavior.Instance.StartCoroutine(VisibleControl());

        if (onAllLoaded != null)
            onAllLoaded();
    }

    public void SnapToPrevSkin()
    {
        SnapToIndex(_minElementsNum - 1);
    }

    public void SnapToNextSkin()
    {
        SnapToIndex(_minElementsNum + 1);
    }

    private void SnapToIndex(int index)
    {
        if (index < 0 || index >= _arrayOfElements.Count)
            return;

        _clickedElement = _arrayOfElements[index];
        _repositionByClick = true;
        _minElementsNum = index;
        UpdatePagingButtons();
    }

    private void OnElementChanged(ScrollbarElementMain element)
    {
        UpdatePagingButtons();
    }

    private void UpdatePagingButtons()
    {
        int count = _arrayOfElements.Count;
        int current = _minElementsNum;

        if (_leftButton != null)
            _leftButton.SetActive(current > 0);
        if (_rightButton != null)
            _rightButton.SetActive(current < count - 1);
        if (_leftReminder != null)
            _leftReminder.SetActive(HasNotApplied(0, current));
        if (_rightReminder != null)
            _rightReminder.SetActive(HasNotApplied(current + 1, count));
    }

    /// <summary>
    /// True if a slot in [first, last) holds a skin the player got but has not looked at yet.
    /// </summary>
    private bool HasNotApplied(int first, int last)
    {
        for (int i = first; i < last; i++)
        {
            var element = _arrayOfElements[i] as PetPanelScrollBarElementMain;
            if (element != null && UserData.Instance.petSkin.IsNotApplied(element.LibItem.id))
                return true;
        }
        return false;
    }

    private void ClearElements()
    {
        foreach (var element in _arrayOfElements)
        {
            if (element != null)
                Destroy(element.gameObject);
        }
        _arrayOfElements.Clear();
        _repositionByClick = false;
        _clickedElement = null;
    }
}
