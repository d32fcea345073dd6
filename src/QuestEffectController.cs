/*
 * Plays a quest's completion effect in the location scene: the camera moves to the quest's focus
 * decor or pet, then the quest's decor, pets and skins are removed and placed and a pet animation
 * may run. Special cases in QuestEffects can replace or skip each generic step. All state is
 * static, and Start stores the quest that every later step reads. The caller's callback fires
 * after two reports, one from pet placement and one from decor placement through
 * OnAllDecorsPlaced. For location-change quests, closing the quest window starts a delayed scene
 * load, and the effect then replays in the new location with no callback.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using DG.Tweening;
using System.Collections.Generic;

public class QuestEffectController
{
    /// <summary>
    /// Quest whose effect is running. Set by Start and read by every step, including callbacks that
    /// run after a scene load.
    /// </summary>
    static QuestLibItem _questLib;
    /// <summary>
    /// False on the first pass. Set to true once the transition location has loaded, so
    /// OnAllDecorsPlaced unlocks input and shows the hint instead of waiting for the quest window
    /// again.
    /// </summary>
    static bool _changeLocationPerformed;
    /// <summary>
    /// Callback stored so ForceShowEffectCallback can run it outside the normal two-step path. The
    /// replay after a location change replaces it with null.
    /// </summary>
    static Action _showEffectCallback;
    /// <summary>
    /// Handle to the delayed location load, kept so that a scene change can stop it.
    /// </summary>
    static Coroutine _locationChangeCoroutine = null;

    public static void SetLocationUI(LocationUI ui)
    {
    }

    /// <summary>
    /// Stores the quest and resets the location-change flag before anything else reads them. The
    /// effect starts from the camera move's completion callback, but only when the focus type is
    /// "decor" or "pet".
    /// </summary>
    public static void Start(QuestLibItem questLib, Action callback)
    {
        _questLib = questLib;
        _changeLocationPerformed = false;

        AfterQuestChangeDecorCollection.StartDecorAddTracking();

        if (questLib.perform.cam_focus.type == "decor")
        {
            LocationScene.Instance.MoveCameraToDecor(questLib.perform.cam_focus.value, () => ShowEffect(callback));
        }
        else
        if (questLib.perform.cam_focus.type == "pet")
        {
            LocationScene.Instance.MoveCameraToPet(questLib.perform.cam_focus.value, () => ShowEffect(callback));
        }

        // Set after the camera move has been requested. OnAllDecorsPlaced clears it again, unless
        // the quest is a fading-plants quest.
        LocationScene.Instance.camInCutscene = true;
    }

    /// <summary>
    /// Removals run before placements, because QuestRemoveDecor records where the to-be-placed
    /// decor currently sits, and HideDecor uses those positions.
    /// </summary>
    static void ShowEffect(Action callback)
    {
        _showEffectCallback = callback;
        int currentShowStep = 0;

        // Counts completion reports. Pets report once through QuestPlacePets and decor once
        // through QuestPlaceDecor/OnAllDecorsPlaced, so the caller's callback runs on the second
        // report only. Skins and animation do not report.
        Action currentStepCallback = () =>
        {
            currentShowStep++;

            if (currentShowStep == 2)
            {
                if (callback != null)
                {
                    callback();
                }
            }
        };

        QuestRemoveDecor();
        QuestRemovePets();
        QuestRemoveSkins();

        QuestPlacePets(currentStepCallback);
        QuestPlaceDecor(OnAllDecorsPlaced, currentStepCallback);
        QuestPlaceSkins();
        QuestPlaceAnimation();
    }

    /// <summary>
    /// Runs the stored callback at most once per store, then clears it.
    /// </summary>
    public static void ForceShowEffectCallback()
    {
        if (_showEffectCallback != null)
        {
            _showEffectCallback();
        }
        _showEffectCallback = null;
    }

    /// <summary>
    /// One-shot handler subscribed in OnQuestWindowClosed. It unsubscribes itself and stops the
    /// pending location load if the handle is set.
    /// </summary>
    static void OnActiveSceneChanged(Scene s1, Scene s2)
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        if (_locationChangeCoroutine != null)
        {
            SingletonBehavior<MainBehavior>.Instance.StopCoroutine(_locationChangeCoroutine);
        }
    }

    /// <summary>
    /// Receives ShowEffect's step callback as finalCallback, passed through QuestPlaceDecor once
    /// decor placement is finished. Fading-plants quests return here and skip everything below,
    /// including finalCallback.
    /// </summary>
    static void OnAllDecorsPlaced(Action finalCallback)
    {
        if (QuestEffects.IsFadingPlantsQuest(_questLib))
        {
            return;
        }

        LocationScene.Instance.camInCutscene = false;

        // First pass of a location-change quest: wait for the quest window to close. Removing the
        // handler before adding it keeps a single subscription if this runs twice.
        if (QuestEffects.IsChangeLocationQuest(_questLib) && !_changeLocationPerformed)
        {
            QuestWindow.OnWindowFinalized -= OnQuestWindowClosed;
            QuestWindow.OnWindowFinalized += OnQuestWindowClosed;
        }
        else if (QuestEffects.IsChangeLocationQuest(_questLib) && _changeLocationPerformed)
        {
            InputUtility.UnlockInput(WindowsManager.Instance.GetCurrentCanvas());

            if (!QuestEffects.IsLampsOnFireplace(_questLib))
            {
                QuestEffects.ShowQuestHint(0f);
            }
        }

        if (QuestEffects.IsWash(_questLib))
        {
            LocationUI ui = GameObject.FindObjectOfType<LocationUI>();
            if (ui != null)
            {
                ui.HideUI(hideMoneyPanels: true, hideLivesAndSettings: true, hideLeftButtons: true, hidePetsButton: true, hideOfferButtons: true);
            }

            // The pet to bathe is taken from the first placed skin, so wash quests need at least
            // one entry in place.skins.
            int petId = SkinLibrary.Instance.GetItem(_questLib.place.skins[0]).petId;
            WashingManager.Instance.TakingBath(petId, QuestEffects.OnTakedBath);
        }

        // If the decor root is missing, the remaining steps, including finalCallback, do not run.
        GameObject decorTop = GameObject.Find("Decor");

        if (decorTop == null)
        {
            return;
        }

        if (QuestEffects.IsInteractWithNewDecor(_questLib))
        {
            // The decor to interact with is looked up by quest id in QUESTS_TO_INTERACT_WITH_PETS.
            // The interaction is chosen by toy type: feeders try to feed, tea parties get the
            // quest, and any other toy does the generic pet interaction.
            var decorTransform = decorTop.transform.Find("decor_" + QuestLibrary.QUESTS_TO_INTERACT_WITH_PETS[_questLib.id]);
            if (decorTransform != null)
            {
                ToyController toy = decorTransform.GetComponent<ToyController>();
                if (toy != null)
                {
                    if (toy is FeederController) (toy as FeederController).TryFeed();
                    else if (toy is TeaPartyController) (toy as TeaPartyController).InteractWithPetByQuest(_questLib);
                    else toy.InteractWithPet();
                }
            }
        }

        if (QuestEffects.IsFireInFireplace(_questLib))
        {
            Transform fireplace = decorTop.transform.Find("decor_211");
            FireInFirePlaceController firePlace = fireplace.GetComponentInChildren<FireInFirePlaceController>();
            if (firePlace != null)
            {
                firePlace.BeginFire();
            }
        }

        QuestEffects.DryCatWithOven(_questLib);
        QuestEffects.TurnOnElectricity(_questLib);
        QuestEffects.TearChairCover(_questLib);

        if (finalCallback != null)
        {
            finalCallback();
        }
    }

    /// <summary>
    /// One-shot: it unsubscribes first, so later window closes do not restart the load. The
    /// coroutine runs on the MainBehavior singleton because this static class is not a
    /// MonoBehaviour.
    /// </summary>
    static void OnQuestWindowClosed()
    {
        QuestWindow.OnWindowFinalized -= OnQuestWindowClosed;
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());

        _locationChangeCoroutine = SingletonBehavior<MainBehavior>.Instance.StartCoroutine(LocationChangeCoroutine(_questLib));

        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    /// <summary>
    /// The parameter shadows the static field with the same value. The transition delay is in
    /// milliseconds, so a transitionDelay of 1500 waits 1.5 seconds.
    /// </summary>
    static IEnumerator LocationChangeCoroutine(QuestLibItem _questLib)
    {
        float waitTime = _questLib.GlobalQuest.transitionDelay / 1000f;
        yield return new WaitForSeconds(waitTime);

        // Subscribing before the load starts ensures the all-loaded event is not missed.
        LocationScene.OnAllLoaded += OnAllChangeSceneDecorsLoaded;
        SceneLoader.LoadLocationByID(_questLib.GlobalQuest.transitionLocationID, null);
    }

    /// <summary>
    /// Resets the new location so the effect can play again. Decor and pets that the quest places
    /// are hidden, and those it removes are shown. The camera target is the first placed pet whose
    /// location list includes the current location; if there is none, it is the first such placed
    /// or removed decor.
    /// </summary>
    static void OnAllChangeSceneDecorsLoaded()
    {
        LocationScene.OnAllLoaded -= OnAllChangeSceneDecorsLoaded;
        LocationScene.Instance.camInCutscene = true;
        // Makes the replay's OnAllDecorsPlaced take the unlock-and-hint branch instead of waiting
        // for the window again.
        _changeLocationPerformed = true;

        DecorLibItem decorItem = null;
        PetLibItem petItem = null;

        foreach (var decorId in _questLib.place.decor)
        {
            LocationScene.Instance.HideDecor(decorId, null, false, false, 0f, true);
            DecorLibItem dItem = DecorLibrary.Instance.GetItem(decorId);
            if (decorItem == null && Array.IndexOf(dItem.location, LocationScene.Instance.LocationId) >= 0)
            {
                decorItem = dItem;
            }
        }
        foreach (var decorId in _questLib.remove.decor)
        {
            LocationScene.Instance.ShowDecor(decorId, false, null, 0f, false, 0, 0f);
            DecorLibItem dItem = DecorLibrary.Instance.GetItem(decorId);
            if (decorItem == null && Array.IndexOf(dItem.location, LocationScene.Instance.LocationId) >= 0)
            {
                decorItem = dItem;
            }
        }
        foreach (var petId in _questLib.place.pets)
        {
            LocationScene.Instance.HidePet(petId);
            PetLibItem pItem = PetLibrary.Instance.GetItem(petId);
            if (petItem == null && Array.IndexOf(pItem.location, LocationScene.Instance.LocationId) >= 0)
            {
                petItem = pItem;
            }
        }
        foreach (var petId in _questLib.remove.pets)
        {
            LocationScene.Instance.ShowPet(petId, false, false, null);
        }

        // A pet target wins over a decor target. If neither belongs to this location, the camera
        // does not move and the effect is not replayed. Passing null to ShowEffect clears the
        // stored callback.
        if (petItem != null)
        {
            LocationScene.Instance.MoveCameraToPet(petItem.id, () => ShowEffect(null));
        }
        else if (decorItem != null)
        {
            LocationScene.Instance.MoveCameraToDecor(decorItem.id, () => ShowEffect(null));
        }
    }


//============================================================================================
#region remove, place
//============================================================================================

    static void QuestRemoveDecor()
    {
        // Positions of place-decor objects already in the scene, gathered before any early return
        // and passed to HideDecor for the removed items.
        var hidePosition = new List<Vector3>();

        GameObject decorTop = GameObject.Find("Decor");
        // place.decor may be null here, and the null-coalescing operator turns that into an empty
        // loop.
        foreach (var decorId in _questLib.place.decor ?? Enumerable.Empty<int>())
        {
            Transform decor = decorTop.transform.Find("decor_" + decorId);
            if (decor != null)
            {
                hidePosition.Add(decor.position);
            }
        }

        // Each special quest check below returns true to skip the generic removal loop entirely.
        if (QuestEffects.IsWash(_questLib))
        {
            return;
        }

        if (QuestEffects.IsTravel(_questLib))
        {
            return;
        }

        if (QuestEffects.DogBrokeFenceRemoveDecor(_questLib))
        {
            return;
        }

        if (QuestEffects.OvenSmokeRemove(_questLib))
        {
            return;
        }

        if (QuestEffects.IsCatHairdryer(_questLib))
        {
            return;
        }

        if (QuestEffects.DogBiteMouse(_questLib))
        {
            return;
        }

        if (QuestEffects.IsStorm(_questLib))
        {
            return;
        }

        if (QuestEffects.OldCorniceFalling(_questLib))
        {
            return;
        }

        if (QuestEffects.IsRockingChair(_questLib))
        {
            return;
        }

        if (QuestEffects.FadingPlants(_questLib))
        {
            return;
        }

        // Called for its effect only; its result does not stop the removal.
        QuestEffects.WelcomeToSecondRoom(_questLib);

        foreach (var decorId in _questLib.remove.decor)
        {
            // Balloon take-off hides with no effect and no delay; other quests wait 1.6 seconds.
            // An identical replacement also hides without the effect.
            bool fx = !QuestEffects.IsBalloonTakeOff(_questLib) && !QuestEffects.IsIdenticalReplace(decorId);
            float hideDelay = QuestEffects.IsBalloonTakeOff(_questLib) ? 0 : 1.6f;
            // Brush and watering-can decor stays in place during their own quests.
            if (QuestEffects.IsBrushDecor(decorId) && QuestEffects.IsBrushQuest(_questLib))
            {
                continue;
            }
            if (QuestEffects.IsWateringCanDecor(decorId) && QuestEffects.IsWateringCanQuest(_questLib))
            {
                continue;
            }

            LocationScene.Instance.HideDecor(decorId, hidePosition, fx, QuestEffects.IsHamsterHideAndSeekQuest(_questLib), hideDelay, true);
        }
    }

    static void QuestRemovePets()
    {
        // When the travel handler takes the pet removal, the generic hide loop is skipped.
        if (QuestEffects.TravelRemovePet(_questLib))
        {
            return;
        }

        foreach (var petId in _questLib.remove.pets)
        {
            LocationScene.Instance.HidePet(petId);
        }
    }

    static void QuestRemoveSkins()
    {
        foreach (var skinId in _questLib.remove.skins)
        {
            // Storm skins and ids the quest treats as non-skins are left in place.
            if (!QuestEffects.StormRemoveSkin(skinId) && !QuestEffects.IsNonSkinRemove(_questLib, skinId))
            {
                LocationScene.Instance.RemoveSkin(skinId);
            }
        }
    }

    /// <summary>
    /// Completion is reported through onPlaceAll(finalCallback) when given, otherwise through
    /// finalCallback directly. This same either-or dispatch appears in three places.
    /// </summary>
    static void QuestPlaceDecor(Action<Action> onPlaceAll = null, Action finalCallback = null)
    {
        // With no decor to place, completion is reported immediately.
        if (_questLib.place.decor == null || _questLib.place.decor.Length == 0)
        {
            Debug.LogWarning("_questLib.place.decor == null || _questLib.place.decor.Length == 0");
            if (onPlaceAll != null)
            {
                onPlaceAll(finalCallback);
            }
            else if (finalCallback != null)
            {
                finalCallback();
            }
        }

        // The balloon, ship and butterflies handlers receive finalCallback. When one of them
        // returns true, the generic placement below does not run.
        if (QuestEffects.BallonPlaceDecor(_questLib, finalCallback))
        {
            return;
        }

        if (QuestEffects.ShipPlaceDecor(_questLib, finalCallback))
        {
            return;
        }

        if (QuestEffects.ButterfliesPlaceDecor(_questLib, finalCallback))
        {
            return;
        }

        if (QuestEffects.CatBrokePillowRemoveDecor(_questLib))
        {
            return;
        }

        if (QuestEffects.StormPlace(_questLib))
        {
            return;
        }

        if (QuestEffects.IsFallingCornice(_questLib))
        {
            return;
        }

        QuestEffects.TryPlaceBrushDecor(_questLib);

        if (QuestEffects.TryPlaceWateringCanDecor(_questLib))
        {
            return;
        }

        if (QuestEffects.RabbitFallsFromPier(_questLib))
        {
            return;
        }

        QuestEffects.CatBrokeHoopForDog(_questLib);
        QuestEffects.BeeToPets(_questLib);
        // The reminder hidden here is shown again once the last ShowDecor callback arrives.
        QuestEffects.HideReminder(_questLib);

        int iteration = 0;
        foreach (var decorId in _questLib.place.decor)
        {
            if (QuestEffects.IsDogBrokeFence(_questLib) && decorId == 78)
            {
                continue;
            }
            // In the dog-bite-mouse quest, this decor is not shown. Completion for it is instead
            // scheduled 1.5 seconds later through SuperHackCallbackEnumerator.
            if (QuestEffects.IsDogBiteMouse(_questLib) && decorId == 76)
            {
                SingletonBehavior<MainBehavior>.Instance.StartCoroutine(SuperHackCallbackEnumerator(onPlaceAll, finalCallback, 1.5f));
                continue;
            }
            if (QuestEffects.IsBrushQuest(_questLib) && QuestEffects.IsBrushDecor(decorId))
            {
                continue;
            }
            if (QuestEffects.IsWateringCanQuest(_questLib) && QuestEffects.IsWateringCanDecor(decorId))
            {
                continue;
            }

            var id = decorId;
            // Each callback increments a counter. Completion fires when the count reaches
            // place.decor.Length; with three entries, for example, it fires on the third callback.
            // A decor that is not found still counts.
            LocationScene.Instance.ShowDecor(decorId, true, (decor) =>
            {
                if (decor == null)
                {
                    Debug.Log("Decor with id " + id + " not found!");
                }
                else
                {
                    DecorController decorController = decor.transform.parent.GetComponent<DecorController>();
                    if (decorController != null)
                    {
                        decorController.Activate();

                        // For parent-pet bowls that resolve to a feeder with a pet, the matching
                        // child bowl for that pet is loaded too.
                        if (DecorLibrary.PARENTPETS_BOWLS.Contains(id))
                        {
                            FeederController feeder = decorController as FeederController;
                            if (feeder != null && feeder.PetController != null)
                            {
                                LocationScene.Instance.LoadChildBowlDecorByParentId(feeder.PetController.PetId);
                            }
                        }

                        GoToLookAtDecor(decorController);
                    }
                }

                iteration++;
                if (_questLib.place.decor.Length <= iteration)
                {
                    if (onPlaceAll != null)
                    {
                        onPlaceAll(finalCallback);
                    }
                    else if (finalCallback != null)
                    {
                        finalCallback();
                    }
                    QuestEffects.ShowReminder();
                }
            }, 1.5f, false, 0, 0f);
        }
    }

    /// <summary>
    /// Sends the pet that speaks this quest's completion phrase to the decor's look point. It stops
    /// silently if the quest is a dirty-oven quest or if the look point, trigger, phrase, pet
    /// collection or pet object is missing.
    /// </summary>
    static void GoToLookAtDecor(DecorController decor)
    {
        if (QuestEffects.IsDirtyOven(_questLib))
        {
            return;
        }

        if (decor.PointForLook == null)
        {
            return;
        }

        var trigger = PhraseTriggerLibrary.Instance.FindItemForQuestCompleteEvent(_questLib.id);
        if (trigger == null)
        {
            return;
        }
        var phrase = PhraseLibrary.Instance.GetItemByTriggerId(trigger.id);
        if (phrase == null)
        {
            return;
        }

        if (LocationScene.Instance.PetCollection == null)
        {
            return;
        }

        var petId = UserData.Instance.pets.GetPetIdByPhrase(phrase);
        Transform petTransform = LocationScene.Instance.PetCollection.transform.Find("pet_" + petId);
        if (petTransform == null)
        {
            return;
        }
        var petController = petTransform.GetComponent<PetController>();
        // The pet walks to the look point, rotates to the point's local rotation, and is
        // reactivated only after both steps finish.
        petController.GoTo(decor.PointForLook.position, () =>
        {
            petController.RotateTo(decor.PointForLook.localRotation.eulerAngles, () =>
            {
                petController.Activate();
            }, 0.2f);
        }, null, 0f);
    }

    /// <summary>
    /// Waits the given number of seconds, then reports completion the same way as the end of
    /// QuestPlaceDecor.
    /// </summary>
    static IEnumerator SuperHackCallbackEnumerator(Action<Action> onPlaceAll, Action finalCallback, float idle)
    {
        yield return new WaitForSeconds(idle);

        if (onPlaceAll != null)
        {
            onPlaceAll(finalCallback);
        }
        else
        if (finalCallback != null)
        {
            finalCallback();
        }
    }

    static void QuestPlacePets(Action callback)
    {
        // With no pets to place, the pet side reports completion immediately. Otherwise it
        // reports once every pet has reported.
        if (_questLib.place.pets.Length == 0 && callback != null)
        {
            callback();
        }

        // The original callback is kept in onAllPets. The per-pet lambdas below capture the
        // reassigned callback, so each of them increments the counter instead of finishing the
        // step directly. With two pets, onAllPets runs on the second report.
        Action onAllPets = callback;
        int petCount = _questLib.place.pets.Length;
        int petsReported = 0;
        callback = () =>
        {
            petsReported++;
            if (petsReported == petCount && onAllPets != null)
            {
                onAllPets();
            }
        };

        foreach (int id in _questLib.place.pets)
        {
            // The UI is hidden for each pet and shown again when that pet's ShowPet callback runs.
            GameObject.FindObjectOfType<LocationUI>().HideUI(hideMoneyPanels: true, hideLivesAndSettings: true, hideLeftButtons: true, hidePetsButton: true, hideOfferButtons: true);
            string oldName = UserData.Instance.petsOldNames.GetName(id);
            // A returning pet gets back its stored old name. Otherwise it gets the library's
            // default name.
            UserData.Instance.pets.Add(id, String.IsNullOrEmpty(oldName) ? PetLibrary.Instance.GetItem(id).defaultName : oldName, true);

            LocationScene.Instance.ShowPet(id, true, false, (activatedPet) =>
            {
                GameObject.FindObjectOfType<LocationUI>().ShowUI();

                // A pet that fails to activate still counts toward petCount, so the step can
                // finish.
                if (activatedPet == null)
                {
                    if (callback != null)
                    {
                        callback();
                    }

                    return;
                }

                PetController petController = activatedPet.transform.GetComponent<PetController>();
                petController.PlayIdle();

                // For a new pet with forced renaming enabled, the count is passed to the rename
                // flow, which reports later.
                if (SettingsLibrary.Instance.client.forceRenameEnable && QuestEffects.IsNewPet(_questLib))
                {
                    QuestEffects.ForceRenamePet(petController, callback);
                }
                else
                if (callback != null)
                {
                    callback();
                }
            });
        }
    }

    /// <summary>
    /// Wash, watering-plants and flood-start quests skip generic skin placement.
    /// </summary>
    static void QuestPlaceSkins()
    {
        if (QuestEffects.IsWash(_questLib))
        {
            return;
        }

        if (QuestEffects.WaterPlantsPlaceSkin(_questLib))
        {
            return;
        }

        if (QuestEffects.IsFloodBegin(_questLib))
        {
            return;
        }

        foreach (var pSkinId in _questLib.place.skins)
        {
            QuestEffects.SmokeSprayPlaceSkin(_questLib, pSkinId);
            QuestEffects.HairdryerPlaceSkin(_questLib, pSkinId);

            // When the dirty-oven handler claims a skin, the loop stops and any later skins are
            // not set.
            if (QuestEffects.DirtyOvenCatPlaceSkin(_questLib, pSkinId))
            {
                return;
            }
            if (!QuestEffects.IsNonSkinPlace(_questLib, pSkinId))
            {
                LocationScene.Instance.SetSkin(pSkinId);
            }
        }
    }

    static void QuestPlaceAnimation()
    {
        if (QuestEffects.IsNonPetAnimation(_questLib))
        {
            return;
        }

        // An animation id of 0 means the quest has no animation.
        if (_questLib.place.animation == 0)
        {
            return;
        }

        AnimationLibItem animation = AnimationLibrary.Instance.GetItem(_questLib.place.animation);

        // The animation's pet is shown and deactivated while the action plays, then reactivated
        // when the action's callback runs.
        LocationScene.Instance.ShowPet(animation.pet, true, false, (activatedPet) =>
        {
            if (activatedPet == null)
            {
                return;
            }

            PetController petController = activatedPet.transform.GetComponent<PetController>();
            petController.Deactivate();
            petController.DoAction(_questLib.place.animation, true, () =>
            {
                petController.Activate();
            });
        });
    }
#endregion
}
