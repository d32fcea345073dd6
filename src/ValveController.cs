/*
 * Toggles a child particle effect on each tap. The first tap finds the `ParticleSystem` (inactive
 * included), activates its object and marks it on. Later taps alternate between `Stop` and `Play`.
 */
using UnityEngine;

public class ValveController : DecorController
{
    private ParticleSystem ps;

    private bool _isOn;

    public override void TapHandler()
    {
        base.TapHandler();
    }

    protected override void TapEventStart()
    {
        base.TapEventStart();

        if (ps == null)
        {
            ps = GetComponentInChildren<ParticleSystem>(true);
            ps.gameObject.SetActive(true);
            // On the first tap the object is only activated, without `Play`; the effect is assumed
            // to be playing, and the next tap stops it.
            _isOn = true;
            return;
        }

        if (_isOn)
        {
            ps.Stop();
        }
        else
        {
            ps.Play();
        }
        _isOn = !_isOn;
    }
}
