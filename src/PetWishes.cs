/*
 * Runs a pet's "wish" requests toward a toy or feeder. TryUseDecor picks a wish from the toy type;
 * the wish is stored as a name that doubles as the animator trigger. The pet walks to the toy's
 * wish spot, turns, and fires that trigger. OnWishEnd sets the repeat count and re-triggers while
 * the wish lasts, and EndWish resets the trigger and clears the state.
 */
using UnityEngine;

public class PetWishes
{
	private Animators _animatorPet;
	private PetController _pet;
	private string _wishState;

	public PetWishes(PetController p, Animators aP)
	{
		_animatorPet = aP;
		_pet = p;
	}

	public bool IsWishes { get; private set; }

	public bool CanWishPlayOrSleep
	{
		get { return !IsWishes && _wishState != "wishEat"; }
	}

	public bool WishesEat
	{
		get { return IsWishes && _wishState == "wishEat"; }
	}

	public bool WishesInterrupt { get; set; }

	public bool IsLocked { get; set; }

	public void EndWish()
	{
		if (!IsWishes)
		{
			return;
		}
		_animatorPet.ResetTrigger(_wishState);
		_wishState = string.Empty;
		IsWishes = false;
	}

	/// <summary>
	/// Feeders skip the play/sleep gate and the interrupt flag, so hunger can still raise a wish
	/// when those would block play or sleep.
	/// </summary>
	public void TryUseDecor(ToyController toy)
	{
		if (IsWishes)
		{
			return;
		}
		if (toy is FeederController)
		{
			TryToMakeWish("wishEat", toy);
		}
		else
		{
			if (!CanWishPlayOrSleep)
			{
				return;
			}
			if (WishesInterrupt)
			{
				return;
			}
			string wishes = toy.IsToyForSleep ? "wishSleep" : "wishPlay";
			TryToMakeWish(wishes, toy);
		}
	}

	private void TryToMakeWish(string wishes, ToyController toy)
	{
		if (_pet.RandomRun)
		{
			return;
		}
		if (IsLocked)
		{
			return;
		}
		// The wish is recorded even if the pet is busy with a toy; it only walks over when it has
		// no current toy, and first fires and clears any pending toy callback.
		_wishState = wishes;
		IsWishes = true;
		if (_pet.currentToy != null)
		{
			return;
		}
		if (_pet.onToyActionDone != null)
		{
			_pet.onToyActionDone();
			_pet.onToyActionDone = null;
		}
		_pet.GoTo(toy.WishPosition, delegate
		{
			_pet.RotateTo(toy.WishRotation, DoWish, 0.4f);
		}, null, 0f);
	}

	private void DoWish()
	{
		// EndWish may clear the state during the walk, so the trigger is skipped if it has already
		// ended.
		if (_wishState != string.Empty)
		{
			_animatorPet.SetBool("ignoreRandom", true);
			_animatorPet.SetTrigger(_wishState);
		}
	}

	public void OnWishEnd()
	{
		// Repeat counts come from client settings per wish, with 3 for any other state; the
		// trigger fires again only while the wish is still active.
		int delay;
		switch (_wishState)
		{
			case "wishEat":
				delay = SettingsLibrary.Instance.client.wish.eatDelay;
				break;
			case "wishSleep":
				delay = SettingsLibrary.Instance.client.wish.sleepDelay;
				break;
			case "wishPlay":
				delay = SettingsLibrary.Instance.client.wish.playDelay;
				break;
			default:
				delay = 3;
				break;
		}
		_animatorPet.SetInteger("repeatCount", delay);
		if (IsWishes)
		{
			_animatorPet.SetTrigger(_wishState);
		}
	}
}
