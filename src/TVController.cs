/*
 * Runs a TV "party" for the pets. A tap or a quest triggers it, and it is guarded by
 * `_partyInProcess` so that only one party runs at a time. `Consume` cancels the party if any pet
 * is busy with this TV or one of several blocking toys; otherwise it stops the pets' other toys
 * and shows the TV animator. Each active enabled pet with id 2, 3 or 4 is shrunk, moved to a fixed
 * seat and started on its action, then grown back while the pillows animate.
 * `_petsWhichBeginActionCount` counts the pets started. `OnToyActionDone` counts their
 * completions, and when all are done it hides the TV and ends the party.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TVController : ToyController
{
    /// <summary>
    /// World-space seat positions keyed by pet id. Lookups happen only for ids passed by the 2/3/4
    /// filter in `Consume`, so adding a seated pet needs an entry here, in `_sitRotations` and in
    /// that filter.
    /// </summary>
    private readonly Dictionary<int, Vector3> _sitPositions = new Dictionary<int, Vector3>
    {
        // pet 2
        { 2, new Vector3(-43.16f, 0.2f, -1.35f) }, 
        // pet 3
        { 3, new Vector3(-45.11f, 0.1f, 0.73f) }, 
        // pet 4
        { 4, new Vector3(-47.92f, 0.1f, -1.95f) }, 
    };
    /// <summary>
    /// Euler angles in degrees for each seated pet, applied instantly with a zero-duration
    /// `DOLocalRotate`.
    /// </summary>
    private readonly Dictionary<int, Vector3> _sitRotations = new Dictionary<int, Vector3>
    {
        // pet 2
        { 2, new Vector3(0.0f, -160f, 0.0f) }, 
        // pet 3
        { 3, new Vector3(0.0f, 180f, 0.0f) }, 
        // pet 4
        { 4, new Vector3(0.0f, 166f, 0.0f) }, 
    };

    private Transform _decor    = null;
    private Transform _pets     = null;
    private Transform _animator = null;
    private List<Animator> _pillowAnimations = null;

    private bool _partyInProcess = false;
    /// <summary>
    /// Pets started in the current party. It is reset at the start of `Consume` and compared
    /// against `_toyActionDoneCount` when each action finishes.
    /// </summary>
    private int  _petsWhichBeginActionCount;
    /// <summary>
    /// Finished pet actions. It is only reset to zero once it reaches the started count.
    /// </summary>
    private int  _toyActionDoneCount;
    
    public Transform Decor
    {
        get
        {
            if (_decor == null)
            {
                // The result is cached after the first lookup, so `GameObject.Find`, which only
                // finds active objects, runs once.
                _decor = GameObject.Find("Decor").transform;
            }
            return _decor;
        }
    }
    
    public Transform Pets
    {
        get
        {
            if (_pets == null)
            {
                _pets = GameObject.Find("Pets").transform;
            }
            return _pets;
        }
    }
    
    private Transform TVAnimator
    {
        get
        {
            //Decor/decor_191/decor/191/
            if (_animator == null)
            {
                // The path is relative to `Decor`, so it also triggers the `Decor` lookup.
                _animator = Decor.Find("decor_191/decor/191");
            }
            return _animator;
        }
    }
    
    private List<Animator> PillowAnimations
    {
        get
        {
            if (_pillowAnimations == null)
            {
                _pillowAnimations = new List<Animator>(3);
                // Passing `false` collects only active `Animator` components on `decor_191` and
                // its children. The list is filled once and reused, so animators activated later
                // are not added.
                Decor.Find("decor_191").GetComponentsInChildren<Animator>(false, _pillowAnimations);
            }
            return _pillowAnimations;
        }
    }

    public override void TapHandler()
    {
        // Taps do nothing until quest 208 is completed.
        if (!UserData.Instance.quest.IsCompleted(208)) return;
        
        TapEventStart();
        InteractWithPet();
    }

    public void InteractWithPetByQuest(QuestLibItem questLib)
    {
        if (_partyInProcess) return;
        if (questLib == null)
        {
            return;
        }

        InteractWithPet();
    }

    public override void InteractWithPet()
    {
        if (_partyInProcess) return;
        // The flag is set before `Consume` so that re-entrant calls return early. Every bail-out
        // path in `Consume` clears it again through `EndParty`.
        _partyInProcess = true;
        Consume();

        bool isTvReady = UserData.Instance.feedTimings.IsDecorReady(DecorId);
        
        if (isTvReady)
        {
            MessagePanelManager.Instance.TryShow(DecorId);
            HideBubble(true);
        }
    }
    
    private void Consume()
    {
        _petsWhichBeginActionCount = 0;

        // The party is abandoned if taps are being ignored or no pet controller is attached.
        if (ToyController.IgnoreTap || this.PetController == null)
        {
            EndParty();
            return;
        }

        // Any pet busy with this TV, a feeder, bath, umbrella, train, tea party or another TV
        // cancels the whole party. Pets visited before that pet have already had their toys ended
        // and interactions stopped.
        foreach (PetController pet in PetControllers)
        {
            if (pet.currentToy != null)
            {
                if (pet.currentToy.DecorId == DecorId)
                {
                    EndParty();
                    return;
                }
                if (pet.currentToy is FeederController)
                {
                    EndParty();
                    return;
                }
                if (pet.currentToy is BathController)
                {
                    EndParty();
                    return;
                }

                if (pet.currentToy is UmbrellaController)
                {
                    EndParty();
                    return;
                }

                if (pet.currentToy is TrainController)
                {
                    EndParty();
                    return;
                }
                
                if (pet.currentToy is TeaPartyController)
                {
                    EndParty();
                    return;
                }
                
                if (pet.currentToy is TVController)
                {
                    EndParty();
                    return;
                }
                
                pet.currentToy.EndAnimation();
                pet.Deactivate();
                pet.Activate();
            }

            pet.StopInteraction();
        }

        // If the TV is ready, its message is shown. Otherwise the message panel is hidden, and the
        // reminder toy's bubble is shown when this toy has none of its own.
        bool isTvReady = UserData.Instance.feedTimings.IsDecorReady(DecorId);
        if (isTvReady)
        {
            MessagePanelManager.Instance.TryShow(DecorId);
            HideBubble(true);
        }
        else if (FeedBubbleController.ReminderToy != null)
        {
            if (_feedBubble == null)
            {
                FeedBubbleController.ReminderToy.ShowBubble();
            }
            MessagePanelManager.Instance.Hide();
        }

        // All pets are bound to this TV before the tweens start.
        ActionDoing = true;
        foreach (PetController pet in PetControllers)
        {
            pet.currentToy = this;
        }
        CallOnToyInerationBeginFromChild(this);

        TVAnimator.gameObject.SetActive(true);
        // Only pets 2, 3 and 4 that exist under `Pets` and are active in the hierarchy take part.
        foreach (var petId in UserData.Instance.pets.GetAllEnabled())
        {
            if (petId != 2 && petId != 3 && petId != 4) continue;
            
            Transform petInScene = Pets.Find("pet_" + petId);
            if (petInScene == null || !petInScene.gameObject.activeInHierarchy) continue;
            
            PetController controller = petInScene.GetComponent<PetController>();
            controller.currentToy = this;
            // for calculation for all pets in pet list of children
            _petsWhichBeginActionCount++;
            // The pet shrinks over 0.15 s, is teleported and rotated while invisible, and its
            // action starts. It then grows back over 0.2 s and the pillows are triggered. With
            // three pets, the "play" trigger fires three times.
            controller.transform
                .DOScale(0f, 0.15f)
                .OnComplete(() =>
                {
                    controller.Deactivate();
                    controller.transform.position = _sitPositions[petId];
                    // The transform's tweens are killed before the instant rotate and the new
                    // scale-up are queued.
                    controller.transform.DOKill();
                    controller.transform.DOLocalRotate(_sitRotations[petId], 0.0f);
                    controller.DoActionWithObject(this.DecorId, () =>
                    {
                        // end of action
                        controller.currentToy = null;
                        controller.Activate();
                        // This callback releases the pet, then reports completion so that
                        // `OnToyActionDone` can tally it.
                        OnToyActionDone();
                    });
                    controller.transform
                        .DOScale(1f, 0.2f)
                        .OnComplete(() =>
                        {
                            foreach (Animator pillowAnimation in PillowAnimations)
                            {
                                pillowAnimation.SetTrigger("play");
                            }
                        });
                });
        }

        // no pets for activity
        if (_petsWhichBeginActionCount == 0)
        {
            // With no eligible pets no completion callback will ever fire, so the party is ended
            // here.
            EndParty();
        }

        ToyController.IgnoreTap = false;
    }
    
    public override bool CanShowPetReminder()
    {
        // The reminder is offered only once quest 87 is completed.
        return UserData.Instance.quest.IsCompleted(87);
    }

    private void EndParty()
    {
        _partyInProcess = false;
    }
    
    protected override void OnToyActionDone()
    {
        base.OnToyActionDone();

        _toyActionDoneCount++;
        // For example, with 3 pets started, the first two completions do nothing. The third makes
        // the count 3, which is at least 3, so the count resets, the TV hides and the party ends.
        if (_toyActionDoneCount >= _petsWhichBeginActionCount)
        {
            _toyActionDoneCount = 0;
            TVAnimator.gameObject.SetActive(false);
            EndParty();
        }
    }
}
