/*
 * Swings `_top` endlessly like a wind vane, turning it every 0.7 s to a random yaw within ±31
 * degrees over 0.7 s.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class VaneController : MonoBehaviour
{
    [SerializeField] private Transform _top = null;

    /// <summary>
    /// The `WaitForSeconds` object is cached so the endless loop does not allocate a new one on
    /// every iteration.
    /// </summary>
    private WaitForSeconds _wait07 = new WaitForSeconds(0.7f);
    
    private void Start()
    {
        StartCoroutine(WindSimulation());
    }

    private IEnumerator WindSimulation()
    {
        while (true)
        {
            yield return _wait07;
            
            _top.transform.DOLocalRotate(new Vector3(0, Random.Range(-31f, 31f), 0), 0.7f).SetEase(Ease.InOutQuad);
        }
    }
}
