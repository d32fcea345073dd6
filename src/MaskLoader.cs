/*
 * Plays a linear 0.9 s growth of the mask's height from 200 to 600, with width fixed at 130, each
 * time the object is enabled. Disabling snaps the mask back to 130×200 and kills the tween, so the
 * next enable replays from the start.
 */
using DG.Tweening;

using UnityEngine;


public class MaskLoader : MonoBehaviour
{
    [SerializeField] private RectTransform _mask;
    
    private Tweener _tweener;

    private float _baseWidth = 130;
    private float _baseHeight = 200;
    private float _targetHeight = 600;
    
    public void ShowTreeAnim()
    {
        _tweener = _mask.DOSizeDelta(new Vector2(_baseWidth, _targetHeight), 0.9f)
                        .SetEase(Ease.Linear);
    }

    private void OnDisable()
    {
        _mask.sizeDelta = new Vector2(_baseWidth, _baseHeight);
        _tweener.Kill();
        _tweener = null;
    }

    private void OnEnable()
    {
        ShowTreeAnim();
    }
}
