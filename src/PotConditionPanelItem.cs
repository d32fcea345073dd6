/*
 * A goal row that grows a flower through animator stages taken from the FlowerPotConditionData it
 * loads, instead of counting calls. Load stores the data and registers the row with both the
 * condition and the flower events. It then sets the icon, calls Reload and colors the flower
 * parts. Reload mirrors the data's stage, count and done state. OnPackAnimationComplete resets the
 * flower to stage 0 while the goal is unfinished.
 */
using DG.Tweening;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class PotConditionPanelItem : MonoBehaviour, IConditionItem {
    [SerializeField]
    private Image         _icon;
    [SerializeField]
    private Animator      _animator;
    [SerializeField]
    private TMP_Text      _completeTF;
    [SerializeField]
    private TMP_Text      _totalTF;
    [SerializeField]
    private Transform     _bailerPosition;
    [SerializeField]
    private FlowerEvents  _flowerEvents;
    [SerializeField]
    private Image         _iconDone;
    [SerializeField]
    private LayoutElement _layoutElement;
    [SerializeField]
    private FlowerParts   _flowerParts;

    public bool IsDone { get; private set; }

    private FlowerPotConditionData  _conditionData;
    private int                     _flowerState;

    public void Load(BaseConditionData item) {
        // Only FlowerPotConditionData is usable here, because later calls read its stage, color
        // and counts.
        _conditionData  = item as FlowerPotConditionData;
        item.listener   = this;
        _flowerEvents.listener = this;

        // Unlike the other rows, the icon name has no color suffix.
        var iconName    = "cond_" + item.Type;
        _icon.sprite    = Resources.Load<Sprite>("Pictures/Conditions/" + iconName);

        Reload();

        _flowerParts.SetColor(_conditionData.CurrentColor);
    }

    public void Reload() {
        var stateDelta = _conditionData.CurrentFlowerStage - _flowerState;
        // When several stages are skipped at once, the animator slows so the whole jump takes
        // about as long as one step. Going from stage 1 to stage 4 gives a delta of 3 and a speed
        // of 1/3. A delta of zero or less keeps the speed at 1.
        var speed      = stateDelta > 0 ? 1f/stateDelta : 1f;
        _flowerState   = _conditionData.CurrentFlowerStage;
        _animator.speed = speed;
        _animator.SetInteger("State", _conditionData.CurrentFlowerStage);
        CommitCountText();
        if (_conditionData.IsDone) { ConditionCompleteEffect(); }
    }

    public void OnPackAnimationComplete() {
        if (!_conditionData.IsDone) {
            // The stored stage is also zeroed, so the next Reload measures its delta from 0.
            _flowerState = 0;
            _animator.speed = 1f;
            _animator.SetInteger("State", 0);
            _animator.SetTrigger("ResetState");
            _flowerParts.SetColor(_conditionData.CurrentColor); // reload flowers colors
        }
    }

    private void CommitCountText() {
        // The text comes from the data's currentCount, not from a local counter.
        _completeTF.text          = _conditionData.currentCount.ToString();
        _totalTF.text             = "/" + _conditionData.TargetCount;
    }

    public void ConditionCompleteEffect() {
        IsDone = true;
        _completeTF.DOFade(0, 0.5f).OnComplete(delegate() { _completeTF.gameObject.SetActive(false); });
        _totalTF.DOFade  (0, 0.5f).OnComplete(delegate() { _totalTF.gameObject.SetActive(false);    });

        _iconDone.gameObject.SetActive(true);
        _iconDone.transform.DOScale(Vector2.one, 0.5f).SetEase(Ease.OutBack, 1f);

        // Shrinks the flower away and tweens the row's minimum height to 65 over 0.8 s while
        // keeping its width, so the vertical layout closes up around it.
        _animator.gameObject.transform.DOScale(Vector2.zero, 0.5f);

        _layoutElement.DOMinSize(new Vector2(_layoutElement.minWidth, 65), 0.8f);
    }

    public Vector3 BailerPosition() {
        return _bailerPosition.position;
    }

    GameObject IConditionItem.gameObject {
        get { return gameObject; }
    }

    public Vector3 BubblePosition() {
        return _icon.transform.position;
    }

    public BaseConditionData ConditionData {
        get { return _conditionData; }
    }

    public void SpawnEffect() {

    }
}
