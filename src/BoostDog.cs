/*
 * Plays random idle animations for a dog pet, skipping them while it dances. Start registers four
 * weighted actions: Blink at 0.4, and Yawn, Paw and Turn at 0.2 each. It then starts
 * DoRandomAction, which plays one chosen action, pauses, and starts a new copy of itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Random = UnityEngine.Random;

public class BoostDog : BoostPetBase {
    private Animator                    _animator;
    private Dictionary<Action, float>   _actions = new Dictionary<Action, float>();

    protected override void Start () {
        _animator = GetComponent<Animator>();

        _actions.Add(Blink, 0.4f);
        _actions.Add(Yawn, 0.2f);
        _actions.Add(Paw, 0.2f);
        _actions.Add(Turn, 0.2f);

        StartCoroutine(DoRandomAction());
    }

    protected override IEnumerator DoRandomAction() {
        PlayNextAnimation();
        // The pause is 3 to 6 whole seconds, because the integer Random.Range excludes its upper
        // bound. The next cycle runs as a separate coroutine rather than as a loop.
        yield return new WaitForSeconds(Random.Range(3, 7));
        StartCoroutine(DoRandomAction());
    }

    /// <summary>
    /// The weights sum to 1.0. For example, r = 0.7 passes Blink's (0, 0.4] and Yawn's (0.4, 0.6]
    /// and returns Paw, whose range is (0.6, 0.8]. If r matches no range, either because it is
    /// exactly 0 or because it lands past the running total through float rounding, the first entry
    /// is returned.
    /// </summary>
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
        // A dance already playing on layer 0 is left to finish.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("dance")) {
            return;
        }
        var action = GetNextAnimation();
        action();
    }

    private void Blink() {
        _animator.Play("blink");
    }

    private void Yawn() {
        _animator.Play("yawn");
    }

    private void Paw() {
        _animator.Play("paw");
    }

    private void Turn() {
        _animator.Play("turn");
    }

    private void Dance() {
        // The Animator is only cached in Start, so PlayDance may arrive while it is still null.
        if (_animator != null)
            _animator.Play("dance");
    }

    public override void PlayDance() {
        Dance();
    }
}
