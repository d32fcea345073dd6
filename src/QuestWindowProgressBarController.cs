/*
 * Shows progress through a global quest as a day or night bar, a slider handle and a chest. Load
 * picks the visuals through SetImages and sets the fill instantly to order / count. CompleteQuest
 * later animates the fill to (order + 1) / count and opens the chest when the fill reaches 1. Load
 * must run first, because it sets QuestLib and the images the other methods use.
 */
using DG.Tweening;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QuestWindowProgressBarController : MonoBehaviour
{
    public QuestLibItem QuestLib { get; private set; }
    [Header("Bar")]
    [SerializeField]
    private RectTransform _backgroundContainer;
    [SerializeField]
    private RectTransform _fillContainer;
    [SerializeField]
    private RectTransform _dayBarTransform;
    [SerializeField]
    private RectTransform _nightBarTransform;
    [SerializeField]
    private Image _dayBarImage;
    [SerializeField]
    private Image _nightBarImage;
    /// <summary>
    /// Chosen by SetImages; it is the bar image inside the fill container.
    /// </summary>
    private Image _fillImage;
    [Header("Slider")]
    [SerializeField]
    private Slider _slider;
    [SerializeField]
    private GameObject _sliderHandleDay;
    [SerializeField]
    private GameObject _sliderHandleNight;
    [SerializeField]
    private Image _sliderHandleDayImage;
    [SerializeField]
    private Image _sliderHandleNightImage;
    private Image _sliderImage;
    [Header("Chest")]
    [SerializeField]
    private Animator _chestAnimator;
    [SerializeField]
    private SkinnedMeshRenderer _chestMesh;
    [SerializeField]
    private Material _dayChestMaterial;
    [SerializeField]
    private Material _nightChestMaterial;
    public void Load(QuestLibItem quest)
    {
        QuestLib = quest;
        // A null quest returns before SetImages, which leaves the fill and slider images unset.
        if (QuestLib == null)
        {
            return;
        }
        SetImages();
        var currentGlobalQuest = GlobalQuestLibrary.Instance.GetItemByQuest(QuestLib.id);
        // Example: a quest at order 2 of 5 shows 2 / 5 = 0.4, which counts only the quests before
        // it.
        var fillValue = (float)currentGlobalQuest.GetQuestOrder(QuestLib.id) / (float)currentGlobalQuest.quests.Count();
        UpdateValue(fillValue);
    }
    
    public void SetImages()
    {
        var isDay = GlobalQuestLibrary.Instance.GetItemByQuest(QuestLib.id).IsGarden();
        // The active bar for this location moves into the fill container and the other bar into
        // the background.
        _dayBarTransform.SetParent(isDay ? _fillContainer : _backgroundContainer);
        _nightBarTransform.SetParent(isDay ? _backgroundContainer : _fillContainer);
        _fillImage = isDay ? _dayBarImage : _nightBarImage;
        _sliderHandleDay.SetActive(isDay);
        _sliderHandleNight.SetActive(!isDay);
        _sliderImage = isDay ? _sliderHandleDayImage : _sliderHandleNightImage;
        _slider.handleRect = _sliderImage.rectTransform;
        // A new Material instance is assigned, so the chest on this window gets its own copy of
        // the day or night material.
        _chestMesh.sharedMaterial = new Material(isDay ? _dayChestMaterial : _nightChestMaterial);
    }
    /// <summary>
    /// A duration of 0 sets the fill and slider instantly; any other value tweens both over that
    /// time.
    /// </summary>
    private void UpdateValue(float fillValue, float duration = 0)
    {
        if (duration == 0)
        {
            _fillImage.fillAmount = fillValue;
            _slider.value = fillValue;
        }
        else
        {
            _slider.DOValue(fillValue, duration);
            _fillImage.DOFillAmount(fillValue, duration);
        }
    }
    public void CompleteQuest(float startDelay)
    {
        StartCoroutine(CompleteQuestEnumerator(startDelay));
    }
    private IEnumerator CompleteQuestEnumerator(float delay)
    {
        yield return new WaitForSeconds(delay);
        var currentGlobalQuest = GlobalQuestLibrary.Instance.GetItemByQuest(QuestLib.id);
        // Example: order 4 of 5 gives (4 + 1) / 5 = 1.0, the only case that fades the handle and
        // opens the chest.
        var fillValue = (currentGlobalQuest.GetQuestOrder(QuestLib.id) + 1f) / currentGlobalQuest.quests.Count();
        UpdateValue(fillValue, 1.25f);
        if (fillValue == 1)
        {
            _sliderImage.DOFade(0, 1).SetDelay(.75f);
            // The chest opens at 1.25 s, when the fill tween ends.
            Invoke(nameof(OpenChest), 1.25f);
        }
    }

    private void OpenChest()
    {
        _chestAnimator.Play("Open");
    }
}
