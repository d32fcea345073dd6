/*
 * Hamster pet. Start only caches the Animator; it registers no weighted actions and starts no
 * random-action coroutine. PlayDance writes a log line instead of animating. The weighted picker
 * and the dance check work the same way as in the other pets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Random = UnityEngine.Random;

public class BoostHamster : BoostPetBase {
    private Animator                    _animator;
    private Dictionary<Action, float>   _actions = new Dictionary<Action, float>();

    protected override void Start () {
        _animator = GetComponent<Animator>();
    }

    protected override IEnumerator DoRandomAction() {
        PlayNextAnimation();
        // The integer Random.Range gives a pause of 3 to 6 whole seconds.
        yield return new WaitForSeconds(Random.Range(3, 7));
        StartCoroutine(DoRandomAction());
    }

    protected override Action GetNextAnimation() {
        float weight = _actions.Sum(pair => pair.Value);
        float r = Random.Range(0f, weight);
        float s = 0f;

        foreach (KeyValuePair<Action, float> item in _actions) {
            if (r > s && r <= s + item.Value) {
                return item.Key;
            }
            s += item.Value;
        }
        return _actions.ToArray()[0].Key;
    }

    protected override void PlayNextAnimation() {
        // Returns early while layer 0 is in the "dance" state.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("dance")) {
            return;
        }
        var action = GetNextAnimation();
        action();
    }

    public override void PlayDance() {
        Debug.Log("Dancing hammer");
    }
}
