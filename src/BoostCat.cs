/*
 * Plays random idle animations for a cat pet, skipping them while it dances. Start registers three
 * weighted actions and starts DoRandomAction. That coroutine plays the action chosen by
 * GetNextAnimation, waits, and then starts a fresh copy of itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class BoostCat : BoostPetBase {
    private Animator                    _animator;
    private Dictionary<Action, float>   _actions = new Dictionary<Action, float>();

    protected override void Start () {
        _animator = GetComponent<Animator>();

        _actions.Add(Blink, 0.4f);
        _actions.Add(Wink, 0.4f);
        _actions.Add(Wash, 0.2f);

        StartCoroutine(DoRandomAction());
    }

    protected override IEnumerator DoRandomAction() {
        PlayNextAnimation();
        // The integer overload of Random.Range excludes its maximum, so the pause is 3, 4, 5 or 6
        // whole seconds.
        yield return new WaitForSeconds(Random.Range(3, 7));
        StartCoroutine(DoRandomAction());
    }

    protected override Action GetNextAnimation() {
        // This is a weighted pick: r falls in [0, sum] and each entry owns the range (s, s +
        // weight]. With weights 0.4, 0.4 and 0.2, r = 0.5 skips Blink's (0, 0.4] and lands in
        // Wink's (0.4, 0.8]. An r of exactly 0 matches no range and falls back to the first entry.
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
        // Idle actions never cut into a dance that is already playing on layer 0.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("dance")) {
            return;
        }
        var action = GetNextAnimation();
        action();
    }

    private void Blink() {
        _animator.Play("blink");
    }

    private void Wink() {
        _animator.Play("wink");
    }

    private void Wash() {
        _animator.Play("wash");
    }

    private void Dance() {
        // PlayDance can be called before Start has cached the Animator.
        if (_animator != null) {
            _animator.Play("dance");
        }
    }

    public override void PlayDance() {
        Dance();
    }
}
