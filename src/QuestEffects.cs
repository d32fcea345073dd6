/*
 * Runs scripted scene effects for particular quests, decor and skins. Most entry points first test
 * the quest or skin id with one of the Is* predicates and return false when it does not match, so
 * a caller can try them in turn and learn which one handled the quest. Every scene lookup goes
 * through the "Pets" and "Decor" root objects and their "pet_<id>" and "decor_<id>" children.
 * Longer sequences are chained with MainBehavior coroutines and Invoke delays, or with static
 * event handlers that unsubscribe themselves on their first call, such as
 * LocationScene.OnAllLoaded after a scene load. Many sequences end by calling
 * QuestEffectController.ForceShowEffectCallback and bringing input and the location UI back.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds no fields. Everything that persists between calls lives in scene objects, singletons and
/// the static event subscriptions that these methods add and remove.
/// </summary>
public class QuestEffects
{
	public static bool IsWash(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.CAT_WASH_QUEST || questLib.id == QuestLibrary.DOG_WASH_QUEST || questLib.id == QuestLibrary.RABBIT_WASH_QUEST;
	}

	public static bool IsTrainTurnOn(QuestLibItem questLib)
	{
		// Compares against the literal quest id 77, not a QuestLibrary constant.
		return questLib.id == 77;
	}

    public static bool IsHamsterFeeder(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_HAMSTER_FEEDER_QUEST;
	}

    public static bool IsTravel(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.DOG_TRAVEL || questLib.id == QuestLibrary.CAT_TRAVEL || questLib.id == QuestLibrary.RABBIT_TRAVEL;
    }

	public static bool IsBalloonTakeOff(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.BALLOON_2;
	}

	public static bool IsHairdryer(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.CAT_HAIRDRYER_QUEST || questLib.id == QuestLibrary.DOG_HAIRDRYER_QUEST || questLib.id == QuestLibrary.RABBIT_HAIRDRYER_QUEST;
	}

	public static bool IsDirtyOven(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.DIRTY_OVEN;
	}

	public static bool IsChangeLocationQuest(QuestLibItem questLib)
	{
		// True only for the last quest of its global quest, and only when that global quest names
		// a transition location with an id above zero.
		return questLib.IsLastForGlobal && questLib.GlobalQuest.transitionLocationID > 0;
	}

	public static bool IsDogBrokeFence(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.DOG_BROKE_FENCE;
	}

	public static bool IsDogBiteMouse(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_DOG_BITE_MOUSE;
	}

	public static bool IsButtefliesPlaceQuest(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.PLACE_BUTTERFLIES;
	}

	public static bool IsHamsterHideAndSeekQuest(QuestLibItem questLib)
	{
		// Membership test on the QuestLibrary collection, so a new hide-and-seek quest only needs
		// its id added there.
		return QuestLibrary.QUESTS_HAMSTER_HIDE_AND_SEEK.Contains(questLib.id);
	}

	public static bool IsRabbitFall(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.RABBIT_FALL;
	}

	public static bool IsCatHairdryer(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.CAT_HAIRDRYER_QUEST;
	}

	public static bool IsTeaParty(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_TEAPARTY;
	}

	public static bool IsChangeLocationAfterBrush(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.PAINT_KITCHEN_WALLPAPER;
	}

	public static bool IsStorm(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.STORM;
	}

	public static bool IsFallingCornice(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_FALLING_CORNICE;
	}

	public static bool IsSecondRoomOpen(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_SECOND_ROOM_OPEN;
	}

	public static bool IsLampsOnFireplace(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_LAMPS_ON_FIREPLACE;
	}

	public static bool IsFireInFireplace(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_FIRE_IN_FIREPLACE;
	}

	public static bool IsRockingChair(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.HOUSE_ROCKING_CHAIR;
	}

	public static bool IsBrushDecor(int decorId)
	{
		// Accepts both the unpainted and the painted variant of each decor. The same test can then
		// filter the remove list (old decor) and the place list (new decor) in the brush sequence.
		return decorId == DecorLibrary.UNPAINTED_DOG_HOUSE || decorId == DecorLibrary.PAINTED_DOG_HOUSE || decorId == DecorLibrary.UNPAINTED_KITCHEN_WALLPAPER || decorId == DecorLibrary.PAINTED_KITCHEN_WALLPAPER || decorId == DecorLibrary.UNPAINTED_ROOM_WALLPAPER || decorId == DecorLibrary.PAINTED_ROOM_WALLPAPER;
	}

	public static bool IsBrushQuest(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.PAINT_DOG_HOUSE || questLib.id == QuestLibrary.PAINT_KITCHEN_WALLPAPER || questLib.id == QuestLibrary.PAINT_ROOM_WALLPAPER;
	}

    public static bool IsWateringCanQuest(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.WATER_PLANTS_1 || questLib.id == QuestLibrary.WATER_PLANTS_2 || questLib.id == QuestLibrary.WATER_PLANTS_3;
	}

    public static bool IsWateringCanDecor(int decorId)
    {
        // Lists both withered and watered plant ids, so the watering sequence can use it on both
        // the remove and the place lists.
        return decorId == DecorLibrary.WITHERED_PLANT_1 || decorId == DecorLibrary.WITHERED_PLANT_2 || decorId == DecorLibrary.WITHERED_PLANT_3 || decorId == DecorLibrary.WATERED_PLANT_1 || decorId == DecorLibrary.WATERED_PLANT_2 || decorId == DecorLibrary.WATERED_PLANT_3;
    }

    public static bool IsCatFindQuest(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.CAT_FIND;
	}

    public static bool IsBeeToPetsQuest(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.BEE_TO_PETS;
    }

    public static bool IsFadingPlantsQuest(QuestLibItem questLib)
    {
        return questLib.id == 208;
    }

	public static bool IsNonSkinRemove(QuestLibItem questLib, int skinId)
	{
		// Two-level lookup: the quest id must be a key in QUESTS_NOT_REMOVE_SKIN, and that entry
		// must contain the skin. A quest with no entry always gives false.
		if (QuestLibrary.QUESTS_NOT_REMOVE_SKIN.ContainsKey(questLib.id) && QuestLibrary.QUESTS_NOT_REMOVE_SKIN[questLib.id].Contains(skinId))
			return true;
		return false;
	}

	public static bool IsNonSkinPlace(QuestLibItem questLib, int skinId)
	{
		// Same two-level lookup as IsNonSkinRemove, on the QUESTS_NOT_PLACE_SKIN table.
		if (QuestLibrary.QUESTS_NOT_PLACE_SKIN.ContainsKey(questLib.id) && QuestLibrary.QUESTS_NOT_PLACE_SKIN[questLib.id].Contains(skinId))
			return true;
		return false;
	}

	public static bool IsIdenticalReplace(int decorId)
	{
		// True when the decor id is in DecorLibrary.NONEFFECT_HIDE.
		return DecorLibrary.NONEFFECT_HIDE.Contains(decorId);
	}

    public static bool IsInteractWithNewDecor(QuestLibItem questLib)
	{
		// Only checks that the quest has an entry. FadingPlants later reads the mapped decor id
		// through the indexer, so this check is the guard that keeps that lookup from failing.
		return QuestLibrary.QUESTS_TO_INTERACT_WITH_PETS.ContainsKey(questLib.id);
	}

    public static bool IsNonQuestHint(QuestLibItem questLib)
    {
        // Combines eight predicates. A quest matching any of them is one whose effect methods here
        // call ShowQuestHint themselves or lead into a scripted sequence, as the calls below show.
        return (IsCatHairdryer(questLib) || IsFallingCornice(questLib) || IsChangeLocationQuest(questLib) || IsChangeLocationAfterBrush(questLib) || IsLampsOnFireplace(questLib) || IsBeeToPetsQuest(questLib) || IsFadingPlantsQuest(questLib) || IsWash(questLib));
    }

	public static bool IsNonPetAnimation(QuestLibItem questLib)
	{
		return questLib.id == 4 || questLib.id == 77 || questLib.id == 64 || questLib.id == 4;
	}

	public static bool HideReminder(QuestLibItem questLib)
	{
		// Two conditions must hold: the quest must map to a toy, and that toy must be the reminder
		// FeedingManager currently shows. Only then does the toy bubble fade to 0 over 0.25
		// seconds. The true result tells the caller that a hide happened and ShowReminder is
		// needed later.
		if (!QuestLibrary.QUESTS_TO_HIDE_REMINDER.ContainsKey(questLib.id))
			return false;
		if (!FeedingManager.IsCurrentReminderToy(QuestLibrary.QUESTS_TO_HIDE_REMINDER[questLib.id]))
			return false;
		FeedingManager.ChangeVisibleOfToyBubble(0f, 0.25f);
		return true;
	}

    public static void ShowReminder()
    {
        // Fades the toy bubble back to full visibility with the same 0.25 second duration that
        // HideReminder uses.
        FeedingManager.ChangeVisibleOfToyBubble(1f, 0.25f);
    }

	/// <summary>
	/// Goes from skin to pet: the skin's petId selects the "pet_&lt;petId&gt;" child of "Pets".
	/// Callers expect both the root and the child to exist, because nothing here is null-checked.
	/// </summary>
	private static PetController GetPetForQuest(int skinId)
	{
		SkinLibItem skinLib = SkinLibrary.Instance.GetItem(skinId);

		GameObject petCollection = GameObject.Find("Pets");
		Transform pet = petCollection.transform.Find("pet_" + skinLib.petId);
		return pet.GetComponent<PetController>();
	}

	public static bool RabbitFallsFromPier(QuestLibItem questLib)
	{
		if (!IsRabbitFall(questLib))
			return false;
		// Locks input and hides the UI before the reload, so the player cannot act during the 2
		// second delay before the house scene loads.
		LockAndHide();

		// Subscribes before the load starts, so the handler is in place when the new scene raises
		// OnAllLoaded. The handler removes itself again.
		LocationScene.OnAllLoaded += StartRabbitFallCutscene;
		MainBehavior.Instance.Invoke(2f, delegate
		{
			SceneLoader.LoadLocationHouse(null);
		});
		return true;
	}

	private static void StartRabbitFallCutscene()
	{
		// Unsubscribes first, so this cutscene runs once for each subscription made by
		// RabbitFallsFromPier, even if OnAllLoaded fires again later.
		LocationScene.OnAllLoaded -= StartRabbitFallCutscene;
		// Passes teleportRender as true, which skips the on-screen check in TeleportPetToPoint.
		// The rabbit (pet 4) is always moved, even while the camera can see it.
		TeleportPetToPoint(4, new Vector3(-57.77f, 0.05f, -0.46f), false, true);

		LocationScene.Instance.camInCutscene = true;
        // Locks and hides again because the scene has just been reloaded. The lock made before the
        // load is no longer enough for the new LocationUI instance.
        LockAndHide();

		GameObject petCollection = GameObject.Find("Pets");
		Transform pet = petCollection.transform.Find("pet_" + 4);
		RabbitController controller = pet.GetComponent<RabbitController>();
		// Deactivated so the rabbit's own behaviour does not interfere while the camera pans to it
		// and FallFromPier plays.
		controller.Deactivate();

		LocationScene.Instance.MoveCameraToPet(4, delegate
		{
			controller.FallFromPier();
                
			// The 6 seconds are counted from the start of FallFromPier. The steps inside undo the
			// cutscene in turn: unlock input, show the UI, release the camera, report the effect
			// as done, reactivate the rabbit, then show the quest hint.
			MainBehavior.Instance.Invoke(6f, delegate
			{
                InputUtility.UnlockSpecialInput();
                UnityEngine.Object.FindObjectOfType<LocationUI>().ShowUI();
                LocationScene.Instance.camInCutscene = false;
				QuestEffectController.ForceShowEffectCallback();

				controller.Activate();

                ShowQuestHint();
            });
		});
	}

	public static bool TravelRemovePet(QuestLibItem questLib)
	{
		if (!IsTravel(questLib))
			return false;

		GameObject decorCollection = GameObject.Find("Decor");
		GameObject petCollection = GameObject.Find("Pets");

		// Only pets listed in the quest's remove list that are present in the scene walk away. A
		// missing pet is skipped without error.
		foreach (var petId in questLib.remove.pets)
		{
			Transform pet = petCollection.transform.Find("pet_" + petId);

			if (pet != null)
			{
				Transform baloon = decorCollection.transform.Find("decor_" + 77);
				PetController petController = pet.GetComponent<PetController>();
				// Each pet walks to the position of decor 77. On arrival both the pet and decor 77
				// are hidden, so the decor goes away with the first pet that arrives, and each
				// later arrival calls HideDecor on it again.
				petController.GoTo(baloon.position, delegate
				{
					LocationScene.Instance.HidePet(petController.PetId);
					LocationScene.Instance.HideDecor(77, null, true);
				});
			}
		}
		return true;
	}

    internal static void TurnOnElectricity(QuestLibItem questLib)
    {
        // Does nothing for any other quest. Unlike most entry points here it returns void, so the
        // caller gets no handled flag.
        if (questLib.id != QuestLibrary.GARDEN_ELECTRICITY_QUEST)
            return;

        GameObject decorCollection = GameObject.Find("Decor");
        // Both lamps must exist under "Decor" and carry a NightDecorController. A missing lamp
        // would fail inside this initializer.
        List<NightDecorController> lightings = new List<NightDecorController>()
        {
            decorCollection.transform.Find("decor_" + DecorLibrary.LEFT_ARK_LAMP).GetComponent<NightDecorController>(),
            decorCollection.transform.Find("decor_" + DecorLibrary.RIGHT_ARK_LAMP).GetComponent<NightDecorController>()
        };

        foreach (var light in lightings)
        {
            // Each lamp gets its own coroutine, so the two lamps blink in parallel on the same
            // timing.
            MainBehavior.Instance.StartCoroutine(ElectricityQuestCoroutine(light));
        }
    }

    private static IEnumerator ElectricityQuestCoroutine(NightDecorController nightDecor)
    {
        // Raises IsInAnimationState for the whole blink sequence and clears it just before
        // TapHandler runs.
        nightDecor.IsInAnimationState = true;
        float blinkDeley = 0.05f;
        float waitAfterBlink = 0.4f;
        float slower = 0f;
        // Each pass is a 0.05 s flash followed by an off period that shrinks by 0.1 minus a
        // growing offset. The off periods are 0.4, 0.311, 0.233, 0.166, 0.110, 0.065, 0.031 and
        // 0.008 s. The next step, 0.012, takes the value below zero, so the lamp blinks 8 times
        // with gaps that get shorter.
        while (waitAfterBlink > 0)
        {
            nightDecor.SetDayNight(true);
            yield return new WaitForSeconds(blinkDeley);

            nightDecor.SetDayNight(false);
            yield return new WaitForSeconds(waitAfterBlink);

            // The offset grows by 0.011 each pass, so each decrement is smaller than the last. At
            // the last pass the offset is 0.088, the decrement (0.012) is still positive, and the
            // loop ends.
            slower += 0.011f;
            waitAfterBlink -= (0.1f - slower);
        }
        nightDecor.IsInAnimationState = false;
        // After the blinking, the lamp's normal tap handler runs once.
        nightDecor.TapHandler();
    }

	public static bool StormRemoveSkin(int skinId)
	{
		// Only skin 19 triggers this. Every other skin returns false so that other skin handlers
		// can be tried.
		if (skinId != 19)
			return false;

		GameObject petCollection = GameObject.Find("Pets");
		// Pets are reactivated only after StopRain reports that the rain has finished, not at the
		// moment the skin is removed.
		LocationScene.Instance.StopRain(delegate
		{
			// Reads the enabled pets from user data when the callback runs, not at call time. A
			// pet with no scene object is skipped.
			foreach (int petId in UserData.Instance.pets.GetAllEnabled())
			{
				Transform pet = petCollection.transform.Find("pet_" + petId);

				if (pet != null)
				{
					PetController petController = pet.GetComponent<PetController>();
					petController.Activate();
				}
			}
		});
		return true;
	}

	public static bool DryCatWithOven(QuestLibItem questLib)
	{
		if (questLib.id != QuestLibrary.DRY_CAT_WITH_OVEN)
			return false;

        LocationUI locationUI = UnityEngine.Object.FindObjectOfType<LocationUI>();
        // The UI is hidden while the camera moves to decor 278 and the cat walks to the fixed
        // point. The first ShowUI waits until the cat arrives.
        locationUI.HideUI(true, true, true, true, true);

		GameObject petCollection = GameObject.Find("Pets");
		Transform pet = petCollection.transform.Find("pet_" + 2);
		// Pet 2 must exist and carry a CatController. Nothing here is null-checked.
		CatController petController = pet.GetComponent<CatController>();

		LocationScene.Instance.MoveCameraToDecor(278);
		petController.GoTo(new Vector3(-14.78f, 0.02f, -7f), delegate
		{
			locationUI.ShowUI();

			// The action callback switches the cat to skin 1 and then pans to decor 140. That pan
			// calls ShowUI again when it finishes.
			petController.DoAction(-5, true, delegate
			{
				petController.SetSkin(1);
				LocationScene.Instance.MoveCameraToDecor(140, locationUI.ShowUI);
			});
		}, null, 7f);

		return true;
	}

	public static void TryPlaceBrushDecor(QuestLibItem questLib)
	{
		if (!IsBrushQuest(questLib))
			return;

		GameObject decorCollection = GameObject.Find("Decor");
		GameObject effectPrefab = Resources.Load<GameObject>("Location/vfx_Painter");

		foreach (var removeDecor in questLib.remove.decor)
        {
            if (!IsBrushDecor(removeDecor))
                continue;

			// Only removed decor that passes IsBrushDecor is animated. The decor must exist and
			// have a "decor" child, or Find would fail.
			Transform decor = decorCollection.transform.Find("decor_" + removeDecor).Find("decor");

			int brushCount = 0;
			Transform brush;
			// Brushes must be named brush_0, brush_1 and so on with no gaps. The loop stops at the
			// first missing index. For example, with brush_0, brush_1 and brush_3 present, only
			// the first two get effects.
			while ((brush = decor.Find("brush_" + brushCount)))
			{
				GameObject effect = UnityEngine.Object.Instantiate(effectPrefab);
                effect.transform.SetParent(brush, false);
                brush.gameObject.SetActive(true);
				brushCount++;
			}
		}

		// The swap is started right away and does not wait for any effect to end.
		// OnBrushEffectDone uses its own fixed 1.35 s delay.
		MainBehavior.Instance.StartCoroutine(OnBrushEffectDone(questLib));
	}

	private static IEnumerator OnBrushEffectDone(QuestLibItem questLib)
	{
		yield return new WaitForSeconds(1.35f);

		foreach (var removeDecor in questLib.remove.decor)
		{
            if (!IsBrushDecor(removeDecor))
                continue;

			// The old painted or unpainted decor fades out over 1.6 s while the new one fades in
			// over 1.1 s. The two overlap because neither call waits for the other.
			LocationScene.Instance.HideDecor(removeDecor, null, false, false, 1.6f);
		}

		foreach (var placeDecor in questLib.place.decor)
		{
            if (!IsBrushDecor(placeDecor))
                continue;

			LocationScene.Instance.ShowDecor(placeDecor, true, null, 1.1f);
		}

		// The 0.5 s wait runs after both fades are started, so the location change or the
		// completion callback happens before the 1.6 s fade has finished.
		yield return new WaitForSeconds(0.5f);

		// For the kitchen wallpaper quest, the effect ends with a location change instead of the
		// completion callback. The UI is unlocked before the load and unlocked again once the new
		// location reports back.
		if (IsChangeLocationAfterBrush(questLib))
        {
            InputUtility.UnlockUi(WindowsManager.Instance.GetCurrentCanvas());
            UnityEngine.Object.FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
			SceneLoader.LoadLocationByID(questLib.GlobalQuest.transitionLocationID, () => InputUtility.UnlockUi(WindowsManager.Instance.GetCurrentCanvas()));
        }
		else
		{
			// Decor tracking stops before the effect callback runs. Every completion path in this
			// file keeps this order.
			AfterQuestChangeDecorCollection.StopDecorAddTracking();
			QuestEffectController.ForceShowEffectCallback();
		}
    }

	public static bool TryPlaceWateringCanDecor(QuestLibItem questLib)
	{
        if (!IsWateringCanQuest(questLib))
            return false;

        GameObject decorCollection = GameObject.Find("Decor");
        GameObject effectPrefab = Resources.Load<GameObject>("Location/vfx_WateringCan");

        foreach (var removeDecor in questLib.remove.decor)
        {
            if (!IsWateringCanDecor(removeDecor))
                continue;

            // A listed decor must exist with a "decor" child. The effect is parented and shown
            // only when that child has a "WateringCan" object.
            Transform decor = decorCollection.transform.Find("decor_" + removeDecor).Find("decor");

            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab);
            Transform cuArea = decor.Find("WateringCan");
            if (cuArea)
            {
                effect.transform.SetParent(cuArea, false);
                cuArea.gameObject.SetActive(true);
            }
        }

        MainBehavior.Instance.StartCoroutine(OnWateringCanEffectDone(questLib));
        return true;
	}

    private static IEnumerator OnWateringCanEffectDone(QuestLibItem questLib)
    {
        // 1.75 s is the fixed time allowed for the watering-can effect before the plant decor is
        // swapped.
        yield return new WaitForSeconds(1.75f);

        foreach (var removeDecor in questLib.remove.decor)
        {
            if (!IsWateringCanDecor(removeDecor))
                continue;

            // Old plants fade over 1.15 s and new ones over 0.7 s. Both start together, then
            // tracking stops and the effect callback runs.
            LocationScene.Instance.HideDecor(removeDecor, null, false, false, 1.15f);
        }

        foreach (var placeDecor in questLib.place.decor)
        {
            if (!IsWateringCanDecor(placeDecor))
                continue;

            LocationScene.Instance.ShowDecor(placeDecor, true, null, 0.7f);
        }

        AfterQuestChangeDecorCollection.StopDecorAddTracking();
        QuestEffectController.ForceShowEffectCallback();
    }

	public static bool StormPlace(QuestLibItem questLib)
	{
		if (questLib.id != QuestLibrary.STORM)
			return false;

		GameObject decorCollection = GameObject.Find("Decor");
		GameObject petCollection = GameObject.Find("Pets");
        LocationUI locationUI = UnityEngine.Object.FindObjectOfType<LocationUI>();

		// StartRain is given 10 and a callback. When the callback runs, it shows the UI and
		// reactivates every enabled pet, reversing the deactivation that each pet gets on reaching
		// the umbrella below.
		LocationScene.Instance.StartRain(10f, delegate
		{
            locationUI.ShowUI();

            foreach (int petId in UserData.Instance.pets.GetAllEnabled())
			{
				Transform pet = petCollection.transform.Find("pet_" + petId);

				if (pet != null)
				{
					PetController petController = pet.GetComponent<PetController>();
					petController.Activate();
				}
			}
		});
        // Hidden after StartRain is called. The UI returns either from the rain callback or once
        // three pets have reached the umbrella.
        locationUI.HideUI(true, true, true, true, true);

        // The umbrella decor must be present with an UmbrellaController. Each pet looks for an
        // umbrella spot named "place_<petId>".
        UmbrellaController umbrella = decorCollection.transform.Find("decor_" + DecorLibrary.UMBRELLA).GetComponent<UmbrellaController>();
		// Captured by every arrival callback, so it counts pets that have reached the umbrella
		// across all of them.
		int completed = 0;

		foreach (int petId in UserData.Instance.pets.GetAllEnabled())
		{
			Transform pet = petCollection.transform.Find("pet_" + petId);

			if (pet != null)
			{
				// A pet with no matching place is skipped and never increases the count.
				Transform place = umbrella.places.Find(o => o.name == "place_" + petId);
				if (place == null)
					continue;

				PetController petController = pet.GetComponent<PetController>();
				// Takes the place's x and z but keeps the pet's own height, so the pet stays on
				// its current ground level.
				Vector3 newPosition = new Vector3(place.position.x, pet.position.y, place.position.z);

				// currentToy is set to the umbrella only while the pet walks, and cleared on
				// arrival before the pet is deactivated.
				petController.currentToy = umbrella;
				petController.GoTo(newPosition, delegate
				{
					petController.currentToy = null;
					petController.Deactivate();
					completed++;

					// The UI is shown once the third pet arrives. With fewer than three pets that
					// have places, this branch never runs and the rain callback is what shows the
					// UI.
					if (completed > 2)
					{
						locationUI.ShowUI();
					}
				}, null, petController.runSpeed * 1.5f);
			}
		}

		// Runs independently of the pets' walks. The storm damage appears on a fixed 15 s timer.
		MainBehavior.Instance.StartCoroutine(BrokeDecorInStormEnumerator(questLib));
		return true;
	}

	private static IEnumerator BrokeDecorInStormEnumerator(QuestLibItem questLib)
	{
		yield return new WaitForSeconds(15f);

        // The quest object was captured before the wait. Only a null reference stops the swap
        // after the delay.
        if (questLib == null)
            yield break;

		foreach (var removeDecorId in questLib.remove.decor)
			LocationScene.Instance.HideDecor(removeDecorId, null, true, false, 0f, false);

		foreach (var placeDecorId in questLib.place.decor)
			LocationScene.Instance.ShowDecor(placeDecorId, false, null, 1.5f, false, 0, 1.9f);

		QuestEffectController.ForceShowEffectCallback();
	}

	public static bool BeginFlood(QuestLibItem questLib)
	{
		if (!IsFloodBegin(questLib))
			return false;

		// All swaps run in the house scene's load callback, so they act on the newly loaded decor.
		SceneLoader.LoadLocationHouse(delegate
		{
			foreach (var removeDecorId in questLib.place.decor) // В QuestLibrary place и remove поменяны местами, потому что так быстрее.
				LocationScene.Instance.HideDecor(removeDecorId, null, false, false, 1.6f);

			foreach (var placeDecorId in questLib.remove.decor)
				LocationScene.Instance.ShowDecor(placeDecorId, false, null, 1.5f);

			// Each place-list id is hidden above and then shown here with the flag set to true.
			// Each remove-list id is shown above and hidden below with the flag set to true. The
			// second call of each pair uses the other first flag.
			foreach (var removeDecorId in questLib.place.decor)
				LocationScene.Instance.ShowDecor(removeDecorId, true, null, 1.5f);

			foreach (var placeDecorId in questLib.remove.decor)
				LocationScene.Instance.HideDecor(placeDecorId, null, true, false, 1.6f);

			GameObject petCollection = GameObject.Find("Pets");
			Transform pet = petCollection.transform.Find("pet_" + 2);
			// Pet 2 must exist with a CatController. It is switched to skin 30 after the decor
			// calls.
			pet.GetComponent<CatController>().SetSkin(30);
        });
		return true;
	}

	public static bool BallonPlaceDecor(QuestLibItem questLib, Action callback)
	{
		if (questLib.id != QuestLibrary.BALLOON_2)
			return false;

		GameObject decorCollection = GameObject.Find("Decor");
		// Decor 91 is shown with a callback that runs once it is in the scene. The balloon
		// animation is built inside that callback.
		LocationScene.Instance.ShowDecor(91, false, delegate (GameObject decor)
		{
			Transform balloon = decorCollection.transform.Find("decor_" + DecorLibrary.BALLOON).Find("decor").Find("balloon");

			// The parent is turned off while the balloon is moved and scaled, then turned back on.
			// This keeps the balloon from showing at its final position for a frame.
			balloon.parent.gameObject.SetActive(false);
			// The final local position and scale are saved before the start pose overwrites them,
			// so the tween can return to them.
			Vector3 pos = balloon.localPosition;
			Vector3 scale = balloon.localScale;

			balloon.localPosition = new Vector3(0, -1.83f, 0);
			balloon.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

			balloon.parent.gameObject.SetActive(true);

			// Timeline: at 1 s the balloon rises 3 units over 3 s, from local y -1.83 to 1.17. At
			// 4 s it scales from 0.3 back to its saved scale and moves to its saved position, both
			// over 5 s, so the sequence ends near 9 s.
			Sequence series = DOTween.Sequence();
			series.Insert(1f, balloon.DOLocalMoveY(balloon.localPosition.y + 3f, 3));
			series.Insert(4f, balloon.DOScale(scale, 5));
			series.Insert(4f, balloon.DOLocalMove(pos, 5));
			// callback must not be null, because it is turned into the tween's completion
			// delegate.
			series.OnComplete(new TweenCallback(callback.Invoke));
		}, 0, false, 0, 0f);

		return true;
	}

	public static bool ShipPlaceDecor(QuestLibItem questLib, Action callback)
	{
		if (questLib.id != QuestLibrary.SHIP)
			return false;

		GameObject decorCollection = GameObject.Find("Decor");
		// Same pattern as BallonPlaceDecor, for decor 242: the ship is placed at a fixed offset
		// start point and slides back to its saved local position over 3 s.
		LocationScene.Instance.ShowDecor(242, false, delegate (GameObject decor)
		{
			Transform ship = decorCollection.transform.Find("decor_" + DecorLibrary.SHIP).Find("decor").Find("242");

            ship.parent.gameObject.SetActive(false);
			Vector3 pos = ship.localPosition;

            ship.localPosition = new Vector3(40.48f, 0f, 14.09f);

            ship.parent.gameObject.SetActive(true);

            // callback must not be null. It runs when the 3 s move completes.
            ship.DOLocalMove(pos, 3).OnComplete(new TweenCallback(callback.Invoke));
		}, 0, false, 0, 0f);

		return true;
	}

	public static bool IsFloodBegin(QuestLibItem questLib)
	{
		return questLib.id == QuestLibrary.ROOF_FLOOD_BEGIN;
	}

	public static bool IsNewPet(QuestLibItem questLib)
	{
		// The four purchase quests are the only ones that count as a new pet.
		if (questLib.id == QuestLibrary.BUY_CAT || questLib.id == QuestLibrary.BUY_DOG || questLib.id == QuestLibrary.BUY_RABBIT || questLib.id == QuestLibrary.BUY_HAMSTER)
			return true;
		return false;
	}

	public static void ForceRenamePet(PetController pet, Action onClose)
	{
		// The last open window is closed before the rename window opens, so the rename window is
		// not stacked on top of it. onClose is passed to the rename window.
		WindowsManager.Instance.CloseLastOpened(false);
		Debug.LogFormat("ShowPetRenameWindow pet {0}", pet.PetId);
		WindowsManager.Instance.ShowPetRenameWindow(pet.PetId, onClose, true);
	}

	public static bool DogProdigyPlaceSkin(QuestLibItem questLib, int skinId)
	{
		if (questLib.id != QuestLibrary.DOG_PRODIGY_QUEST)
			return false;
		PetController controller = GetPetForQuest(skinId);
		controller.ShowSpray(1);
		return true;
	}

	public static bool SmokeSprayPlaceSkin(QuestLibItem questLib, int skinId)
	{
		// Only skins 22, 23 and 24 show the smoke spray. The quest is not checked at all.
		if (skinId != 22 && skinId != 23 && skinId != 24)
			return false;

		PetController controller = GetPetForQuest(skinId);
		controller.ShowSmokeSpray();
		return true;
	}

	public static bool WaterPlantsPlaceSkin(QuestLibItem questLib)
	{
		if (!QuestLibrary.QUESTS_WATER_PLANTS.Contains(questLib.id))
			return false;

		GameObject decorCollection = GameObject.Find("Decor");
		// Every placed decor that exists and has a BushController in its children gets the
		// watering can. Decor without one is skipped quietly.
		foreach (var decorId in questLib.place.decor)
		{
			Transform decor = decorCollection.transform.Find("decor_" + decorId);
			if (decor != null)
			{
				BushController bushController = decor.GetComponentInChildren<BushController>();
				if (bushController != null)
					bushController.ShowWateringCan(1);
			}
		}
		return true;
	}

	public static bool HairdryerPlaceSkin(QuestLibItem questLib, int skinId)
	{
		if (!IsHairdryer(questLib))
			return false;
		PetController controller = GetPetForQuest(skinId);
		controller.ShowFen(2);
		return true;
	}

	public static bool DirtyOvenCatPlaceSkin(QuestLibItem questLib, int skinId)
	{
		if (!IsDirtyOven(questLib))
			return false;

		SkinLibItem skinLib = SkinLibrary.Instance.GetItem(skinId);
		// A skin whose petId is 0 returns true without doing anything. For any other pet, the pet
		// walks to the oven before the skin is applied.
		if (skinLib.petId != 0)
		{
			GameObject decorCollection = GameObject.Find("Decor");
			GameObject petCollection = GameObject.Find("Pets");

			if (decorCollection == null || petCollection == null)
				return false;

			Transform pet = petCollection.transform.Find("pet_" + skinLib.petId);

			if (pet == null)
				return false;

			// Decor 247 must exist. The pet stops 6.5 units along negative x from it and runs at
			// double speed.
			Transform oven = decorCollection.transform.Find("decor_" + 247);

			PetController petController = pet.GetComponent<PetController>();

			petController.StopInteraction();
			petController.GoTo(oven.position + new Vector3(-6.5f, 0, 0), delegate
			{
				// The skin is applied only on arrival, then the camera follows the pet and the pet
				// is reactivated.
				petController.SetSkin(skinId);
				LocationScene.Instance.MoveCameraToPet(skinLib.petId);
				petController.Activate();
			}, null, petController.runSpeed * 2);

			// The GameObject converts to bool through Unity's object check, so this is true while
			// the pet object exists.
			return pet.gameObject;
		}

		return true;
	}

	public static bool DogBrokeFenceRemoveDecor(QuestLibItem questLib)
	{
		if (!IsDogBrokeFence(questLib))
			return false;

		GameObject petCollection = GameObject.Find("Pets");
		GameObject decorCollection = GameObject.Find("Decor");
		// Dog (pet 3). When it is missing, nothing is scheduled, but the method still returns
		// true, so the quest still counts as handled.
		Transform pet = petCollection.transform.Find("pet_" + 3);

		if (pet != null)
		{
			MainBehavior.Instance.Invoke(2.4f, delegate
			{
				Transform fence = decorCollection.transform.Find("decor_" + DecorLibrary.FENCE);
				// The broken-fence sequence starts only after CheckForNewDecors calls back, 2.4 s
				// after the quest effect begins.
				LocationScene.Instance.CheckForNewDecors(delegate
				{
					LockInput();
					// The dog is deactivated and teleported only if neither it nor the target
					// point is visible. It takes the rotation of the fence helper, and the same
					// rotation is used for the action turn below.
					TeleportPetToPoint(3, new Vector3(-2.3f, 0f, 7.39f), true, false, fence.transform.Find("decor/fbx/helper").eulerAngles);
					// The dog plays animation 78 at decor 23, and decor 78 appears afterwards,
					// swapped in by OnBrokeActionEnd 2 s after the action starts. The end callback
					// restores the UI and then closes all windows.
					ChangeDecorAfterBrokeAction(3, 78, 23, 78, true, delegate
					{
                        OnBrokeActionDefaultCallback();

                        WindowsManager.Instance.DestroyAll();
					}, new Vector3(-0.3f, 0f, 0f), fence.transform.Find("decor/fbx/helper").eulerAngles, 2f);

					// The camera pans to decor 23 0.6 s after the walk starts, so it arrives
					// around the time the dog does.
					MainBehavior.Instance.Invoke(0.6f, delegate
					{
						LocationScene.Instance.MoveCameraToDecor(23);
					});
				});
			});
		}
		return true;
	}

    public static bool OvenSmokeRemove(QuestLibItem questLib)
    {
        if (questLib.id == QuestLibrary.CLEAN_OVEN)
        {
            GameObject decorCollection = GameObject.Find("Decor");
            Transform oven = decorCollection.transform.Find("decor_" + 118);
            Transform place = decorCollection.transform.Find("decor_" + 115);
            // Shows effect 115 at decor 115 and stops every particle system under decor 118. Both
            // decor objects must exist.
            LocationScene.Instance.ShowEffect(115, place);

            ParticleSystem[] particles = oven.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem system in particles)
            {
                system.Stop();
            }

            return true;
        }

        return false;
    }

	public static void HamsterHideAndSeek(QuestLibItem questLib)
	{
		if (!IsHamsterHideAndSeekQuest(questLib))
			return;
		MainBehavior.Instance.StartCoroutine(HamsterHideAndSeekEnumerator());
	}

	/// <summary>
	/// Only waits 2.5 s and does nothing after the wait.
	/// </summary>
	private static IEnumerator HamsterHideAndSeekEnumerator()
	{
		yield return new WaitForSeconds(2.5f);
	}

	public static bool ButterfliesPlaceDecor(QuestLibItem questLib, Action callback = null)
	{
		if (!IsButtefliesPlaceQuest(questLib))
			return false;

		GameObject petCollection = GameObject.Find("Pets");
		Transform pet = petCollection.transform.Find("pet_" + 2);

		if (pet != null)
		{
			// Decor 11 is shown with a 1.5 argument. The callback runs once it is placed, or with
			// null when it is not found.
			LocationScene.Instance.ShowDecor(11, true, delegate (GameObject decor)
			{
				// The caller's callback runs before the null check, so it fires even when the
				// decor is missing.
				if (callback != null)
					callback();

				if (decor == null)
				{
					Debug.LogWarning("Decor with id " + 11 + " not found!");
					return;
				}

				Vector3 position = decor.transform.position;
				PetController controller = pet.GetComponent<PetController>();
				// Reads the BushController from the decor's parent and calls its tap handler
				// before the cat is sent.
				decor.transform.parent.GetComponent<BushController>().TapHandler();

				controller.StopInteraction();
				// Interaction is stopped and wishes are locked so the cat goes straight to the
				// bush. It walks there at speed 10, plays action 1, then is reactivated.
				controller.LockWish();

				controller.GoTo(position, delegate
				{
					controller.DoAction(1, true, delegate
					{
						controller.Activate();
					});
				}, null, 10f);
			}, 1.5f);
		}
		return true;
	}

	public static bool CatBrokePillowRemoveDecor(QuestLibItem questLib)
	{
		// Triggered by the cat hairdryer quest. The garden sequence below runs after a 2.5 s delay
		// and a scene load.
		if (!IsCatHairdryer(questLib))
			return false;

        LockAndHide();
		MainBehavior.Instance.StartCoroutine(CatBrokePillowRemoveDecorEnumerator());
		return true;
	}

	private static IEnumerator CatBrokePillowRemoveDecorEnumerator()
	{
		yield return new WaitForSeconds(2.5f);
		// Subscribes just before the load so that CatBrokePillow runs once for the new garden
		// scene.
		LocationScene.OnAllLoaded += CatBrokePillow;
		SceneLoader.LoadLocationGarden(null);
	}

	private static void CatBrokePillow()
	{
		LocationScene.OnAllLoaded -= CatBrokePillow;

        LockAndHide();

        // Decor 75 is hidden at once and decor 14 is shown. The cat (pet 2) then plays action 12
        // at decor 14, and after 3 s decor 14 is swapped back to 75.
        LocationScene.Instance.HideDecor(75, null, false, false, 0f);
		LocationScene.Instance.ShowDecor(14);

		ChangeDecorAfterBrokeAction(2, 12, 14, 75, false, OnBrokeActionDefaultCallback, new Vector3(-0.8f, 0, -3.1f), null, 3f)
;	}

	public static bool DogBiteMouse(QuestLibItem questLib)
	{
		if (!IsDogBiteMouse(questLib))
			return false;

        // Nothing happens yet. The sequence waits for ChangeDecorWindow to close, and
        // DogBiteMouseAfter unsubscribes itself when it runs.
        ChangeDecorWindow.OnClosed += DogBiteMouseAfter;
		return true;
	}

	public static void DogBiteMouseAfter()
	{
        ChangeDecorWindow.OnClosed -= DogBiteMouseAfter;

        GameObject decorCollection = GameObject.Find("Decor");
		// Stops quietly when not in a location or when the mouse decor is absent. In both cases
		// input stays unlocked.
		if (decorCollection == null)
			return;

		Transform mouse = decorCollection.transform.Find("decor_" + DecorLibrary.CAT_MOUSE);
		if (mouse == null)
			return;

		LockInput();
		// The dog is teleported after 0.5 s and the camera pans to decor 19 after 1 s. Each is a
		// separate Invoke counted from when the window closed.
		MainBehavior.Instance.Invoke(0.5f, delegate
		{
			TeleportPetToPoint(3, new Vector3(4.5f, 0f, 3.8f), true);
			// Pet 3 plays animation 79 at decor 19, facing -50 degrees about y. The swap to decor
			// 76 starts 2 s after the action begins.
			ChangeDecorAfterBrokeAction(3, 79, 19, 76, true, OnBrokeActionDefaultCallback, new Vector3(1.3f, 0, 3.8f), new Vector3(0, -50, 0), 2f);
		});
		MainBehavior.Instance.Invoke(1f, delegate
		{
			MoveCameraToDecor(19);
		});
	}

	public static bool CatBrokeHoopForDog(QuestLibItem questLib)
	{
		if (!IsLampsOnFireplace(questLib))
			return false;

        // Deferred until the quest window is finalized. The handler unsubscribes itself and starts
        // the 3 s wait before loading location 1.
        QuestWindow.OnWindowFinalized += BrokeHoopQuestFinalization;
		return true;
	}

	private static void BrokeHoopQuestFinalization()
	{
		QuestWindow.OnWindowFinalized -= BrokeHoopQuestFinalization;
		MainBehavior.Instance.StartCoroutine(CatBrokeHoopForDogEnumerator());
	}

	private static IEnumerator CatBrokeHoopForDogEnumerator()
	{
		yield return new WaitForSeconds(3f);
		LocationScene.OnAllLoaded += CatBrokeHoopForDogAfterAllDecorLoaded;
		SceneLoader.LoadLocationByID(1, null);
	}

	private static void CatBrokeHoopForDogAfterAllDecorLoaded()
	{	
		LocationScene.OnAllLoaded -= CatBrokeHoopForDogAfterAllDecorLoaded;

        LockAndHide();

        LocationScene.Instance.HideDecor(79, null, false, false, 0f);

		// The cat (pet 2) plays animation 28 at decor 28. Decor 79, hidden above, replaces decor
		// 28 1 s after the action starts.
		ChangeDecorAfterBrokeAction(2, 28, 28, 79, false, OnBrokeActionDefaultCallback, new Vector3(0.2f, 0, 0), null, 1f)
;
		MainBehavior.Instance.StartCoroutine(MoveCameraToHoopForDogAfterWait());
	}

	private static IEnumerator MoveCameraToHoopForDogAfterWait()
	{
		// The camera pan to decor 28 waits 1.1 s.
		yield return new WaitForSeconds(1.1f);
		MoveCameraToDecor(28);
	}

	public static bool OldCorniceFalling(QuestLibItem questLib)
	{
		if (!IsFallingCornice(questLib))
			return false;

        LocationUI locationUI = UnityEngine.Object.FindObjectOfType<LocationUI>();

        // Decor 88 is swapped for 15 in the current scene. The house scene then loads 3 s later to
        // play the cornice fall.
        locationUI.HideUI(true, true, true, true, true);
		LocationScene.Instance.HideDecor(88, null, false, false, 0f);
		LocationScene.Instance.ShowDecor(15, true);
		
		MainBehavior.Instance.StartCoroutine(AfterRepairFlowerbedWithVase());
		return true;
	}

	private static IEnumerator AfterRepairFlowerbedWithVase()
	{
		yield return new WaitForSeconds(3f);
		LocationScene.OnAllLoaded += BrokeConiceAfterAllDecorLoaded;
		SceneLoader.LoadLocationHouse(null);
	}

	private static void BrokeConiceAfterAllDecorLoaded()
	{
		LocationScene.OnAllLoaded -= BrokeConiceAfterAllDecorLoaded;

		// Decor 145 is hidden and 144 is shown, so the cornice animation can play on decor 144.
		LocationScene.Instance.HideDecor(145, null, false, false, 0f);
		LocationScene.Instance.ShowDecor(144);

		MainBehavior.Instance.StartCoroutine(BrokeCorniceEnumerator());
	}

	private static IEnumerator BrokeCorniceEnumerator()
	{
		yield return new WaitForSeconds(0.5f);

		GameObject decorCollection = GameObject.Find("Decor");
		Transform cornice = decorCollection.transform.Find("decor_" + DecorLibrary.OLD_CORNICE);
		// The animation and hint start only once the camera reaches decor 144.
		MoveCameraToDecor(144, delegate
		{
			cornice.GetComponentInChildren<Animator>().Play("play");

			ShowQuestHint();
		});

		// The 2.2 s is counted from when the camera move starts, not from when the animation
		// starts. A slow pan shortens how long the animation is visible before 144 is swapped back
		// to 145.
		yield return new WaitForSeconds(2.2f);

		LocationScene.Instance.HideDecor(144, null, false, false, 0f);
		LocationScene.Instance.ShowDecor(145);

		AfterQuestChangeDecorCollection.StopDecorAddTracking();
		QuestEffectController.ForceShowEffectCallback();
	}

	public static bool WelcomeToSecondRoom(QuestLibItem questLib)
	{
		if (questLib.id != QuestLibrary.HOUSE_SECOND_ROOM_OPEN)
			return false;

		MainBehavior.Instance.StartCoroutine(WelcomeToSecondRoomEnumerator());
		return true;
	}

	private static IEnumerator WelcomeToSecondRoomEnumerator()
	{
		yield return new WaitForSeconds(3.5f);

		GameObject petCollection = GameObject.Find("Pets");
		if (petCollection == null)
			yield break;

		// Keys match the three pet ids let through below, so the indexer lookup cannot miss.
		Dictionary<int, Vector3> positions = new Dictionary<int, Vector3>
		{
			{ 2, new Vector3(-27f ,    0f, 1f) },
			{ 3, new Vector3(-24.6f,   0f, -3f) },
			{ 4, new Vector3(-21.5f,   0f, 0.5f) }
		};

		foreach (var petId in UserData.Instance.pets.GetAllEnabled())
		{
			if (petId != 2 && petId != 3 && petId != 4)
				continue;

			Transform pet = petCollection.transform.Find("pet_" + petId);

			if (pet != null)
			{
				PetController petController = pet.GetComponent<PetController>();
				// Walk positions are refreshed even for a pet busy with a toy. Such a pet is then
				// left where it is instead of being sent to its spot.
				petController.UpdateWalkPositions();

				Vector3 newPosition = positions[petId];

				if (petController.currentToy != null)
					continue;

				petController.GoTo(newPosition, delegate
				{
					// The null check covers a pet destroyed before it arrives.
					if (petController != null)
						petController.Activate();
				}, null, petController.runSpeed * 1.5f);
			}
		}
	}

	public static bool TearChairCover(QuestLibItem questLib)
	{
		if (!IsRockingChair(questLib))
			return false;

		ChairCoverController chairCover = UnityEngine.Object.FindObjectOfType<ChairCoverController>();
		// A missing cover returns false before any animation. If the cover is found but the
		// rocking chair is missing, the cover has already torn and false is still returned.
		if (chairCover == null)
			return false;

		chairCover.Tear();

		RockingChairController rockingChair = UnityEngine.Object.FindObjectOfType<RockingChairController>();
		if (rockingChair == null)
			return false;

		rockingChair.Swing();
		return true;
	}

	public static bool BeeToPets(QuestLibItem questLib)
	{
		if (!IsBeeToPetsQuest(questLib))
			return false;

		// Only subscribes and hides the UI. The hint and the camera move wait for the next
		// OnAllLoaded.
		LocationScene.OnAllLoaded += BeeToPetsHint;
		UnityEngine.Object.FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
		return true;
	}

	private static void BeeToPetsHint()
	{
		LocationScene.OnAllLoaded -= BeeToPetsHint;

		// The hint is queued with a 1 s delay while the camera moves to pet 2.
		ShowQuestHint(1f);
		LocationScene.Instance.MoveCameraToPet(2);
	}

    public static bool FadingPlants(QuestLibItem questLib)
    {
        if (!IsFadingPlantsQuest(questLib))
            return false;

        UnityEngine.Object.FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
        // UI and input are locked before the decor lookups. The returns that follow leave them in
        // that state.
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());
        MoveCameraToDecor(191);

        GameObject decorCollection = GameObject.Find("Decor");
        if (decorCollection == null)
            return false;

        // Reads the QUESTS_TO_INTERACT_WITH_PETS entry for this quest, so the quest must have a
        // mapping there.
        Transform toy = decorCollection.transform.Find("decor_" + QuestLibrary.QUESTS_TO_INTERACT_WITH_PETS[questLib.id]);
        if (toy == null)
            return false;

        toy.GetComponent<ToyController>().InteractWithPet();

        MainBehavior.Instance.StartCoroutine(FadingPlantsEnumerator());
        return true;
    }

    private static IEnumerator FadingPlantsEnumerator()
    {
        // 8 s for the toy interaction to play before location 1 loads and ShowFadePlants runs
        // once.
        yield return new WaitForSeconds(8f);
        LocationScene.OnAllLoaded += ShowFadePlants;
        SceneLoader.LoadLocationByID(1, null);
    }

    private static void ShowFadePlants()
    {
        LocationScene.OnAllLoaded -= ShowFadePlants;

        // The faded bushes are hidden at once and the healthy bushes shown first, so the fade back
        // to the faded state is visible after 1 s.
        foreach (int bushId in DecorLibrary.FADING_BUSHES)
        {
            LocationScene.Instance.HideDecor(bushId, null, false, false, 0f);
        }

        foreach (int bushId in DecorLibrary.BUSHES)
        {
            LocationScene.Instance.ShowDecor(bushId);
        }

        MainBehavior.Instance.StartCoroutine(ShowFadePlantsEnumerator());
    }

    private static IEnumerator ShowFadePlantsEnumerator()
    {
        // The scene instance is captured before the wait. If the scene changes during the second,
        // the captured object compares equal to null and the swap is skipped.
        LocationScene instance = LocationScene.Instance;
        yield return new WaitForSeconds(1f);
        if (instance == null)
            yield break;

        MoveCameraToDecor(23);

        foreach (int bushId in DecorLibrary.BUSHES)
        {
            // Healthy bushes fade out over 1.6 s while the faded ones fade in over 1.5 s.
            // Completion is reported right away, without waiting for either fade.
            instance.HideDecor(bushId, null, true, false, 1.6f, false);
        }

        foreach (int bushId in DecorLibrary.FADING_BUSHES)
        {
            instance.ShowDecor(bushId, false, delegate (GameObject decor)
            {
                if (decor == null)
                {
                    Debug.Log("Decor with id " + bushId + " not found!");
                    return;
                }
            }, 1.5f);
        }

        AfterQuestChangeDecorCollection.StopDecorAddTracking();
        QuestEffectController.ForceShowEffectCallback();

        ShowQuestHint();
    }

	public static void OnTakedBath(BathController bath)
	{
		LocationUI locationUI = UnityEngine.Object.FindObjectOfType<LocationUI>();
		if (locationUI != null)
			locationUI.ShowUI();
		// Unsubscribes from BathController.OnBathInteractionFinish, so it runs once per
		// subscription. The UI is shown only if one is found.
		BathController.OnBathInteractionFinish -= OnTakedBath;
        ShowQuestHint();
    }

    public static void ShowQuestHint(float idle = 0f)
    {
        // Goes through a coroutine even with the default idle of 0, so the reminder is added from
        // the coroutine and not inline.
        MainBehavior.Instance.StartCoroutine(ShowQuestHintEnumerator(idle));
    }

    private static IEnumerator ShowQuestHintEnumerator(float idle)
    {
        yield return new WaitForSeconds(idle);

        // Queues a QuestComplete reminder action, then asks the location UI to refresh its
        // reminders so the action shows.
        QuestReminderController.AddAction(QuestReminderType.QuestComplete);
        LocationUI.UpdateReminders();
    }

	private static void MoveCameraToDecor(int id, System.Action callback = null)
	{
		LocationScene.Instance.MoveCameraToDecor(id, callback);
	}

	private static void TeleportPetToPoint(int petId, Vector3 point, bool needDeactivate = false, bool teleportRender = false, Vector3? rotation = null)
    {
        GameObject petCollection = GameObject.Find("Pets");

        Transform pet = petCollection.transform.Find("pet_" + petId);
        if (pet != null)
        {
			// Unless teleportRender is set, the move is cancelled when either the pet's current
			// position or the target projects inside the screen. Points exactly on an edge count
			// as off screen. Without a "Main Camera" object the pet is always moved.
			if(!teleportRender)
			{
				GameObject camera = GameObject.Find("Main Camera");

				if (camera != null)
				{
					Camera cam = camera.GetComponent<Camera>();
					var screenPoint = cam.WorldToScreenPoint(pet.position);
					var screenNewPoint = cam.WorldToScreenPoint(point);

					bool isPetOnScreen = screenPoint.x < cam.pixelWidth && screenPoint.x > 0 && screenPoint.y < cam.pixelHeight && screenPoint.y > 0;
					bool isNewPointOnScreen = screenNewPoint.x < cam.pixelWidth && screenNewPoint.x > 0 && screenNewPoint.y < cam.pixelHeight && screenNewPoint.y > 0;

					if (isPetOnScreen || isNewPointOnScreen)
						return;
				}
			}

            pet.transform.position = point;
            // Rotation and deactivation are applied only when the teleport actually happens.
            if (rotation != null)
                pet.rotation = Quaternion.Euler(rotation.Value);

            if (needDeactivate)
                pet.GetComponent<PetController>().Deactivate();
        }
    }

    private static void ChangeDecorAfterBrokeAction(int petId, int animId, int decorIdForAction, int decorIdAfterAction, bool needRotate = false, System.Action onEnd = null, Vector3? offset = null, Vector3? rotation = null, float decorChangeTime = -1)
    {
        if (offset == null)
            offset = Vector3.zero;

        GameObject petCollection = GameObject.Find("Pets");
        GameObject decorCollection = GameObject.Find("Decor");

        // Hides the UI before checking that the pet exists, so a missing pet only logs a warning
        // and leaves the UI hidden.
        UnityEngine.Object.FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);

        Transform pet = petCollection.transform.Find("pet_" + petId);
        if (pet != null)
        {
            Transform decorForAction = decorCollection.transform.Find("decor_" + decorIdForAction);
            PetController petController = pet.GetComponent<PetController>();

            petController.StopInteraction();
            // The decor must exist under "Decor". Its ToyController becomes the pet's current toy
            // for the walk and the action.
            petController.currentToy = decorForAction.GetComponent<ToyController>();
            petController.GoTo(decorForAction.position + offset.Value, delegate
            {
                // Schedules the decor swap from a non-negative decorChangeTime when the action
                // starts. A negative value defers the swap until the action callback, and that
                // value is still passed on as the coroutine's wait.
                System.Action startAction = delegate ()
                {
                    if (decorChangeTime >= 0)
                    {
                        MainBehavior.Instance.StartCoroutine(OnBrokeActionEnd(decorIdForAction, decorIdAfterAction, decorChangeTime, onEnd));
                    }

                    petController.DoActionWithObject(animId, delegate ()
                    {
                        if (decorChangeTime < 0)
                        {
                            MainBehavior.Instance.StartCoroutine(OnBrokeActionEnd(decorIdForAction, decorIdAfterAction, decorChangeTime, onEnd));
                        }

                        petController.Activate();
                    });
                };

                if (needRotate)
                {
                    // With needRotate and no rotation given, the pet faces the decor's local
                    // rotation. The action starts after a 0.2 s turn.
                    if (rotation == null)
                        rotation = decorForAction.localRotation.eulerAngles;

                    petController.RotateTo(rotation.Value, startAction, 0.2f);
                }
                else
                {
                    startAction();
                }
            }, null, petController.runSpeed * 1.5f);
        }
        else
        {
            Debug.LogWarning("pet with id: " + petId + " null");
        }
    }

    private static IEnumerator OnBrokeActionEnd(int decorIdForAction, int decorIdAfterAction, float idle, System.Action onEnd)
    {
        yield return new WaitForSeconds(idle);

        // Stops without changing anything if the player has left the location scene during the
        // wait.
        if (!ScenesInfo.CurrentScene.IsLocation)
            yield break;

        LocationScene instance = LocationScene.Instance;
        instance.HideDecor(decorIdForAction, null, true, false, 1.6f, false);

        // The old decor fades for 1.6 s, and the new decor appears 2 s after that fade starts.
        yield return new WaitForSeconds(2f);

        if (instance == null)
            yield break;

        // onEnd runs only when the new decor is found. A missing id is logged, and the completion
        // callbacks never run.
        instance.ShowDecor(decorIdAfterAction, false, delegate (GameObject decor)
        {
            if (decor == null)
            {
                Debug.Log("Decor with id " + decorIdAfterAction + " not found!");
                return;
            }

            if (onEnd != null)
                onEnd.Invoke();
        }, 1.5f);
    }

    private static void OnBrokeActionDefaultCallback()
    {
        // Stops decor tracking, queues the hint, reports the effect as done, unlocks special input
        // and shows the UI, in that order.
        AfterQuestChangeDecorCollection.StopDecorAddTracking();
        ShowQuestHint();

        QuestEffectController.ForceShowEffectCallback();

        InputUtility.UnlockSpecialInput();
        LocationUI locationUI = UnityEngine.Object.FindObjectOfType<LocationUI>();
        locationUI.ShowUI();
        locationUI.ShowUI();
    }

    private static void LockAndHide()
    {
        // Special input is locked before the UI is hidden. Both are undone by the cutscene endings
        // and OnBrokeActionDefaultCallback.
        LockInput();
        UnityEngine.Object.FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
    }

	private static void LockInput()
	{
		InputUtility.LockSpecialInput();
	}
}
