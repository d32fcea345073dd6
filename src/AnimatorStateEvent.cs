/*
 * Polls the animator's base layer once per frame and runs every registered action whose key
 * matches the name of the state just entered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimatorStateEvent : MonoBehaviour {
	public Animator animator;
	public Dictionary<string, Action> statesEnterActions = new Dictionary<string, Action>();
	
	private AnimatorStateInfo _lastStateInfo;
	
	void Start()
	{
		_lastStateInfo = animator.GetCurrentAnimatorStateInfo(0);
	}
	
	void Update()
	{
		AnimatorStateInfo currentInfo = animator.GetCurrentAnimatorStateInfo(0);
		
		// A state counts as entered when its hash changes or its normalized time drops, so
		// restarting the same state also fires its actions.
		if (currentInfo.fullPathHash != _lastStateInfo.fullPathHash || currentInfo.normalizedTime < _lastStateInfo.normalizedTime)
		{
			foreach (var kv in statesEnterActions)
			{
				if (currentInfo.IsName(kv.Key))
				{
					kv.Value();
				}
			}
		}
		
		_lastStateInfo = currentInfo;
	}
}
