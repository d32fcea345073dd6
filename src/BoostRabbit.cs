/*
 * Rabbit that plays a weighted-random idle animation every few seconds, skipping while it is in
 * the "dance" state, and plays "paws" when asked to dance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class BoostRabbit : BoostPetBase
{
    /// <summary>
    /// Maps each idle animation to its pick weight; the weights need not sum to one.
    /// </summary>
    private Dictionary<Action, float> _actions = new Dictionary<Action, float>();

    private Animator _animator;

    protected override void Start()
    {
        _animator = GetComponent<Animator>();
        _actions.Add(Blink, 0.4f);
        _actions.Add(Smell, 0.2f);
        _actions.Add(Wash, 0.2f);
        StartCoroutine(DoRandomAction());

    }
    protected override IEnumerator DoRandomAction()
    {
        PlayNextAnimation();
        // The integer overload of Range excludes its max, so the wait is 5 to 9 whole seconds
        // before a fresh coroutine repeats the cycle.
        yield return new WaitForSeconds(UnityEngine.Random.Range(5, 10));
        StartCoroutine(DoRandomAction());
    }
    protected override Action GetNextAnimation()
    {
        float sum = _actions.Sum(pair => pair.Value);
        float rnd = UnityEngine.Random.Range(0, sum);
        float start = 0;
        foreach (var action in _actions)
        {
            // Each action owns the range (start, start + weight]. With weights 0.4, 0.2 and 0.2
            // the sum is 0.8, and rnd 0.5 misses (0, 0.4] and lands in (0.4, 0.6], giving Smell.
            if (rnd > start && rnd <= start + action.Value)
                return action.Key;
            start += action.Value;
        }
        // Reached when rnd is 0, which no range holds, so the first entry is used.
        return _actions.ToArray()[0].Key;
    }

    protected override void PlayNextAnimation()
    {
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("dance")) { return; }
        var action = GetNextAnimation();
        action();
    }

    private void Blink()
    {
        _animator.Play("blink");
    }
    private void Smell()
    {
        _animator.Play("smell");
    }
    private void Wash()
    {
        _animator.Play("wash");

    }

    private void Dance()
    {
        if (_animator != null)
        {
            _animator.Play("paws");
        }
    }

    public override void PlayDance()
    {
        Dance();
    }
}
