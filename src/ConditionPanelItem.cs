/*
 * Shows progress for one goal as done/total text and switches to a done mark at the end. Load
 * registers the row as the condition's listener, picks the icon and calls Reload once. From then
 * on each Reload call advances the shown count by one. The call after the count reaches
 * TargetCount - 1 fades out the text and plays the done effect.
 */
using DG.Tweening;

using QuickPool;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class ConditionPanelItem : MonoBehaviour, IConditionItem {
    [SerializeField]
    private Image     _icon;
    [SerializeField]
    private TMP_Text  _completeTF;
    [SerializeField]
    private TMP_Text  _totalTF;
    [SerializeField]
    private Image     _iconDone;

    public bool IsDone { get; private set; }

    private BaseConditionData _conditionData;
    /// <summary>
    /// Starts at -1 so that the first Reload, made by Load, shows 0.
    /// </summary>
    private int               _currentCountText = -1;

    public void Load(BaseConditionData item) {
        _conditionData = item;
        item.listener     = this;

        var iconName = "cond_" + item.Type;
        // Color goals add the color id, so type 4 with color 2 loads "cond_4_2".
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
        // With TargetCount 3, Load shows 0/3, the next two Reloads show 1 and 2, and the third
        // runs EndEffect. With TargetCount 0 the item ends during Load. The shown count follows
        // the number of calls, not a value read from the data.
        if (_currentCountText < _conditionData.TargetCount - 1) {
            _currentCountText++;
            _completeTF.text = _currentCountText.ToString();
            _totalTF.text = "/" + _conditionData.TargetCount.ToString();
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
        return _icon.transform.position;
    }

    public void SpawnEffect() {
        // Takes a pooled flash, fades it in and out over 0.04 s each, and resets its scale before
        // Despawn so it goes back to the pool at unit scale.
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
