/*
 * A goal row that fills a three-part fountain graphic as well as showing the done/total counter.
 * Each Reload that advances the count maps progress onto the range 0 to 3. It raises the matching
 * part to a Y position interpolated within that part's range and sets the animator's "fill" float.
 * The call after the count reaches TargetCount - 1 runs the done effect instead.
 */
using System.Collections.Generic;

using DG.Tweening;

using QuickPool;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class FountainConditionPanelItem : MonoBehaviour, IConditionItem {
    private const int PART_COUNT = 3;

    [SerializeField]
    private Image         _icon;
    [SerializeField]
    private TMP_Text      _completeTF;
    [SerializeField]
    private TMP_Text      _totalTF;
    [SerializeField]
    private Image         _iconDone;

    [SerializeField]
    private Animator                _fountain;
    [SerializeField]
    private List<Image>             _fountainParts;

    /// <summary>
    /// A mutable pair. In POSITIONS, First is a part's local Y at the start of its third of the
    /// progress and Second is its Y at the end.
    /// </summary>
    private class IntTuple {
        public IntTuple(int firstValue, int secondValue) {
            _first = firstValue;
            _second = secondValue;
        }
        public int Second {
            get { return _second; }
            set { _second = value; }
        }
        public int First {
            get { return _first; }
            set { _first = value; }
        }
        private int _first, _second;
    }

    private static readonly Vector3          JUG_FLIGHT_OFFSET       = new Vector3(65, -15);
    private static readonly Vector3          CONDITION_BUBBLE_OFFSET = new Vector3(-15, -5);
    /// <summary>
    /// One range per fountain part. Indexes must line up with _fountainParts, and both lists need
    /// PART_COUNT entries.
    /// </summary>
    private readonly static List<IntTuple>   POSITIONS               = new List<IntTuple>() {
        new IntTuple(60, 90),
        new IntTuple(-16, 30),
        new IntTuple (-129, -57)
    };

    public bool IsDone { get; private set; }

    private BaseConditionData _conditionData;
    private int               _partIndex;
    private int               _currentCountText = -1;

    public void Load(BaseConditionData item) {
        _conditionData = item;
        item.listener     = this;

        var iconName = "cond_" + item.Type;
        if (item.Type == (int)CondType.COLOR_ID) {
            iconName += "_" + item.Color.id;
        }

        _icon.sprite = Resources.Load<Sprite>("Pictures/Conditions/" + iconName);
        Reload();
    }

    GameObject IConditionItem.gameObject {
        get { return gameObject; }
    }

    public void Reload() {
        if (_currentCountText < _conditionData.TargetCount - 1) {
            _currentCountText++;
            _completeTF.text = _currentCountText.ToString();
            _totalTF.text = "/" + _conditionData.TargetCount.ToString();

            // The count never goes past TargetCount - 1 on this branch, so wholeIndex stays below
            // PART_COUNT and _partIndex stays in 0 to 2. Example with TargetCount 6 and count 3:
            // 3/6*3 = 1.5, which selects part 1 at its halfway point.
            float wholeIndex = (float)_currentCountText / (float)_conditionData.TargetCount * PART_COUNT;
            _partIndex       = (int)Mathf.Floor(wholeIndex);

            var   pos        = POSITIONS[_partIndex];
            // Continuing that example: -16 + (30 - (-16)) * 0.5 = 7.
            float posValue   = pos.First + (pos.Second - pos.First)*(wholeIndex - _partIndex);

            var   part       = _fountainParts[_partIndex];
            // A part appears only when progress first reaches it. Earlier parts stay wherever they
            // were last moved.
            if (!part.gameObject.activeSelf) {
                part.gameObject.SetActive(true);
            }
            part.transform.DOLocalMoveY(posValue, 0.3f);

            // The animator receives the same 0 to just-under-3 progress value that picks the part.
            _fountain.SetFloat("fill", wholeIndex);

        } else {
            EndEffect();
        }
    }

    public void EndEffect() {
        IsDone = true;
        _completeTF.DOFade(0, 0.5f).OnComplete(delegate() { _completeTF.gameObject.SetActive(false); });
        _totalTF.DOFade(0, 0.5f).OnComplete(delegate() { _totalTF.gameObject.SetActive(false); });
        _iconDone.gameObject.SetActive(true);
        _iconDone.transform.DOScale(Vector2.one, 0.5f).SetEase(Ease.OutBack, 1f);
    }

    public BaseConditionData ConditionData { get {return _conditionData;} }

    public Vector3 BubblePosition() {
        return _icon.transform.position + CONDITION_BUBBLE_OFFSET;
    }

    public Vector3 JugFlyPosition() {
        // The jug target works out to icon + (-15, -5) + (65, -15), which is icon + (50, -20).
        return BubblePosition() + JUG_FLIGHT_OFFSET;
    }

    public void SpawnEffect() {
        // Same flash as the generic row: fade in, fade out, reset scale, then return it to the
        // pool.
        var submarinEffect = PFPoolManager.Instance.Spawn("flashEffect");
        submarinEffect.transform.SetParent(transform);
        submarinEffect.transform.position = _icon.transform.position;

        submarinEffect.GetComponent<CanvasGroup>().DOFade(1.0f, 0.04f).OnComplete(() => {
            submarinEffect.GetComponent<CanvasGroup>().DOFade(0.0f, 0.04f).OnComplete(() => {
                submarinEffect.transform.localScale = Vector3.one;
                submarinEffect.Despawn();
            });
        });
    }
}
