using System;
using UnityEngine;

/// <summary>
/// Cat view. The cat covers a 3x3 block with its cell at the top-left, so the sprite sits on the
/// block centre, one cell right and one cell down. Each fish fed plays "eat"; once the cat is full
/// it plays "full" after the meal. Tapping any body cell plays "touch".
/// </summary>
public class CatCEV : BaseCellElementView
{
    /// <summary>
    /// Seconds from the start of "eat" to the switch to "full".
    /// </summary>
    private const float EATING_DURATION = 1f;

    private CatCED _catElement;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        _catElement = (CatCED)_element;
        _catElement.InteractionHandler = OnTouch;

        GameObject baseResource = Resources.Load<GameObject>("Cat");
        _baseAnim = Instantiate(baseResource);
        if (_baseAnim == null)
        {
            return;
        }

        _baseAnim.transform.SetParent(_view.frontLayer, false);
        _baseAnim.transform.localPosition = new Vector3(BaseFieldView.CELL_SIZE, -BaseFieldView.CELL_SIZE, 0);

        if (_catElement.IsFull)
        {
            Play("full");
        }
    }

    private void Play(string clip)
    {
        if (_baseAnim == null)
        {
            return;
        }

        Animator animator = _baseAnim.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.Play(clip);
        }
    }

    private void OnTouch()
    {
        Play("touch");
    }

    public override void OnElementSpecificDataChanged()
    {
        Play("eat");

        if (_catElement != null && _catElement.IsFull)
        {
            SingletonBehavior<MainBehavior>.Instance.Invoke(EATING_DURATION, () => Play("full"));
        }
    }

    public override void Clear()
    {
        if (_catElement != null)
        {
            _catElement.InteractionHandler = null;
        }

        Destroy(_baseAnim);
        _catElement = null;
        base.Clear();
    }
}
