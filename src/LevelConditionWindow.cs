/*
 * Presents a level's conditions as items under a title on a stretching background, skipping type
 * -1. Show grows the background and scales in the title and items; one second after Start the
 * window closes itself, flying each item's icon to the matching slot of
 * LevelScreen.conditionPanel, then collapsing the background and running the callback.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LevelConditionWindow : WindowController {
    [SerializeField]
    private Image _bg;

    [SerializeField]
    private TMPro.TMP_Text _title;

    [SerializeField]
    private HorizontalLayoutGroup _group;

    [SerializeField]
    private LevelConditionWindowItem _itemPrefab;

    private LevelData _levelData;
    private System.Action _callback;

    /// <summary>
    /// Filled in condition order; an item's index here picks its conditionPanel icon slot when
    /// closing.
    /// </summary>
    private readonly List<LevelConditionWindowItem> _items = new List<LevelConditionWindowItem>();

    public override void Load(object[] options) {
        base.Load();

        _levelData = (LevelData)options[0];
        _callback = (System.Action)options[1];

        _title.text = Localization.Instance.locale.windows.levelCondition.title;

        LoadConditions();
        InitializeAnimation();
    }

    private void LoadConditions() {
        foreach (var conditionData in _levelData.ConditionList) {
            if (conditionData.Type == -1) {
                continue;
            }
            var condition = Instantiate(_itemPrefab, _group.transform);
            condition.Load(conditionData);
            _items.Add(condition);
        }
    }

    private void InitializeAnimation() {
        var emptyAlpha = _bg.color;
        emptyAlpha.a = 0;
        _bg.color = emptyAlpha;
        // The background starts at alpha 0 with a size delta of (-1800, 1); Show tweens it to
        // (200, 1) in 0.4s, then to (200, 250) over the next 0.4s.
        _bg.GetComponent<RectTransform>().sizeDelta = new Vector2(-1800f, 1f);
        _title.GetComponent<RectTransform>().localScale = new Vector3(2f, 2f, 2f);
        _title.alpha = 0;

        foreach (var i in _items) {
            i.GetComponent<CanvasGroup>().alpha = 0;
            i.GetComponent<RectTransform>().localScale = new Vector3(2f, 2f, 2f);
        }
    }

    public override void Show() {
        base.Show();

        var seq = DOTween.Sequence();
        seq.Insert(0, _bg.DOFade(1, 0.4f));
        seq.Insert(0, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(200, 1), 0.4f));
        seq.Insert(0.4f, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(200, 250), 0.4f)).SetEase(Ease.OutBack);

        seq.Insert(0.6f, _title.GetComponent<RectTransform>().DOScale(Vector3.one, .5f));
        seq.Insert(0.6f, _title.DOFade(1, 0.5f));

        // Items start 0.3s apart from 0.6s, e.g. the third at 1.2s, each fading in and scaling
        // from 2 to 1 over 1s.
        var dt = 0f;
        foreach (var item in _items) {
            seq.Insert(0.6f + dt, item.GetComponent<CanvasGroup>().DOFade(1, 1f));
            seq.Insert(0.6f + dt, item.GetComponent<RectTransform>().DOScale(Vector3.one, 1f));
            dt += 0.3f;
        }
    }

    private void Start() {
        // The timer starts at Start, so the close begins one second later.
        StartCoroutine(CloseTimeout());
    }

    private System.Collections.IEnumerator CloseTimeout() {
        yield return new WaitForSeconds(1.0f);
        Close();
    }

    protected override void CloseAnimation(System.Action onAnimateComplete) {
        var seq = DOTween.Sequence();
        float dt = 0;
        // Item i's text fades and its icon grows to 1.5 from dt, moves to icon slot i from dt+0.3
        // and scales back from dt+0.8; with two items they end at 1.1s and 1.4s.
        for (var i = 0; i < _items.Count; i++) {
            seq.Insert(dt, _items[i].GetComponentInChildren<TMPro.TMP_Text>().DOFade(0, 0.3f));
            seq.Insert(dt, _items[i].GetComponentInChildren<Image>().transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.3f));

            var globalPos = LevelScreen.conditionPanel.GetPosOfItemIcon(i);
            seq.Insert(dt + 0.3f, _items[i].GetComponentInChildren<Image>().transform.DOMove(globalPos, 0.5f));
            seq.Insert(dt + 0.8f, _items[i].GetComponentInChildren<Image>().transform.DOScale(Vector3.one, 0.3f));

            dt += 0.3f;
        }

        // After the loop dt is 0.3 times the item count; the background shrinks from dt, then
        // collapses and fades with the title from dt+0.3.
        seq.Insert(dt, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(200, 1), 0.3f));
        seq.Insert(dt + 0.3f, _bg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(-1800, 1f), 0.3f));
        seq.Insert(dt + 0.3f, _bg.DOFade(0, 0.3f));
        seq.Insert(dt + 0.3f, _title.GetComponent<RectTransform>().DOScale(Vector3.zero, 0.3f));
        seq.Insert(dt + 0.3f, _title.DOFade(0, 0.3f));

        seq.OnComplete(() => onAnimateComplete());
    }

    protected override void OnClose() {
        base.OnClose();

        if (_callback != null) {
            _callback();
        }
    }
}
