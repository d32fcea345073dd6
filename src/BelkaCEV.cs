using UnityEngine;

/// <summary>
/// Squirrel view. Like the cat it covers a 3x3 block with its cell at the top-left, so the sprite
/// sits one cell right and one cell down. The nut's flight is shown by the field view
/// (OnFeedBelka); this view plays "eat" when the nut is counted.
/// </summary>
public class BelkaCEV : BaseCellElementView
{
    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);

        GameObject baseResource = Resources.Load<GameObject>("Belka");
        _baseAnim = Instantiate(baseResource);
        if (_baseAnim == null)
        {
            return;
        }

        _baseAnim.transform.SetParent(_view.frontLayer, false);
        _baseAnim.transform.localPosition = new Vector3(BaseFieldView.CELL_SIZE, -BaseFieldView.CELL_SIZE, 0);
    }

    public override void OnElementSpecificDataChanged()
    {
        if (_baseAnim == null)
        {
            return;
        }

        Animator animator = _baseAnim.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.Play("eat");
        }
    }

    public override void Clear()
    {
        Destroy(_baseAnim);
        base.Clear();
    }
}
