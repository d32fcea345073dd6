/*
 * Builds a horizontal strip of pet icons for every enabled pet with animations, grouped so only
 * one can be on. The icon of UserData.PetForLevel starts selected, and later picks update
 * SelectedPetId and raise OnPetSelect. Forward and backward buttons step the content by stepSize
 * between two borders, or punch it at the end. The buttons are hidden when three or fewer pets
 * exist, and a busy flag blocks input until the running tween completes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PetsScrollableList : MonoBehaviour
{
    #region FIELDS
    public float stepSize = 200f;
    public float scrollDuration = 0.3f;
    public float moveOvershoot = 1f;
    public float punchIntensifier = 8f;

    [SerializeField] private Button _forwardButton;
    [SerializeField] private Button _backwardButton;
    [SerializeField] private RectTransform _content;
    [SerializeField] private ToggleGroup _toggleGroup;

    private List<int> _petIds;
    private bool _isInited;
    private bool _isBusy;
    private int _elementsCount;
    private float _leftBorder;
    private float _rightBorder;
    #endregion


    #region HOOKS
    public event Action<int> OnPetSelect;

    public int SelectedPetId { get; private set; }
    #endregion


    #region METHODS
    private void Awake()
    {
        Init();
    }


    private void Init()
    {
        // Init runs once; the flag makes repeated calls harmless.
        if (_isInited)
        {
            return;
        }
        _isInited = true;

        SetButtonsListeners();
        // LoadPets must come first because DisableScrollButtons and SetInitialPosition both read
        // _elementsCount, which it sets.
        LoadPets();
        DisableScrollButtons();
        SetInitialPosition();
    }


    private void SetInitialPosition()
    {
        // With three or fewer pets, both borders stay 0 and the content position is left
        // unchanged.
        if (_elementsCount <= 3)
        {
            return;
        }

        // With stepSize 200 and 5 pets, the left border is 200*5/2 - 300 = 200 and the right
        // border is -200. That gives n - 3 = 2 steps of travel, starting at the left border.
        _leftBorder = stepSize * _elementsCount / 2f - stepSize * 1.5f;
        _rightBorder = -_leftBorder;

        var anchoredPosition = _content.anchoredPosition;
        anchoredPosition.x = _leftBorder;
        _content.anchoredPosition = anchoredPosition;
    }
    
    
    private void SetButtonsListeners()
    {
        _forwardButton.onClick.AddListener(MoveForward);
        _backwardButton.onClick.AddListener(MoveBackward);
    }


    private void DisableScrollButtons()
    {
        if (_elementsCount > 3)
        {
            return;
        }

        _forwardButton.gameObject.SetActive(false);
        _backwardButton.gameObject.SetActive(false);
    }


    public void MoveForward()
    {
        if (_isBusy)
        {
            return;
        }
        // The flag is cleared only by OnMovementFinish, so a click during a tween is ignored
        // rather than queued.
        _isBusy = true;

        // The 5-unit margin absorbs small position drift, so at or near the right border the
        // content only punches left instead of stepping past it.
        if (_content.anchoredPosition.x < _rightBorder + 5f)
        {
            var tween = _content.DOPunchAnchorPos(Vector2.left * (punchIntensifier), scrollDuration)
                .OnComplete(OnMovementFinish);
        }
        else
        {
            var tween = _content.DOAnchorPosX(_content.anchoredPosition.x - stepSize, scrollDuration)
                .SetEase(Ease.OutBack, moveOvershoot)
                .OnComplete(OnMovementFinish);
        }
    }


    public void MoveBackward()
    {
        if (_isBusy)
        {
            return;
        }
        _isBusy = true;

        // This mirrors MoveForward: near the left border, the content punches right instead of
        // moving.
        if (_content.anchoredPosition.x > _leftBorder - 5f)
        {
            var tween = _content.DOPunchAnchorPos(Vector2.right * (punchIntensifier), scrollDuration)
                .OnComplete(OnMovementFinish);
        }
        else
        {
            var tween = _content.DOAnchorPosX(_content.anchoredPosition.x + stepSize, scrollDuration)
                .SetEase(Ease.OutBack, moveOvershoot)
                .OnComplete(OnMovementFinish);
        }
    }


    private void OnMovementFinish()
    {
        _isBusy = false;
    }


    private void LoadPets()
    {
        var prefab = Resources.Load<PetSelectableIconController>("UI/PetSelectableIcon");
        var list = UserData.Instance.GetEnabledPetsWithAnims();

        // An empty or null list leaves _elementsCount at 0, so the buttons get hidden and no icons
        // are created.
        if (list == null || list.Count == 0)
        {
            return;
        }

        _elementsCount = list.Count;  

        foreach (var pet in list)
        {
            var instance = Instantiate(prefab);
            instance.Setup(pet, _toggleGroup);
            instance.transform.SetParent(_content, false);
            instance.OnSelected += OnPetToggleSelect;

            // The starting pet is set directly because the icon's toggle listener is not attached
            // yet, so no OnPetSelect is raised here. If PetForLevel is not in the list,
            // SelectedPetId stays 0.
            if (pet == UserData.Instance.PetForLevel)
            {
                instance.ForceToggle();
                SelectedPetId = pet;
            }
        }
    }


    private void OnPetToggleSelect(int petId)
    {
        SelectedPetId = petId;
        if (OnPetSelect != null)
        {
            OnPetSelect(SelectedPetId);
        }
    }
    #endregion
}
