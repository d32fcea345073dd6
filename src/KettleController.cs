/*
 * Drives the tea-party pouring sequence and moves per-pet copies of the teacups between the table
 * and each pet. Scene transforms are looked up lazily under the "Decor" object and cached in
 * fields. A tap, once quest 87 is complete, passes this object to the TeaPartyController through
 * InteractWithPetByTreat. Distribute chains tweens that carry the Treat transform over each
 * eligible pet's cup and back, with particles at every pour. MoveTreatPartToPet and
 * MoveTreatPartToTable each stop any movement coroutine already running for that pet before
 * starting a new one, so each pet has at most one. EndParty restores the cups, destroys the copies
 * and stops the tracked coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class KettleController : DecorController, ITeaPartyTreats
{
    private Transform _cups;

    /// <summary>
    /// True once the cup group is found under Decor; while it is missing, every read searches
    /// again.
    /// </summary>
    public bool Avaible
    {
        get
        {
            // Unity's bool operator treats both null and destroyed objects as false, so a
            // destroyed cached transform is looked up again.
            if (!_cups)
            {
                _cups = Decor.Find("decor_280/decor");
            }

            return _cups ? true : false;
        }
    }

    private TeaPartyController _table;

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

    private Transform _treat;

    private Transform Treat
    {
        get
        {
            if (!_treat)
            {
                _treat = Decor.Find("decor_154/decor");
            }

            return _treat;
        }
    }

    private Transform _decor;

    private Transform Decor
    {
        get
        {
            if (!_decor)
            {
                // GameObject.Find only sees active objects; if none is named "Decor", reading
                // .transform throws a NullReferenceException.
                _decor = GameObject.Find("Decor").transform;
            }

            return _decor;
        }
    }

    private Transform _forCat;

    public Transform ForCat
    {
        get
        {
            if (!_forCat)
            {
                _forCat = Decor.Find("decor_280/decor/cupCat");
            }

            return _forCat;
        }
    }

    private Transform _forDog;

    public Transform ForDog
    {
        get
        {
            if (!_forDog)
            {
                _forDog = Decor.Find("decor_280/decor/cupDog");
            }

            return _forDog;
        }
    }

    private Transform _forRabbit;

    public Transform ForRabbit
    {
        get
        {
            if (!_forRabbit)
            {
                _forRabbit = Decor.Find("decor_280/decor/cupRabbit");
            }

            return _forRabbit;
        }
    }

    /// <summary>
    /// Only ids 2, 3 and 4 map to a cup; any other id gives null, which ResetForPet and
    /// CopyTreatPart check for.
    /// </summary>
    public Transform ForPet(int petId)
    {
        switch (petId)
        {
            case 2: return ForCat;
            case 3: return ForDog;
            case 4: return ForRabbit;
        }

        return null;
    }

    public override void TapHandler()
    {
        // Taps are ignored until quest 87 is complete.
        if (!UserData.Instance.quest.IsCompleted(87))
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
    /// Holds at most one copy per pet id; CopyTreatPart returns null instead of adding a second.
    /// </summary>
    private Dictionary<int, Transform> copiesForPets = new Dictionary<int, Transform>();
    private Dictionary<int, Coroutine> _treatPartsToPetCoroutines = new Dictionary<int, Coroutine>();
    private Dictionary<int, Coroutine> _treatPartsToTableCoroutines = new Dictionary<int, Coroutine>();
    /// <summary>
    /// Local tilt of 30 degrees around z, used as the pouring pose in Distribute.
    /// </summary>
    private Vector3 _pourRotation = new Vector3(0, 0, 30);

    public void ResetForPet(int petId)
    {
        if (ForPet(petId) == null)
        {
            return;
        }

        ForPet(petId).gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns null both when no entry exists and when the stored copy has been destroyed.
    /// </summary>
    public Transform GetCopyTreatPart(int petId)
    {
        if (copiesForPets.ContainsKey(petId) && copiesForPets[petId] != null)
        {
            return copiesForPets[petId];
        }

        return null;
    }

    public bool RemoveCopyTreatPart(int petId)
    {
        if (copiesForPets.ContainsKey(petId) && copiesForPets[petId] != null)
        {
            Transform copyTreatPart = copiesForPets[petId];
            copiesForPets.Remove(petId);
            Destroy(copyTreatPart.gameObject);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clones the pet's cup into the same parent, so the copy starts at the cup's local position
    /// and scale.
    /// </summary>
    public Transform CopyTreatPart(int petId)
    {
        if (!copiesForPets.ContainsKey(petId) && ForPet(petId) != null)
        {
            Transform copyTreatPart = Instantiate(ForPet(petId), ForPet(petId).parent);
            copiesForPets.Add(petId, copyTreatPart);
            return copyTreatPart;
        }

        return null;
    }

    /// <summary>
    /// Removing the entry lets the following Dictionary.Add succeed; Add throws on a duplicate key.
    /// </summary>
    public void StopTreatPartMovingToPet(int petId)
    {
        if (_treatPartsToPetCoroutines.ContainsKey(petId))
        {
            StopCoroutine(_treatPartsToPetCoroutines[petId]);
            _treatPartsToPetCoroutines.Remove(petId);
        }
    }

    public void StopTreatPartMovingToTable(int petId)
    {
        if (_treatPartsToTableCoroutines.ContainsKey(petId))
        {
            StopCoroutine(_treatPartsToTableCoroutines[petId]);
            _treatPartsToTableCoroutines.Remove(petId);
        }
    }

    /// <summary>
    /// Stopping both kinds of movement first ensures the key is absent from both dictionaries and
    /// that the two movements never run at once.
    /// </summary>
    public void MoveTreatPartToTable(int petId)
    {
        StopTreatPartMovingToPet(petId);
        StopTreatPartMovingToTable(petId);
        _treatPartsToTableCoroutines.Add(petId, StartCoroutine(MoveTreatPartToTableEnumerator(petId)));
    }

    /// <summary>
    /// With no copy in flight, the original cup is simply shown. Otherwise the copy tweens back to
    /// the cup's scale and rotation over 0.5 s while moving at 10 units per second. At 60 fps a
    /// step is about 10 × 0.0167 ≈ 0.17 units. Once within 0.01 of the cup, the original is shown
    /// and the copy is destroyed.
    /// </summary>
    private IEnumerator MoveTreatPartToTableEnumerator(int petId)
    {
        Transform copyTreatPart = GetCopyTreatPart(petId);
        Transform destination = ForPet(petId);

        if (copyTreatPart == null)
        {
            ForPet(petId).gameObject.SetActive(true);
            yield break;
        }

        copyTreatPart.DOScale(ForPet(petId).localScale, 0.5f);
        copyTreatPart.DORotate(ForPet(petId).rotation.eulerAngles, 0.5f);

        while (true)
        {
            yield return new WaitForSeconds(0.02f);
            copyTreatPart.position = Vector3.MoveTowards(copyTreatPart.position, destination.position, 10 * Time.deltaTime);
            if (Vector3.Distance(copyTreatPart.position, destination.position) < 0.01f)
            {
                ForPet(petId).gameObject.SetActive(true);
                RemoveCopyTreatPart(petId);

                yield break;
            }
        }
    }

    public void MoveTreatPartToPet(PetController pet)
    {
        StopTreatPartMovingToPet(pet.PetId);
        StopTreatPartMovingToTable(pet.PetId);
        _treatPartsToPetCoroutines.Add(pet.PetId, StartCoroutine(MoveTreatPartToPetEnumerator(pet.PetId, pet.Cup)));
    }

    /// <summary>
    /// Reuses a copy still returning to the table; otherwise it clones the cup. It hides the
    /// original, waits 1.25 s, shrinks the copy to 0.72 and chases petCup at 12 units per second.
    /// The loop never exits, so the copy keeps following the cup until a Stop call or EndParty ends
    /// it.
    /// </summary>
    private IEnumerator MoveTreatPartToPetEnumerator(int petId, Transform petCup)
    {
        Transform copyTreatPart = GetCopyTreatPart(petId);
        if (copyTreatPart == null)
        {
            copyTreatPart = CopyTreatPart(petId);
        }
        ForPet(petId).gameObject.SetActive(false);

        yield return new WaitForSeconds(1.25f);

        copyTreatPart.DOScale(0.72f, 1);

        while (true)
        {
            yield return new WaitForSeconds(0.02f);
            copyTreatPart.position = Vector3.MoveTowards(copyTreatPart.position, petCup.position, 12 * Time.deltaTime);
            // Near the cup, the copy takes the cup's rotation on every tick.
            if (Vector3.Distance(copyTreatPart.position, petCup.position) < 0.25f)
            {
                copyTreatPart.eulerAngles = petCup.eulerAngles;
            }
        }
    }

    private Vector3 _defaultPosition;
    private Vector3 _defaultRotation;
    /// <summary>
    /// Added to each cup position to get the pour point. For example, a cup at (2, 0, 0) gives
    /// (1.2, 1.5, 0).
    /// </summary>
    private Vector3 _offset = new Vector3(-0.8f, 1.5f, 0f);

    /// <summary>
    /// Records the Treat's local pose so that Distribute can return it there.
    /// </summary>
    void SetDefault()
    {
        _defaultPosition = Treat.localPosition;
        _defaultRotation = Treat.localRotation.eulerAngles;
    }

    /// <summary>
    /// Has nothing to prepare, so onEnd runs at once and synchronously.
    /// </summary>
    public void PrepareToDistribute(Action onEnd)
    {
        if (onEnd != null)
        {
            onEnd();
        }
    }

    /// <summary>
    /// Only pets 2 to 4 whose "pet_&lt;id&gt;" child under Table.Pets is active get a pour. The
    /// first pour jumps over 2 s and later ones move over 0.75 s. Each then tilts for 1 s and
    /// returns after a 0.5 s delay plus 1 s. With two pets, the total is 4.5 + 3.25 + 1.5 = 9.25 s.
    /// With none, only the 1.5 s return plays.
    /// </summary>
    public void Distribute(Action onEnd)
    {
        SetDefault();
        Sequence seq = DOTween.Sequence();

        int pcounter = 0;
        foreach (int petId in UserData.Instance.pets.GetAllEnabled())
        {
            if (petId != 2 && petId != 3 && petId != 4)
            {
                continue;
            }
            Transform kitchenStove = Table.Pets.transform.Find("pet_" + petId);
            if (kitchenStove == null || !kitchenStove.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (pcounter == 0)
            {
                seq.Append(Treat.DOJump(ForPet(petId).position + _offset, 1.5f, 0, 2f).SetEase(Ease.InOutCubic, 5f));
            }
            else
            {
                seq.Append(Treat.DOMove(ForPet(petId).position + _offset, 0.75f).SetEase(Ease.InOutCubic, 5f));
            }
            seq.Append(Treat.DOLocalRotate(_pourRotation, 1f).SetEase(Ease.InOutBack, 3f).OnComplete(() => ParticleEffect()));
            seq.Append(Treat.DOLocalRotate(_defaultRotation, 1f).SetDelay(0.5f).SetEase(Ease.InOutBack, 3f));
            pcounter++;
        }
        // Uses a local move because _defaultPosition was stored in local space, while the pours
        // use world positions.
        seq.Append(Treat.DOLocalMove(_defaultPosition, 1.5f).SetEase(Ease.InOutCubic, 5f));

        seq.OnComplete(() =>
        {
            if (onEnd != null)
            {
                onEnd();
            }
        });
    }


    void ParticleEffect()
    {
        // Includes inactive children. If the system is already active, Play restarts it before it
        // is activated.
        ParticleSystem ps = transform.GetComponentInChildren<ParticleSystem>(true);
        GameObject psObj = ps.gameObject;
        if (psObj.activeSelf)
        {
            ps.Play();
        }
        ps.gameObject.SetActive(true);

        // Runs on the MainBehavior singleton, so the scheduled stop does not depend on this
        // component's coroutines.
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(EndParticles(ps));
    }

    IEnumerator EndParticles(ParticleSystem ps)
    {
        yield return new WaitForSeconds(0.5f);
        // Guards against the particle system having been destroyed during the wait.
        if (ps != null)
        {
            ps.Stop();
        }
    }

    /// <summary>
    /// Ids that match the PetLibrary constants get their cups shown again. Copies are removed for
    /// every enabled pet, then every tracked coroutine is stopped. The dictionary entries remain,
    /// and later Stop calls remove them.
    /// </summary>
    public void EndParty()
    {
        foreach (int petId in UserData.Instance.pets.GetAllEnabled())
        {
            if (petId == PetLibrary.CAT || petId == PetLibrary.DOG || petId == PetLibrary.RABBIT)
            {
                ResetForPet(petId);
            }
            RemoveCopyTreatPart(petId);
        }

        foreach (var item in _treatPartsToPetCoroutines)
        {
            if (item.Value != null)
            {
                StopCoroutine(item.Value);
            }
        }

        foreach (var item in _treatPartsToTableCoroutines)
        {
            if (item.Value != null)
            {
                StopCoroutine(item.Value);
            }
        }
    }
}
