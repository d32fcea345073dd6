using System.Collections;
using UnityEngine;

/// <summary>
/// Star on a brick. The prefab sits on the brick's element layer; when the star is blown it plays
/// "blow" and is destroyed once the clip is over.
/// </summary>
public class StarBrickElementView : IBrickElementListener
{
    private BrickView _view;
    private StarBrickElement _element;
    private GameObject _anim;

    public StarBrickElementView() { }

    public void Init(BrickView view, IBrickElement element)
    {
        _view = view;
        _element = element as StarBrickElement;
        _element.listener = this;

        var prefab = Resources.Load<GameObject>("level/star");
        if (prefab == null)
        {
            return;
        }

        _anim = Object.Instantiate(prefab);
        _anim.transform.SetParent(_view.brickElementLayer.transform, false);
        _anim.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// The star is detached from the brick, which may be removed meanwhile, and left in place for
    /// the 1 s clip.
    /// </summary>
    public void OnDestroyed()
    {
        if (_anim == null)
        {
            return;
        }

        var anim = _anim;
        _anim = null;
        if (_view != null && _view.fieldView != null)
        {
            anim.transform.SetParent(_view.fieldView.animationLayer, true);
        }

        var animator = anim.GetComponent<Animator>();
        if (animator != null)
        {
            animator.Play("blow");
        }

        MainBehavior.Instance.StartCoroutine(OnBlow(anim));
    }

    private IEnumerator OnBlow(GameObject anim)
    {
        yield return new WaitForSeconds(1f);
        Object.Destroy(anim);
    }

    public void Clear()
    {
        Object.Destroy(_anim);
        if (_element != null)
        {
            _element.listener = null;
        }
        _element = null;
        _view = null;
    }
}
