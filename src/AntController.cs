/*
 * Spawns one ant sprite near a target, gives it a ground shadow, and runs three endless
 * coroutines: one mirrors the sprite toward the target, one keeps the shadow under it, and one
 * either jumps onto the target or wanders beside it every 2 s. Load must be called once after
 * instantiation, with the object parented under an AntsManager, which supplies the shadow prefab.
 * Despawn fades both sprites and destroys the ant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class AntController : MonoBehaviour
{
    private Transform _target;
    private Transform _shadow;
    private SpriteRenderer _shadowSprite;
    
    public void Load(Transform target)
    {
        _target = target;
        // Spawn offset is x within ±1 and z within -0.75..0.25 of the target, at fixed height
        // 0.28; Move reuses the same ranges for its wander points.
        transform.position =
            new Vector3(_target.position.x + Random.Range(-1.0f, 1.0f), 
                0.28f, _target.position.z + Random.Range(-0.75f, 0.25f));
        // The shadow is parented to the manager rather than the ant, so it goes away when the
        // manager is destroyed, not when the ant is.
        _shadow = Instantiate(transform.parent.GetComponent<AntsManager>()._antShadow, transform.parent).GetComponent<Transform>();
        _shadowSprite = _shadow.GetComponent<SpriteRenderer>();
        GetComponent<SpriteRenderer>().DOFade(1, 1);
        _shadowSprite.DOFade(1, 1);
        StartCoroutine(Move());
        StartCoroutine(ChangeDirection());
        StartCoroutine(MoveShadow());
    }

    private IEnumerator ChangeDirection()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (transform.position.x < _target.position.x)
            {
                // Negative x scale mirrors the sprite while it stands left of the target.
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * - 1.0f, transform.localScale.y,
                    transform.localScale.z);
            }
            else
            {
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y,
                    transform.localScale.z);
            }
        }
    }

    private IEnumerator MoveShadow()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.02f);
            _shadow.transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);
        }
    }
    
    private IEnumerator Move()
    {
        while (true)
        {
            yield return new WaitForSeconds(2);
            // A bite has a 30% chance per 2 s tick and also needs the ant within 4.5 of the target
            // along x; the shadow dims to 0.5 and back during the 0.75 s jump.
            var biteTime = Random.Range(0f, 100f) < 30f ? true : false;
            var dif = transform.position - _target.position;
            if (biteTime && Mathf.Abs(dif.x) < 4.5f)
            {
                var iThrowUp = new Vector3(_target.position.x, 0.28f, _target.position.z);  
                transform.DOJump(iThrowUp, 1.25f, 1, 0.75f, false);
                _shadowSprite.DOFade(0.5f, 0.35f).OnComplete(() =>
                {
                    _shadowSprite.DOFade(1, 0.35f);
                });
            }
            else
            {
                var iGo = new Vector3(_target.position.x + Random.Range(-1.0f, 1.0f), 
                    0.28f, _target.position.z + Random.Range(-0.75f, 0.25f));
                transform.DOMove(iGo, 1.5f, false);
            }
        }
    }
    
    public void Despawn()
    {
        _shadowSprite.DOFade(0.0f, 3);
        GetComponent<SpriteRenderer>().DOFade(0.0f, 1).SetDelay(Random.Range(2.0f, 3.5f)).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
