/*
 * Makes a tree's particles burst when it is tapped or dragged over: emission rises to 50 at 1.3
 * speed, and a coroutine returns it to 3 at normal speed after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Lean;
using UnityEngine;

public class TreeController : MonoBehaviour
{
    [SerializeField] private ParticleSystem _ps;

    private bool _isTap = false;

    private void Start()
    {
        LocationInputManager.OnLocationTap += OnTap;
        LeanTouch.OnFingerDrag += OnDrag;
    }

    private void OnDestroy()
    {
        LocationInputManager.OnLocationTap -= OnTap;
        LeanTouch.OnFingerDrag -= OnDrag;
    }

    /// <summary>
    /// Any drag first ends a running burst, ignores drags over the UI, and restarts the burst only
    /// when the ray hits this tree's own collider.
    /// </summary>
    private void OnDrag(LeanFinger finger)
    {
        if (_isTap)
        {
            var em = _ps.emission;
            em.rateOverTime = 3;
            var mm = _ps.main;
            mm.simulationSpeed = 1;
            _isTap = false;
        }

        if (LeanTouch.GuiInUse)
        {
            return;
        }

        Ray ray = finger.GetRay();
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            if (hit.collider.gameObject == gameObject)
            {
                Debug.Log(name);
                var em = _ps.emission;
                em.rateOverTime = 50;
                var mm = _ps.main;
                mm.simulationSpeed = 1.3f;
                _isTap = true;
                StartCoroutine(TapEnumerator());
            }
        }
    }

    private void OnTap(GameObject tappedObject)
    {
        if (tappedObject == gameObject)
        {
            Debug.Log(name);
            var em = _ps.emission;
            em.rateOverTime = 50;
            var mm = _ps.main;
            mm.simulationSpeed = 1.3f;
            _isTap = true;
            StartCoroutine(TapEnumerator());
        }
    }

    /// <summary>
    /// Each tap or drag hit starts another such coroutine, and each one resets the particles when
    /// its two seconds pass.
    /// </summary>
    private IEnumerator TapEnumerator()
    {
        yield return new WaitForSeconds(2f);
        var em = _ps.emission;
        em.rateOverTime = 3;
        var mm = _ps.main;
        mm.simulationSpeed = 1;
        _isTap = false;
        
    }
}
