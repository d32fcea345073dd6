/*
 * Dog pet built on PetController. FillReferences finds the animator, state events and bones under
 * "dog_anim". CustomStart hooks the trick states and starts standing. DoAction maps an action id
 * to an animator state and a "repeatCount" loop value, one frame later. Negative ids are built-in
 * moves; positive ids take their loop counts from AnimationLibrary. Activate and Deactivate change
 * which ids are added to the animation pool.
 */
using System;
using System.Collections;
using UnityEngine;

public class PuppyController : PetController
{
	/// <summary>
	/// Built-in behaviours with fixed repeat counts; the positive ids below are also
	/// AnimationLibrary keys.
	/// </summary>
	const int STAY =       -1;
	const int IDLE =       -2;
	const int DISCONTENT = -3;
	const int WALK =       -4;

	const int RUN_IN_CIRCLE = 6;
	const int FRONT_PAWS =    7;
	const int BACK_PAWS =     8;
	const int DANCE =         9;
	const int DIE =           10;

	[SerializeField] GameObject _hat; 

	Vector3 _walkPosition;

	public override void CustomStart()
	{
		base.CustomStart();
		
		ReminderPoint = transform.Find("ReminderPoint");
		_hat.gameObject.SetActive(SettingsLibrary.Instance.client.showNewYear);
		
		AddAnimation(STAY, 0.5f, true);
		// Each trick state calls OnAnimStart when the animator enters it.
		stateEvent.statesEnterActions.Add("backPaws", OnAnimStart);
		stateEvent.statesEnterActions.Add("dance", OnAnimStart);
		stateEvent.statesEnterActions.Add("die", OnAnimStart);
		stateEvent.statesEnterActions.Add("frontPaws", OnAnimStart);
		stateEvent.statesEnterActions.Add("runInCircle", OnAnimStart);
		
		Stay();
		Activate();
	}

	protected override void FillReferences()
	{
		base.FillReferences();
		Transform anim = transform.Find("dog_anim");
		animator = anim.GetComponent<Animator>();
		stateEvent = anim.GetComponent<AnimatorStateEvent>();
		headBone = anim.transform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine/CATRigHub003").gameObject;
		
		_body = anim.transform.Find("CATRigHub001/CATRigSpine1");
		// Overwrites the serialized _hat with the hat under the head bone.
		_hat = anim.transform.Find("CATRigHub001/CATRigSpine1/CATRigSpine2/CATRigHub002/CATRigSpine/CATRigHub003/dog_hat").gameObject;
	}

	protected override Transform DefineSkinTransform()
	{
		return transform.Find("dog_anim");
	}

	void Stay()
	{
		// Skipped when the animator has no controller or is not running, so a pet with no
		// controller yet does not fail.
		if (animator.runtimeAnimatorController != null && animator.isActiveAndEnabled)
		{
			animator.SetInteger("repeatCount", 4);
			animator.Play("stay");
		}
	}

	void Walk()
	{
		isRun = true;
		// Picks a random ground point with x from -20 to 30 and z from -4 to 9; if
		// CheckWalkPosition rejects it, the next pooled animation plays instead of walking.
		_walkPosition = new Vector3(UnityEngine.Random.Range(-20f, 30f), 0, UnityEngine.Random.Range(-4f, 9f));
		if(CheckWalkPosition(_walkPosition) == false)
		{
			DoAction(GetNextAnimation());
			return;
		}
		animator.SetInteger("repeatCount", 1);
		StartCoroutine(MoveToPosition(_walkPosition));
	}

	void Idle()
	{
		animator.SetInteger("repeatCount", 2);
		animator.Play("idle");
	}

	void Discontent()
	{
		animator.SetInteger("repeatCount", 0);
		animator.Play("discontent");
	}

	void BackPaws()
	{
		animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(BACK_PAWS).animationLoops);
		animator.Play("backPaws");
	}

	void Dance()
	{
		animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(DANCE).animationLoops);
		animator.Play("dance");
	}

	void Die()
	{
		animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(DIE).animationLoops);
		animator.Play("die");
	}

	void FrontPaws()
	{
		animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(FRONT_PAWS).animationLoops);
		animator.Play("frontPaws");
	}

	void RunInCircle()
	{
		animator.SetInteger("repeatCount", AnimationLibrary.Instance.GetItem(RUN_IN_CIRCLE).animationLoops);
		animator.Play("runInCircle");
	}

	/// <summary>
	/// The base call runs first; the dog then walks there on its own coroutine, passing
	/// ignoreBlocks on.
	/// </summary>
	public override void MoveTo(Vector3 position, bool ignoreBlocks = false, Action callback = null)
	{
		base.MoveTo(position, ignoreBlocks, callback);
		_walkPosition = position;
		StartCoroutine(MoveToPosition(_walkPosition, ignoreBlocks));
	}

	public override void DoAction(int id, bool ignoreRandom = false, Action callback = null)
	{
		base.DoAction(id, ignoreRandom, callback);
		
		StartCoroutine(DoActionAfter(id));
	}
	
	/// <summary>
	/// Waits for the end of the frame so the base DoAction work lands first; an unknown id falls
	/// back to Stay.
	/// </summary>
	private IEnumerator DoActionAfter(int id)
	{
		yield return new WaitForEndOfFrame();
		switch (id)
		{
			case RUN_IN_CIRCLE:
				RunInCircle();
				break;

			case FRONT_PAWS:
				FrontPaws();
				break;

			case BACK_PAWS:
				BackPaws();
				break;

			case DANCE:
				Dance();
				break;

			case DIE:
				Die();
				break;

			case STAY:
				Stay();
				break;

			case IDLE:
				Idle();
				break;

			case DISCONTENT:
				Discontent();
				break;

			case WALK:
				Walk();
				break;
			
			default:
				Stay();
				break;
		}
	}

	/// <summary>
	/// The move coroutine is kept in the shared coroutine field, unlike the ones started by Walk
	/// and MoveTo.
	/// </summary>
	protected override void GoToObject(Vector3 position)
	{
		_walkPosition = position;
		animator.SetInteger("repeatCount", 0);
		animator.SetTrigger("stay");
		coroutine = StartCoroutine(MoveToPosition(_walkPosition));
	}

	public override void DoActionWithObject(int objectId, Action onDone)
	{
		base.DoActionWithObject(objectId, onDone);
		switch (objectId)
		{
			// Only object id 110 starts a dog action, Eat; other ids do only the base work.
			case 110:
				Eat();
				break;
		}
	}

	protected override void OnMoveEnd()
	{
		// Zeroes the repeat count before the base end-of-move handling.
		animator.SetInteger("repeatCount", 0);
		base.OnMoveEnd();
	}

	public override void Activate()
	{
		base.Activate();
		// Active pets add walking, idle and discontent to the pool; Deactivate adds STAY again.
		AddAnimation(WALK, 0.3f, true);
		AddAnimation(IDLE, 0.2f);
		AddAnimation(DISCONTENT, 0f, true);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		AddAnimation(STAY, 0.5f, true);
	}

	public override void PlayIdle()
	{
		base.PlayIdle();
		Idle();
	}
}
