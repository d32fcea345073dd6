/*
 * Runs a pet party around one of three treat machines (kettle, stove or juicer), each found in the
 * scene on first use and cached. A party starts from a tap, which picks a random available treat,
 * or from a quest or a given treat. The chosen treat runs its prepare and distribute steps through
 * callbacks, and only after both finish does Consume seat the pets and start their actions.
 * _partyInProcess blocks overlapping parties from every entry point and is cleared in EndParty or
 * when no treat was chosen.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class TeaPartyController : ToyController
{
    Transform _decor;
    public Transform Decor
    {
        get
        {
            if (_decor == null)
            {
                _decor = GameObject.Find("Decor").transform;
            }
            return _decor;
        }
    }

    Transform _pets;
    public Transform Pets
    {
        get
        {
            // Unlike Decor, a missing Pets object is tolerated: the property returns null and the
            // lookup is tried again on the next access.
            if (_pets == null)
            {
                var petsGameObject = GameObject.Find("Pets");
                if (petsGameObject != null)
                {
                    _pets = petsGameObject.transform;
                }
                else
                {
                    _pets = null;
                }
            }
            return _pets;
        }
    }

    KettleController _kettleTreat;
    public KettleController KettleTreat
    {
        get
        {
            // Unity's overloaded == also treats a destroyed component as null, so a destroyed
            // kettle is searched for again.
            if (_kettleTreat == null)
            {
                _kettleTreat = FindObjectOfType<KettleController>();
            }
            return _kettleTreat;
        }
    }

    KitchenStoveController _cookieTreat;
    public KitchenStoveController CookieTreat
    {
        get
        {
            if (_cookieTreat == null)
            {
                _cookieTreat = FindObjectOfType<KitchenStoveController>();
            }
            return _cookieTreat;
        }
    }

    JuicerController _juicerTreat;
    public JuicerController JuicerTreat
    {
        get
        {
            if (_juicerTreat == null)
            {
                _juicerTreat = FindObjectOfType<JuicerController>();
            }
            return _juicerTreat;
        }
    }

    /// <summary>
    /// Treat machine for the current or last party; the Is*Party checks and every treat call go
    /// through it, and it stays set after the party ends.
    /// </summary>
    ITeaPartyTreats _currentTreat;
    /// <summary>
    /// Set when a party starts and cleared in EndParty, guarding all three entry points against
    /// overlap.
    /// </summary>
    bool _partyInProcess;
    /// <summary>
    /// Number of pets seated in the current Consume; OnToyActionDone ends the party when its done
    /// count reaches this.
    /// </summary>
    int _petsWhichBeginActionCount;
    int _toyActionDoneCount;

    /// <summary>
    /// Seat position and facing per pet id; only ids 2, 3 and 4 have entries, which is why Consume
    /// skips every other id before indexing here.
    /// </summary>
    Dictionary<int, Vector3> sitPositions = new Dictionary<int, Vector3>()
    {
        { 2, new Vector3(2.72f, 0f, 1f) },
        { 3, new Vector3(-2.77f, 0f, 3.02f) },
        { 4, new Vector3(1.5f, 0f, 2.8f)}
    };

    Dictionary<int, Vector3> sitRotations = new Dictionary<int, Vector3>()
    {
        { 2, new Vector3(0f, 250f, 0f) },
        { 3, new Vector3(0f, 115f, 0f) },
        { 4, new Vector3(0f, 70f, 0f)}
    };


    public bool IsTeaParty
    {
        get
        {
            return _currentTreat is KettleController;
        }
    }

    public bool IsCookieParty
    {
        get
        {
            return _currentTreat is KitchenStoveController;
        }
    }

    public bool IsJuiceParty
    {
        get
        {
            return _currentTreat is JuicerController;
        }
    }

    public override void TapHandler()
    {
        Debug.Log(transform.name);
        // Taps do nothing until the tea party quest is completed. The same quest gates the pet reminder.
        if (!UserData.Instance.quest.IsCompleted(QuestLibrary.HOUSE_TEAPARTY))
        {
            return;
        }
        TapEventStart();
        InteractWithPet();
    }

    public void InteractWithPetByQuest(QuestLibItem questLib)
    {
        if (_partyInProcess)
        {
            return;
        }

        if (questLib == null)
        {
            return;
        }

        // Quest id 87 selects the kettle, 123 the stove and 129 the juicer; any other id leaves
        // the previously selected treat in place, and InteractWithPet then goes on with it or
        // stops if none was ever set.
        switch (questLib.id)
        {
            case 87:
                _currentTreat = KettleTreat;
                break;

            case 123:
                _currentTreat = CookieTreat;
                break;

            case 129:
                Debug.LogWarning("Juice party");
                _currentTreat = JuicerTreat;
                break;
        }
        // Passing false keeps the treat chosen above instead of letting RandomChoice replace it.
        InteractWithPet(false);
    }

    public void InteractWithPetByTreat(ITeaPartyTreats treat)
    {
        if (_partyInProcess)
        {
            return;
        }

        _currentTreat = treat;
        InteractWithPet(false);
    }

    public override void InteractWithPet()
    {
        // The parameterless entry, used by taps, picks a random available treat.
        InteractWithPet(true);
    }

    public void InteractWithPet(bool needRandomChoice)
    {
        if (_partyInProcess)
        {
            return;
        }

        // Claimed before the treat is chosen so a second call during setup returns early; the
        // null-treat branch below releases it.
        _partyInProcess = true;
        if (needRandomChoice)
        {
            RandomChoice();
        }

        if (_currentTreat == null)
        {
            Debug.LogWarning("currentTreat == null");
            _partyInProcess = false;
            return;
        }

        // The nested callbacks fix the order prepare, then distribute, then Consume; each step
        // starts only when the treat calls back.
        PrepareToDistribute(() =>
        {
            Distribute(() =>
            {
                Consume();
            });
        });

        // The reward check uses this toy's own DecorId, while the message shown uses the treat's
        // DecorId.
        bool hasReward = UserData.Instance.feedTimings.IsDecorReady(DecorId);
        if (hasReward)
        {
            MessagePanelManager.Instance.TryShow(_currentTreat.DecorId);
            HideBubble(true);
        }
    }

    /// <summary>
    /// Picks uniformly among available treats by drawing an index from 0 to count-1 and shifting it
    /// past unavailable slots in kettle, cookie, juicer order. Example: kettle available, cookie
    /// not, juicer available gives a count of 2; a draw of 0 stays 0 (kettle), and a draw of 1 is
    /// bumped to 2 (juicer). With none available, the previous _currentTreat is kept.
    /// </summary>
    void RandomChoice()
    {
        int availableTreats = 0;
        if (KettleTreat.Avaible)
        {
            availableTreats++;
        }
        if (CookieTreat.Avaible)
        {
            availableTreats++;
        }
        if (JuicerTreat.Avaible)
        {
            availableTreats++;
        }

        if (availableTreats == 0)
        {
            return;
        }

        int randomId = Random.Range(0, availableTreats);
        if (!KettleTreat.Avaible)
        {
            randomId++;
        }
        // The randomId >= 1 test leaves a kettle draw of 0 untouched; only indices at or past the
        // cookie slot skip it.
        if (!CookieTreat.Avaible && randomId >= 1)
        {
            randomId++;
        }
        switch (randomId)
        {
            case 0:
                _currentTreat = KettleTreat;
                break;

            case 1:
                _currentTreat = CookieTreat;
                break;

            case 2:
                _currentTreat = JuicerTreat;
                break;
        }
    }

    void PrepareToDistribute(Action onEnd)
    {
        _currentTreat.PrepareToDistribute(onEnd);
    }

    void Distribute(Action onEnd)
    {
        _currentTreat.Distribute(onEnd);
    }

    /// <summary>
    /// Runs after distribution: it stops other toys on the pets, updates reward messaging, then
    /// seats each eligible pet and starts its action. Resetting the seated counter first makes
    /// OnToyActionDone compare against this party only.
    /// </summary>
    void Consume()
    {
        _petsWhichBeginActionCount = 0;
        if (IgnoreTap || PetController == null)
        {
            EndParty();
            return;
        }

        // If any pet is busy with this decor, a feeder, bath, umbrella, train or another tea
        // party, the whole party is abandoned at that pet; pets earlier in the loop have already
        // had their toys stopped.
        foreach (var petController in PetControllers)
        {
            //стопим другие игрушки у питомцев,
            if (petController.currentToy != null)
            {
                if (petController.currentToy.DecorId == DecorId)
                {
                    EndParty();
                    return;
                }
                if (petController.currentToy is FeederController)
                {
                    EndParty();
                    return;
                }
                if (petController.currentToy is BathController)
                {
                    EndParty();
                    return;
                }
                if (petController.currentToy is UmbrellaController)
                {
                    EndParty();
                    return;
                }
                if (petController.currentToy is TrainController)
                {
                    EndParty();
                    return;
                }
                if (petController.currentToy is TeaPartyController)
                {
                    EndParty();
                    return;
                }
                // Any other toy is ended, and the pet is deactivated and reactivated to clear its
                // current action before joining.
                petController.currentToy.EndAnimation();
                petController.Deactivate();
                petController.DeactivateAction();
                petController.Activate();
            }
            petController.StopInteraction();
        }
        bool hasReward = UserData.Instance.feedTimings.IsDecorReady(DecorId);
        if (hasReward)
        {
            MessagePanelManager.Instance.TryShow(_currentTreat.DecorId);
            HideBubble(true);
        }
        else if (FeedBubbleController.ReminderToy != null)
        {
            // With no reward pending, the reminder toy's bubble is shown only when this toy has no
            // bubble of its own.
            if (_feedBubble == null)
            {
                FeedBubbleController.ReminderToy.ShowBubble();
            }
            MessagePanelManager.Instance.Hide();
        }

        ActionDoing = true;

        foreach (var petController in PetControllers)
        {
            petController.InteractionWithDecorsStart();
            petController.currentToy = this;
        }
        CallOnToyInerationBeginFromChild(this);
        // Only enabled pets that are active in the hierarchy are seated and counted; each counted
        // pet reports back once through its action callback, which is what lets the party end.
        foreach (var petId in UserData.Instance.pets.GetAllEnabled())
        {
            if (petId != 2 && petId != 3 && petId != 4) continue;

            var pet = Pets.transform.Find("pet_" + petId);
            if (pet != null && pet.gameObject.activeInHierarchy)
            {
                var petController = pet.GetComponent<PetController>();
                petController.currentToy = this;
                _petsWhichBeginActionCount++;

                // Earlier tweens are killed so the shrink does not compete with another scale
                // tween. While the pet is at scale 0, it is reparented, moved to its seat and
                // turned instantly with a zero-duration rotate.
                petController.transform.DOKill();
                petController.transform.DOScale(0, 0.15f).OnComplete(() =>
                {
                    pet.SetParent(Pets);
                    petController.Deactivate();
                    petController.transform.position = sitPositions[petId];
                    petController.transform.DOKill();
                    petController.transform.DOLocalRotate(sitRotations[petId], 0);

                    // The completion callback frees the pet and counts toward ending the party.
                    petController.DoActionWithObject(DecorId, () =>
                    {
                        petController.currentToy = null;
                        petController.Activate();
                        OnToyActionDone();
                    });

                    // The treat part is handed to the pet only after it has grown back to full
                    // size.
                    petController.transform.DOScale(1, 0.2f).OnComplete(() =>
                    {
                        _currentTreat.MoveTreatPartToPet(petController);
                    });
                });
            }
        }
        // No pet was seated, so no action callback will arrive; ending now releases
        // _partyInProcess.
        if (_petsWhichBeginActionCount == 0)
        {
            EndParty();
        }

        IgnoreTap = false;
    }

    public void MoveTreatPartToTable(int petId)
    {
        _currentTreat.MoveTreatPartToTable(petId);
    }

    public override bool CanShowPetReminder()
    {
        return UserData.Instance.quest.IsCompleted(QuestLibrary.HOUSE_TEAPARTY);
    }

    /// <summary>
    /// Lets the treat reset itself, then frees the controller for the next party.
    /// </summary>
    void EndParty()
    {
        _currentTreat.EndParty();
        _partyInProcess = false;
    }

    /// <summary>
    /// Counts finished pets; when the count reaches the number seated (for example, the third
    /// callback with three pets), it resets to 0 and ends the party.
    /// </summary>
    protected override void OnToyActionDone()
    {
        base.OnToyActionDone();
        _toyActionDoneCount++;
        if (_toyActionDoneCount >= _petsWhichBeginActionCount)
        {
            _toyActionDoneCount = 0;
            EndParty();
        }
    }
}
