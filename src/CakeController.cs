/*
 * Eat plays the "vfx_cake" effect and fades every child sprite to transparent over five seconds
 * before hiding the cake.
 */
using DG.Tweening;
using UnityEngine;

public class CakeController : DecorController
{
    private Animator _cakeAnimator;

    public void Eat()
    {
        _cakeAnimator = transform.Find("decor").Find("vfx_cake").GetComponent<Animator>();
        _cakeAnimator.Play("play");
        var objectSprites =  GetComponentsInChildren<SpriteRenderer>();
        if (objectSprites != null && objectSprites.Length > 0)
        {
            foreach (var sprite in objectSprites)
            {
                // Each sprite's tween deactivates the whole object when it completes. If there are
                // no sprites, the cake stays visible.
                sprite.DOFade(0, 5.0f).OnComplete(()=>
                    {
                        gameObject.SetActive(false);
                    }
                );
            }
        }
    }
}
