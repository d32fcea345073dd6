using System.Collections;
using UnityEngine;

/// <summary>
/// Honey view. One prefab per level ("Level/honey_l{n}"), rebuilt when a layer is peeled. Border
/// children are shown only on sides whose neighbour has no honey, so adjacent honey cells read as
/// one patch; a neighbour's removal re-checks them (OnUpdate).
/// </summary>
public class HoneyCEV : BaseCellElementView
{
    private HoneyCED _honeyElement;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        _honeyElement = (HoneyCED)element;

        AddIdleAnim();
    }

    private void AddIdleAnim()
    {
        GameObject baseResource = Resources.Load<GameObject>("Level/honey_l" + _honeyElement.level);
        _baseAnim = Instantiate(baseResource, _view.frontLayer);
        if (_baseAnim == null)
        {
            return;
        }

        _baseAnim.transform.localPosition = Vector3.zero;
        SyncBorders();
    }

    private void SyncBorders()
    {
        if (_baseAnim == null || _view == null)
        {
            return;
        }

        SetBorder("border_top", _view.data.topCell);
        SetBorder("border_bottom", _view.data.bottomCell);
        SetBorder("border_left", _view.data.leftCell);
        SetBorder("border_right", _view.data.rightCell);
    }

    private void SetBorder(string name, CellData neighbour)
    {
        Transform border = _baseAnim.transform.Find(name);
        if (border != null)
        {
            border.gameObject.SetActive(neighbour == null || !neighbour.hasHoney);
        }
    }

    public override void OnElementSpecificDataChanged()
    {
        Destroy(_baseAnim);
        AddIdleAnim();
    }

    public override void OnUpdate()
    {
        SyncBorders();
    }

    /// <summary>
    /// The last layer splashes: unlinked at once, destroyed after the 1 s clip.
    /// </summary>
    public override void OnDestroyed()
    {
        _view.UnlinkCellElementView(this, _element);
        if (_baseAnim != null)
        {
            Animator animator = _baseAnim.GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("splash");
            }
        }

        _honeyElement = null;
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnSplash());
    }

    private IEnumerator OnSplash()
    {
        yield return new WaitForSeconds(1f);
        Clear();
    }

    public override void Clear()
    {
        Destroy(_baseAnim);
        _honeyElement = null;
        base.Clear();
    }
}
