/*
 * Stops new bath bubble particles from spawning and hides the bubble object 30 seconds later.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetBathBubbles : MonoBehaviour
{
    [SerializeField]
    private List<ParticleSystem> pS = default;
    public void WashBubbles()
    {
        if (gameObject.activeSelf)
            MainBehavior.Instance.StartCoroutine(WashBubblesSlowly());
    }
    IEnumerator WashBubblesSlowly()
    {
        for (int i = 0; i < pS.Count; i++)
        {
            ClearParticle(pS[i]);
        }
        yield return new WaitForSeconds(30);
        // Unity's null check skips the hiding if this component was destroyed during the wait.
        if (this != null)
        {
            gameObject.SetActive(false);
        }
    }
     void ClearParticle(ParticleSystem ps)
    {
        if (ps == null) return;
        var lifetime = ps.main.startLifetime;
        var main = ps.emission;
        var rate = new ParticleSystem.MinMaxCurve();
        var startLifetime = new ParticleSystem.MinMaxCurve();
        rate = ps.emission.rateOverTime;
        startLifetime = ps.main.startLifetime;
        // A zero emission rate stops new particles, while existing ones live out their lifetime.
        rate.constant = 0;
        startLifetime.constant = 0;
        main.rateOverTime = rate;
        lifetime = startLifetime;
    }
}
