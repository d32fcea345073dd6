using System.Collections;
using UnityEngine;

/// <summary>
/// Jug view. Children "l1".."l3" show how far the current fill has got; when the jug fills it plays
/// "fill", sends its goal bubble (condition type 15) and empties again 1 s later.
/// </summary>
public class JugCEV : BaseCellElementView, IJugListener
{
    /// <summary>
    /// Hits that fill the jug (JugCED's HIT_COUNT), one layer each.
    /// </summary>
    private const int FILL_LAYERS = 3;

    private JugCED _jugElement;
    /// <summary>
    /// Hits in the current fill, as last reported by the jug.
    /// </summary>
    private int _fillLevel;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        _jugElement = (JugCED)element;
        _jugElement.AddListener(this);

        GameObject baseResource = Resources.Load<GameObject>("Level/jug");
        _baseAnim = Instantiate(baseResource, _view.frontLayer);
        if (_baseAnim != null)
        {
            _baseAnim.transform.localPosition = Vector3.zero;
            ShowFillLevel(0);
        }
    }

    /// <summary>
    /// Levels count from 1, so level n enables layers l1 to ln; level 0 shows an empty jug.
    /// </summary>
    private void ShowFillLevel(int fillLevel)
    {
        if (_baseAnim == null)
        {
            return;
        }

        for (int i = 1; i <= FILL_LAYERS; i++)
        {
            Transform layer = _baseAnim.transform.Find("l" + i);
            if (layer != null)
            {
                layer.gameObject.SetActive(i <= fillLevel);
            }
        }
    }

    public void OnHit(int fillLevel)
    {
        _fillLevel = fillLevel;
        ShowFillLevel(_fillLevel);
    }

    /// <summary>
    /// The jug starts over at once in the data; the view keeps the full jug until "fill" has played.
    /// </summary>
    public void OnFilled()
    {
        _fillLevel = 0;
        if (_baseAnim == null)
        {
            return;
        }

        Animator animator = _baseAnim.GetComponent<Animator>();
        if (animator != null)
        {
            animator.Play("fill");
        }

        ConditionBubble.Create(_view.frontLayer.position, 15);
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnEmpty());
    }

    private IEnumerator OnEmpty()
    {
        yield return new WaitForSeconds(1f);
        // Hits that landed during the clip are kept.
        if (_jugElement != null)
        {
            ShowFillLevel(_fillLevel);
        }
    }

    public override void Clear()
    {
        if (_jugElement != null)
        {
            _jugElement.AddListener(null);
        }

        _jugElement = null;
        Destroy(_baseAnim);
        base.Clear();
    }
}
