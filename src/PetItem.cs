/*
 * Represents one skin card in the pet panel's scroll list. Init wires the card's buttons to the
 * owner's callbacks. Load binds a PetSkinLibItem, picks the border and event badge from its
 * rarity, shows an optional preview and chooses one of three shared PetItemState objects from user
 * data. The state sets the status text and button caption and decides what the action button does.
 * The card itself only raises or lowers its content and hides the new-skin reminder once clicked.
 */
using Coffee.UIExtensions;
using DG.Tweening;
using PetPanelNS;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static PetSkinLibrary;

public class PetItem : MonoBehaviour, IScrollBarElement
{
    [SerializeField]
    private RectTransform _main;


    [SerializeField]
    private Button _actionBtn;
    [SerializeField]
    public TMP_Text _actionBtnText;
    [SerializeField]
    public TMP_Text _statusText;

    [SerializeField]
    private Button _itemButton;

    [SerializeField]
    private Image _image;

    [SerializeField]
    private Sprite _simpleBorderSprite, _rareBorderSprite, _greatBorderSprite, _eventBorderSprite;

    [SerializeField]
    private Image _borderImage;
    [SerializeField]
    public Button _infoButton;
    [SerializeField]
    public GameObject _newSkin;
    [SerializeField]
    private Image _eventImage;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// Owner callbacks, set in Init; each receives this card as its argument.
    /// </summary>
    private Action<PetItem> _onClick;
    private Action<PetItem> _onInfoClick;

    public PetSkinLibItem LibItem { get; private set; }

    /// <summary>
    /// Holds one of the static PetItemState instances, which all cards share.
    /// </summary>
    private PetItemState _currentState;

    public CanvasGroup CanvasGroup { get { return _canvasGroup; } }

    public void Init(Action<PetItem> onItemClick, Action<PetItem> onInfoClick)
    {
        _onClick = onItemClick;
        _onInfoClick = onInfoClick;

        _itemButton.onClick.AddListener(OnItemClick);

        _infoButton.onClick.AddListener(OnInfoClick);

        // The action button stays hidden until SetSelected shows it.
        _actionBtn.gameObject.SetActive(false);
        _actionBtn.onClick.AddListener(OnActionBtnClick);
    }

    public void Load(PetSkinLibItem lib, Texture2D preview)
    {
        // Set first because SetBorder, ResolveState and TrySetEventIcon all read LibItem.
        LibItem = lib;

        SetBorder();

        ResolveState();

        if (preview != null)
        {
            // Builds a sprite from the whole texture with its pivot at the lower-left corner. With
            // a null preview the existing sprite is kept.
            _image.sprite = Sprite.Create(preview, new Rect(0f, 0f, preview.width, preview.height), Vector2.zero);
        }

        TrySetEventIcon();
    }


    #region Actions

    private void OnActionBtnClick()
    {
        _currentState.Execute(this);
    }

    private void OnInfoClick()
    {
        _onInfoClick(this);

        ApplySkinRemainderVisibility();
    }

    #endregion

    #region States

    /// <summary>
    /// The order sets priority. The skin equipped on its pet is choosen even though it is also
    /// acquired, any other acquired skin is aquired, and everything else is inStore.
    /// </summary>
    private void ResolveState()
    {
        if (UserData.Instance.pets.GetSkin(LibItem.pet) == LibItem.id)
        {
            SetState(PetItemState.choosen);
            return;
        }

        if (UserData.Instance.petSkin.TestSkinIsAquired(LibItem.id))
        {
            SetState(PetItemState.aquired);
            return;
        }

        SetState(PetItemState.inStore);
    }


    #endregion

    #region Visuals

    private void SetBorder()
    {
        Rarity rarity = (Rarity)LibItem.rarity;
        // Rarities not listed here leave the border sprite unchanged; both Halloween rarities
        // share the event border.
        switch (rarity)
        {
            case Rarity.Simple:
                _borderImage.sprite = _simpleBorderSprite;
                break;
            case Rarity.Rare:
                _borderImage.sprite = _rareBorderSprite;
                break;
            case Rarity.Great:
                _borderImage.sprite = _greatBorderSprite;
                break;
            case Rarity.HalloweenEvent:
            case Rarity.HalloweenChest:
                _borderImage.sprite = _eventBorderSprite;
                break;
        }
    }

    private void TrySetEventIcon()
    {
        Rarity rarity = (Rarity)LibItem.rarity;
        if(!PetSkinLibrary.Instance.IsEventRarity(rarity))
        {
            _eventImage.gameObject.SetActive(false);
            return;
        }

        _eventImage.gameObject.SetActive(true);
    }

    #endregion

    private void OnItemClick()
    {
        if (_onClick != null)
        {
            _onClick(this);
        }

        // Runs after the owner's callback, so the reminder is hidden and the skin marked whether
        // or not a callback was given.
        ApplySkinRemainderVisibility();
    }

    public void SetSelected()
    {
        // Raises the card content by 120 units over 0.2 s.
        _main.DOAnchorPosY(120, 0.2f);
        _actionBtn.gameObject.SetActive(true);
    }

    public void SetUsual(bool forced = false)
    {
        // Skipped when the content already rests at 0. DOKill stops a raise still in progress
        // before the card is either snapped down (forced) or tweened back.
        if (_main.anchoredPosition.y != 0)
        {
            if (forced)
            {
                _main.DOKill();
                _main.anchoredPosition = new Vector2(_main.anchoredPosition.x, 0);
            }
            else
            {
                _main.DOKill();
                _main.DOAnchorPosY(0, 0.2f);
            }
        }

        _actionBtn.gameObject.SetActive(false);
    }

    public void SetState(PetItemState state)
    {
        // The outgoing state is notified before the new state's Start applies its texts and
        // visibility.
        if (_currentState != null)
        {
            _currentState.OnExit(this);
        }

        _currentState = state;
        _currentState.Start(this);
    }

    public void UpdateButtonText(string text)
    {
        _actionBtnText.text = text;
    }

    /// <summary>
    /// When no color is passed, the parameter is the default Color value.
    /// </summary>
    public void UpdateStatusText(string text, Color color = new())
    {
        _statusText.text = text;
        _statusText.color = color;
    }
    public void UpdateInfoVisibility(bool visible)
    {
        _infoButton.gameObject.SetActive(visible);
    }

    public void UpdateNewSkinRemainderVisibility(bool visible)
    {
        _newSkin.SetActive(visible);
    }

    public void ApplySkinRemainderVisibility()
    {
        // Also records the skin as applied in user data, so the reminder stays off after reloads.
        // This step is skipped when Load has not run yet.
        UpdateNewSkinRemainderVisibility(false);

        // mark skin as read
        if (LibItem != null)
            UserData.Instance.petSkin.ApplySkin(LibItem.id);
    }

    public void Show(bool visibleState)
    {
        float needAlpha = visibleState ? 1.0f : 0.0f;

        // Writes alpha only when it differs from the target of 1 or 0.
        if (_canvasGroup.alpha != needAlpha)
        {
            _canvasGroup.alpha = needAlpha;
        }
    }

    public RectTransform HintParent { get { return _main; } }
}
