/*
 * Start tints every renderer in _renderers with the color of the BrushColor component on the
 * parent, so the parent must have one.
 */
using UnityEngine;

public class BrushController : MonoBehaviour 
{
    [SerializeField] private SpriteRenderer[] _renderers;

    private void Start()
    {
        var color = transform.parent.GetComponent<BrushColor>().color;

        foreach (var t in _renderers)
        {
            t.color = color;
        }
    }
}
