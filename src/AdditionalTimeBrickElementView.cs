/*
 * Shows a time-bonus element on a brick: Init registers this object as the element's listener and
 * puts a prefab loaded from Resources under the brick's element layer. Clear destroys that object
 * and detaches from the element.
 */
using UnityEngine;

/// <summary>
/// View для дополнительного времени
/// </summary>
public class AdditionalTimeBrickElementView : IBrickElementListener
{
    private BrickView _view;
    private AdditionalTimeBrickElement _element;
    private GameObject _anim;
    
    public void Init(BrickView view, IBrickElement element)
    {
        _view = view;
        // Init expects an AdditionalTimeBrickElement; for any other element the cast gives null
        // and the next line throws.
        _element = element as AdditionalTimeBrickElement;
        _element.listener = this;
        var obj = Resources.Load<GameObject>("AdditionalTime");
        _anim = GameObject.Instantiate(obj); 
        _anim.transform.SetParent(_view.brickElementLayer.transform, false);
        _anim.transform.localPosition = Vector3.zero;
    }

    /* IBrickElementListener */
    public void OnDestroyed() { }
   
    public void Clear()
    {
        GameObject.Destroy(_anim);
        if (_element != null)
        {
            _element.listener = null;
        }
        _element = null;
        
    }
}
