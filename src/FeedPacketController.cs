using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The feed pack over a feeder. Show drops it from the feeder's air point to its land point and
/// then fills the bowl (onShown); LaunchFeed pours it and takes it away, after which the pack
/// destroys itself.
/// </summary>
public class FeedPacketController : MonoBehaviour
{
    private const float DROP_TIME = 0.6f;
    private const float POUR_TIME = 1f;
    private const float LEAVE_TIME = 0.5f;

    private bool _landed;
    private bool _launched;

    public void Show(FeederController feeder, Action onShown)
    {
        Transform air = feeder != null ? feeder.FeedPackPointAir : null;
        Transform land = feeder != null ? feeder.FeedPackPointLand : null;

        Vector3 landPosition = land != null ? land.position : (feeder != null ? feeder.transform.position : transform.position);
        transform.position = air != null ? air.position : landPosition + Vector3.up * 3f;
        transform.DOMove(landPosition, DROP_TIME).SetEase(Ease.OutBounce);

        StartCoroutine(ShowEnumerator(landPosition, onShown));
    }

    private IEnumerator ShowEnumerator(Vector3 landPosition, Action onShown)
    {
        yield return new WaitForSeconds(DROP_TIME);
        transform.position = landPosition;
        _landed = true;

        if (onShown != null)
        {
            onShown();
        }
        if (_launched)
        {
            StartCoroutine(PourEnumerator());
        }
    }

    /// <summary>
    /// Pours the feed once the pack has landed.
    /// </summary>
    public void LaunchFeed()
    {
        if (_launched)
        {
            return;
        }
        _launched = true;
        if (_landed)
        {
            StartCoroutine(PourEnumerator());
        }
    }

    private IEnumerator PourEnumerator()
    {
        AudioManager.Instance.PlaySound("feed", false);
        transform.DORotate(transform.eulerAngles + new Vector3(0, 0, 60f), POUR_TIME * 0.5f);
        yield return new WaitForSeconds(POUR_TIME);

        transform.DOMove(transform.position + Vector3.up * 3f, LEAVE_TIME);
        transform.DOScale(0f, LEAVE_TIME);
        yield return new WaitForSeconds(LEAVE_TIME);

        Destroy(gameObject);
    }
}
