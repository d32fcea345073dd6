/*
 * Shows a bottom message bar for an interactable decor item. TryShow fills in the text and a
 * native-size preview image, then slides the bar up to y 30; Hide slides it down to y -190. The
 * static instance is whichever object ran Awake last.
 */
using DG.Tweening;

using TMPro;

using UnityEngine;
using UnityEngine.UI;


public class MessagePanelManager : MonoBehaviour
{
    private static MessagePanelManager _instance;

    private const float SHOWN_Y = 30;
    private const float HIDDEN_Y = -190;
    private const float BASE_WIDTH = 950;

    [SerializeField] private TMP_Text _text;
    [SerializeField] private Image _image;
    [SerializeField] private RectTransform _back;

    private RectTransform _rectTransform;

    public int LastDecorId { get; private set; } = 0;

    public static MessagePanelManager Instance
    {
        get { return _instance; }
    }


    private void Awake()
    {
        _instance = this;
        _rectTransform = GetComponent<RectTransform>();
    }


    private void Start()
    {
        Hide();
    }

    public void TryShow(int decorId)
    {
        // Hiding first means a missing or non-interactable decor leaves the bar hidden rather than
        // showing earlier content.
        Hide();

        var decorItem = DecorLibrary.Instance.GetItem(decorId);
        if (decorItem == null || !decorItem.canInteract) return;

        LastDecorId = decorItem.id;

        var sprite = Resources.Load<Sprite>("Pictures/Preview/decor/decor_" + decorItem.id);

        _text.text = decorItem.actionDescription;
        _image.sprite = sprite;
        _image.SetNativeSize();
        _rectTransform.DOAnchorPosY(SHOWN_Y, 0.1f).SetEase(Ease.OutBack);
    }

    public void Hide()
    {
        _rectTransform.DOAnchorPosY(HIDDEN_Y, 0.05f);
    }

    /// <summary>
    /// LastDecorId is not reset on hide, so this hides only when the given id matches the most
    /// recently shown decor; a call for a different decor leaves the bar as it is.
    /// </summary>
    public void HideOfCurrentDecor(int decorId)
    {
        if (LastDecorId == decorId)
        {
            Hide();
        }
    }
}
