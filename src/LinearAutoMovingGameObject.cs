using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Image that slides in a straight line at constant speed, used by ObjectsSpinner.
/// </summary>
public class LinearAutoMovingGameObject : MonoBehaviour
{
    public Tween Move(Vector3 from, Vector3 to, float duration, Action onArrive = null)
    {
        gameObject.SetActive(true);
        transform.DOKill();
        transform.localPosition = from;
        return transform.DOLocalMove(to, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            if (onArrive != null)
                onArrive();
        });
    }
}
