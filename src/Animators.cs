/*
 * Wraps a list of Unity Animators so one call drives them all: each method loops the list and
 * forwards the same state name or parameter to every animator that is active and enabled at that
 * moment. Animators are only added, never removed, so an animator added twice gets each call
 * twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class Animators
{
	private readonly List<Animator> _animators = new List<Animator>();

	public Animators()
	{
	}

	public void AddAnimator(Animator animator)
	{
		_animators.Add(animator);
	}

	public void Play(string name)
	{
		foreach (Animator animator in _animators)
		{
			// Inactive or disabled animators are skipped, not queued, so they miss this change for
			// good.
			if (animator.isActiveAndEnabled)
			{
				animator.Play(name);
			}
		}
	}

	public void SetBool(string name, bool value)
	{
		foreach (Animator animator in _animators)
		{
			if (animator.isActiveAndEnabled)
			{
				animator.SetBool(name, value);
			}
		}
	}

	public void SetInteger(string name, int value)
	{
		foreach (Animator animator in _animators)
		{
			if (animator.isActiveAndEnabled)
			{
				animator.SetInteger(name, value);
			}
		}
	}

	public void SetTrigger(string name)
	{
		foreach (Animator animator in _animators)
		{
			if (animator.isActiveAndEnabled)
			{
				animator.SetTrigger(name);
			}
		}
	}

	public void ResetTrigger(string name)
	{
		foreach (Animator animator in _animators)
		{
			if (animator.isActiveAndEnabled)
			{
				animator.ResetTrigger(name);
			}
		}
	}
}
