using System;
using DG.Tweening;
using QuickPool;
using UnityEngine;

/// <summary>
/// Pooled carrier of one flying reward image (crystal or key) from a drop tile to its counter.
/// VisualizeDrop sets the public fields, then LaunchImage spawns the image, flies it in an arc and
/// calls onFinish on landing, always after the flight time, even when there is nothing to fly:
/// VisualizeDrop counts the landings before it closes its window.
/// </summary>
public class BallisticGameObject : MonoBehaviour
{
    private const float JUMP_POWER = 2f;
    /// <summary>
    /// Time the landing effect stays before it goes back to the pool.
    /// </summary>
    private const float BOOM_TIME = 1f;

    /// <summary>
    /// Parent of the flying image.
    /// </summary>
    public GameObject containerUI;
    /// <summary>
    /// Where the image lands.
    /// </summary>
    public GameObject prefabTarget;
    /// <summary>
    /// Name of the reward ("Crystal", "Key").
    /// </summary>
    public string templateName;
    /// <summary>
    /// World position the image starts from.
    /// </summary>
    public Vector3 difStartPosVector;
    /// <summary>
    /// Spawn the boomName effect at the target on landing.
    /// </summary>
    public bool haveEffect;
    public string boomName;

    /// <summary>
    /// isInstant skips the flight: the image lands on the next tween update.
    /// </summary>
    public void LaunchImage(Action onFinish, float duration, bool isInstant, string prefabName)
    {
        GameObject image = PFPoolManager.Instance.Spawn(prefabName, false);
        if (image != null)
        {
            if (containerUI != null)
                image.transform.SetParent(containerUI.transform, false);
            image.transform.position = difStartPosVector;
            image.SetActive(true);
        }

        float flightTime = isInstant ? 0f : duration;
        Transform mover = image != null ? image.transform : transform;
        Vector3 end = prefabTarget != null ? prefabTarget.transform.position : difStartPosVector;

        mover.DOJump(end, JUMP_POWER, 1, flightTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            if (haveEffect && prefabTarget != null && !string.IsNullOrEmpty(boomName))
            {
                GameObject boom = PFPoolManager.Instance.Spawn(boomName, false);
                if (boom != null)
                {
                    boom.transform.position = end;
                    boom.SetActive(true);
                    DOTween.Sequence().AppendInterval(BOOM_TIME).OnComplete(() => { boom.Despawn(); });
                }
            }

            if (image != null)
                image.Despawn();
            gameObject.Despawn();

            if (onFinish != null)
                onFinish();
        });
    }
}
