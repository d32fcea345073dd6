/*
 * Runs the juicer decor of the tea party. Once quest 129 is completed, a tap passes the juicer to
 * TeaPartyController.InteractWithPetByTreat. PrepareToDistribute plays the squeeze, and Distribute
 * grows a glass for each enabled pet 2, 3 or 4 while shrinking that pet's kettle cup. Each pet
 * drinks from a clone of its glass. A per-pet coroutine makes the clone follow the pet's cup, and
 * MoveTreatPartToTable sends it back, shows the real glass again and destroys the clone. Three
 * dictionaries keyed by pet id hold the clones and the two kinds of moving coroutine. EndParty
 * stops every coroutine and resets the glasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The juicer of the tea party (quest 129). It squeezes the juice, fills a glass for each of the
/// pets 2, 3 and 4 (the glasses under its model: glassCat, glassDog, glassRabbit) and each pet
/// drinks from the copy of its glass.
/// </summary>
public class JuicerController : DecorController, ITeaPartyTreats
{
    /// <summary>
    /// Quest id that must be completed before taps on the juicer do anything.
    /// </summary>
    private const int JUICE_QUEST = 129;
    /// <summary>
    /// Seconds between the start of the squeeze and PrepareToDistribute's callback, whatever the
    /// clip's length.
    /// </summary>
    private const float PREPARE_TIME = 3f;
    /// <summary>
    /// Length of every glass and cup scale or move tween, and the wait before Distribute's callback
    /// and before a returning clone is removed.
    /// </summary>
    private const float GLASS_TIME = 0.5f;

    /// <summary>
    /// Uses activeInHierarchy, so an inactive holder or parent also makes the juicer unavailable,
    /// not only a missing model.
    /// </summary>
    public bool Avaible
    {
        // Available only while the juicer's model is in the location.
        get
        {
            Transform model = transform.Find("decor");
            return model != null && model.gameObject.activeInHierarchy;
        }
    }

    private TeaPartyController _table;

    /// <summary>
    /// The `!_table` check uses Unity's null test, so a destroyed table is searched for again on
    /// the next read.
    /// </summary>
    private TeaPartyController Table
    {
        get
        {
            if (!_table)
            {
                _table = FindObjectOfType<TeaPartyController>();
            }

            return _table;
        }
    }

    /// <summary>
    /// Pet ids 2, 3 and 4 map to the cat, dog and rabbit glasses; any other id gets null.
    /// </summary>
    public Transform ForPet(int petId)
    {
        // The glasses are children of the model child "decor", so while no model is loaded every
        // pet gets null.
        switch (petId)
        {
            case 2: return transform.Find("decor/glassCat");
            case 3: return transform.Find("decor/glassDog");
            case 4: return transform.Find("decor/glassRabbit");
        }

        return null;
    }

    public override void TapHandler()
    {
        // Taps are ignored until the juice quest is completed.
        if (!UserData.Instance.quest.IsCompleted(JUICE_QUEST))
        {
            return;
        }

        base.TapHandler();
    }

    protected override void TapEventStart()
    {
        base.TapEventStart();
        Table.InteractWithPetByTreat(this);
    }

    /// <summary>
    /// One clone of the glass per pet id. An entry can outlive its object, which is why
    /// GetCopyTreatPart also checks for null.
    /// </summary>
    private Dictionary<int, Transform> copiesForPets = new Dictionary<int, Transform>();
    private Dictionary<int, Coroutine> _treatPartsToPetCoroutines = new Dictionary<int, Coroutine>();
    private Dictionary<int, Coroutine> _treatPartsToTableCoroutines = new Dictionary<int, Coroutine>();

    public void ResetForPet(int petId)
    {
        // Unknown pet ids return here, so neither the glass nor the kettle cup changes.
        Transform glass = ForPet(petId);
        if (glass == null)
        {
            return;
        }

        glass.gameObject.SetActive(true);
        // The kettle cup shrunk by Distribute grows back.
        Transform cup = KettleCup(petId);
        if (cup != null)
        {
            // Scales back to 1 on every axis, undoing Distribute's shrink to 0.
            cup.DOScale(1, GLASS_TIME);
        }
    }

    public Transform GetCopyTreatPart(int petId)
    {
        if (copiesForPets.ContainsKey(petId) && copiesForPets[petId] != null)
        {
            return copiesForPets[petId];
        }

        return null;
    }

    /// <summary>
    /// Returns true only when a live clone was destroyed. The entry is removed in both cases, so
    /// CopyTreatPart can make a fresh clone later.
    /// </summary>
    public bool RemoveCopyTreatPart(int petId)
    {
        if (copiesForPets.ContainsKey(petId) && copiesForPets[petId] != null)
        {
            Transform copyTreatPart = copiesForPets[petId];
            copiesForPets.Remove(petId);
            Destroy(copyTreatPart.gameObject);
            return true;
        }

        copiesForPets.Remove(petId);
        return false;
    }

    public Transform CopyTreatPart(int petId)
    {
        Transform glass = ForPet(petId);
        // A clone is made only when the pet has no entry at all, not even a dead one. Otherwise
        // null comes back and callers fall back to GetCopyTreatPart.
        if (!copiesForPets.ContainsKey(petId) && glass != null)
        {
            // The clone shares the glass's parent, so it starts at the glass's place and scale.
            Transform copyTreatPart = Instantiate(glass, glass.parent);
            copyTreatPart.gameObject.SetActive(true);
            copiesForPets.Add(petId, copyTreatPart);
            return copyTreatPart;
        }

        return null;
    }

    public void StopTreatPartMovingToPet(int petId)
    {
        StopMoving(_treatPartsToPetCoroutines, petId);
    }

    public void StopTreatPartMovingToTable(int petId)
    {
        StopMoving(_treatPartsToTableCoroutines, petId);
    }

    private void StopMoving(Dictionary<int, Coroutine> coroutines, int petId)
    {
        // The entry is removed even when its coroutine is null, so the Add in the Move methods
        // never meets an existing key.
        if (coroutines.ContainsKey(petId))
        {
            if (coroutines[petId] != null)
            {
                StopCoroutine(coroutines[petId]);
            }
            coroutines.Remove(petId);
        }
    }

    public void MoveTreatPartToPet(PetController pet)
    {
        // Both kinds are stopped first because Dictionary.Add throws on a key already present, and
        // at most one move per pet may run.
        StopTreatPartMovingToPet(pet.PetId);
        StopTreatPartMovingToTable(pet.PetId);
        _treatPartsToPetCoroutines.Add(pet.PetId, StartCoroutine(MoveTreatPartToPetEnumerator(pet.PetId, pet.Cup)));
    }

    private IEnumerator MoveTreatPartToPetEnumerator(int petId, Transform petCup)
    {
        // On a repeated move the clone already exists, CopyTreatPart returns null, and the
        // existing clone is reused.
        Transform copyTreatPart = CopyTreatPart(petId);
        if (copyTreatPart == null)
        {
            copyTreatPart = GetCopyTreatPart(petId);
        }
        Transform glass = ForPet(petId);
        if (glass != null)
        {
            // The real glass is hidden while its clone travels. ResetForPet shows it again.
            glass.gameObject.SetActive(false);
        }
        if (copyTreatPart == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(1.25f);

        // Shrinks the clone to 0.72 over one second while it starts moving.
        copyTreatPart.DOScale(0.72f, 1);

        // The copy follows the pet's cup until StopTreatPartMovingToPet, MoveTreatPartToTable or
        // EndParty stops this coroutine.
        while (true)
        {
            yield return new WaitForSeconds(0.02f);
            if (copyTreatPart == null || petCup == null)
            {
                yield break;
            }
            // Each step moves 12 × Time.deltaTime units toward the cup. Within 0.25 units the
            // clone also takes the cup's rotation, so it sits in the paw.
            copyTreatPart.position = Vector3.MoveTowards(copyTreatPart.position, petCup.position, 12 * Time.deltaTime);
            if (Vector3.Distance(copyTreatPart.position, petCup.position) < 0.25f)
            {
                copyTreatPart.eulerAngles = petCup.eulerAngles;
            }
        }
    }

    public void MoveTreatPartToTable(int petId)
    {
        StopTreatPartMovingToPet(petId);
        StopTreatPartMovingToTable(petId);
        // Same stop-then-add rule as MoveTreatPartToPet.
        _treatPartsToTableCoroutines.Add(petId, StartCoroutine(MoveTreatPartToTableEnumerator(petId)));
    }

    private IEnumerator MoveTreatPartToTableEnumerator(int petId)
    {
        Transform copyTreatPart = GetCopyTreatPart(petId);
        Transform glass = ForPet(petId);

        // Without a copy the glass is shown at once.
        if (copyTreatPart == null)
        {
            if (glass != null)
            {
                glass.gameObject.SetActive(true);
            }
            yield break;
        }

        if (glass != null)
        {
            // Position is tweened in world space to the glass, and scale to the glass's local
            // scale. The two match because the clone shares the glass's parent.
            copyTreatPart.DOMove(glass.position, GLASS_TIME);
            copyTreatPart.DOScale(glass.localScale, GLASS_TIME);
        }
        yield return new WaitForSeconds(GLASS_TIME);

        // The real glass is shown and the kettle cup regrown before the clone is destroyed, so
        // nothing vanishes for a frame.
        ResetForPet(petId);
        RemoveCopyTreatPart(petId);
    }

    public void PrepareToDistribute(Action onEnd)
    {
        Animator juicerAnimator = GetComponentInChildren<Animator>();
        if (juicerAnimator != null && juicerAnimator.isActiveAndEnabled)
        {
            // Play is skipped when the animator's object is inactive or the component is disabled.
            juicerAnimator.Play("play");
        }
        AudioManager.Instance.PlaySound("juicer", false);
        StartCoroutine(WaitEnumerator(PREPARE_TIME, onEnd));
    }

    /// <summary>
    /// A full glass stands before each pet that takes part, and the kettle cups give way to them.
    /// </summary>
    public void Distribute(Action onEnd)
    {
        foreach (int petId in UserData.Instance.pets.GetAllEnabled())
        {
            // Only pets 2, 3 and 4 have glasses and kettle cups.
            if (petId != 2 && petId != 3 && petId != 4)
            {
                continue;
            }

            Transform glass = ForPet(petId);
            if (glass != null)
            {
                glass.gameObject.SetActive(true);
                // The glass starts at zero scale so it grows from nothing over GLASS_TIME.
                glass.localScale = Vector3.zero;
                glass.DOScale(1f, GLASS_TIME);
            }
            Transform cup = KettleCup(petId);
            if (cup != null)
            {
                cup.DOScale(0, GLASS_TIME);
            }
        }

        StartCoroutine(WaitEnumerator(GLASS_TIME, onEnd));
    }

    private Transform KettleCup(int petId)
    {
        // Null when there is no table or the table has no kettle, so callers just skip the cup.
        if (Table == null || Table.KettleTreat == null)
        {
            return null;
        }
        return Table.KettleTreat.ForPet(petId);
    }

    private IEnumerator WaitEnumerator(float time, Action onEnd)
    {
        yield return new WaitForSeconds(time);
        if (onEnd != null)
        {
            onEnd();
        }
    }

    public void EndParty()
    {
        // Stops every pending move of both kinds before the glasses are reset, so no coroutine
        // moves a clone after it is destroyed.
        foreach (var item in _treatPartsToPetCoroutines)
        {
            if (item.Value != null)
            {
                StopCoroutine(item.Value);
            }
        }
        _treatPartsToPetCoroutines.Clear();

        foreach (var item in _treatPartsToTableCoroutines)
        {
            if (item.Value != null)
            {
                StopCoroutine(item.Value);
            }
        }
        _treatPartsToTableCoroutines.Clear();

        foreach (int petId in UserData.Instance.pets.GetAllEnabled())
        {
            // Glasses exist only for these three pets. Clones are removed for every enabled pet.
            if (petId == PetLibrary.CAT || petId == PetLibrary.DOG || petId == PetLibrary.RABBIT)
            {
                ResetForPet(petId);
            }
            RemoveCopyTreatPart(petId);
        }
    }
}
