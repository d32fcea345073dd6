/*
 * Runs the cookie part of the tea party: a stove animation, a plate swap from empty to full, and
 * cookie copies that fly to each pet and fade back. Every pet id shares the single cookie
 * transform from ForPet, while the copies are tracked per pet. PrepareToDistribute plays the stove
 * animator and reports completion after a fixed 5 s. Distribute then fills the plate and shrinks
 * the table kettle's cups, calling onEnd after the last shrink. Movements follow the same per-pet
 * coroutine bookkeeping as the kettle, but the return to the table is a fade tween that the
 * coroutine does not own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class KitchenStoveController : DecorController, ITeaPartyTreats
{
    /// <summary>
    /// True when the stove transform can be found under Decor.
    /// </summary>
    public bool Avaible
    {
        get { return Treat ? true : false; }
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

    private Transform _decor;

    private Transform Decor
    {
        get
        {
            if (!_decor)
            {
                _decor = GameObject.Find("Decor").transform;
            }

            return _decor;
        }
    }

    private Transform _emptyPlate;

    private Transform EmptyPlate
    {
        get
        {
            if (!_emptyPlate)
            {
                _emptyPlate = Decor.Find("decor_161/decor/161_03");
            }

            return _emptyPlate;
        }
    }

    private Transform _fullPlate;

    private Transform FullPlate
    {
        get
        {
            if (!_fullPlate)
            {
                _fullPlate = Decor.Find("decor_161/decor/161_04");
            }

            return _fullPlate;
        }
    }

    private Transform _forPet;

    /// <summary>
    /// petId is ignored; all pets share one cookie transform.
    /// </summary>
    public Transform ForPet(int petId)
    {
        if (!_forPet)
        {
            _forPet = Decor.Find("decor_161/decor/cookie");
        }
        return _forPet;
    }

    private Transform _treat;

    private Transform Treat
    {
        get
        {
            if (!_treat)
            {
                _treat = Decor.Find("decor_160/decor");
            }

            return _treat;
        }
    }

    private Animator _stoveAnimator;

    /// <summary>
    /// Searched among Treat's children. When none exists, it warns on every read and returns null,
    /// so Play would then throw.
    /// </summary>
    private Animator StoveAnimator
    {
        get
        {
            if (!_stoveAnimator)
            {
                _stoveAnimator = Treat.GetComponentInChildren<Animator>();
            }
            if (!_stoveAnimator)
            {
                Debug.LogWarning("animator null!");
            }
            return _stoveAnimator;
        }
    }

    public override void TapHandler()
    {
        // Taps are ignored until quest 123 is complete.
        if (!UserData.Instance.quest.IsCompleted(123))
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

    private Dictionary<int, Transform> copiesForPets = new Dictionary<int, Transform>();
    private Dictionary<int, Coroutine> _treatPartsToPetCoroutines = new Dictionary<int, Coroutine>();
    private Dictionary<int, Coroutine> _treatPartsToTableCoroutines = new Dictionary<int, Coroutine>();

    public void ResetForPet(int petId)
    {
        if (ForPet(petId) == null)
        {
            return;
        }

        ForPet(petId).gameObject.SetActive(true);
        // Regrows the kettle cup that Distribute shrank to zero.
        Table.KettleTreat.ForPet(petId).DOScale(1, 0.5f);
    }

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

    public Transform CopyTreatPart(int petId)
    {
        if (!copiesForPets.ContainsKey(petId) && ForPet(petId) != null)
        {
            Transform copyTreatPart = Instantiate(ForPet(petId), ForPet(petId).parent);
            // Because the cookie is shared, another pet may already have hidden the original. The
            // clone would then start inactive without this line.
            copyTreatPart.gameObject.SetActive(true);
            copiesForPets.Add(petId, copyTreatPart);
            return copyTreatPart;
        }

        return null;
    }

    public void StopTreatPartMovingToPet(int petId)
    {
        if (_treatPartsToPetCoroutines.ContainsKey(petId))
        {
            // Null-checks the stored coroutine before stopping it.
            if (_treatPartsToPetCoroutines[petId] != null)
            {
                StopCoroutine(_treatPartsToPetCoroutines[petId]);
            }
            _treatPartsToPetCoroutines.Remove(petId);
        }
    }

    public void StopTreatPartMovingToTable(int petId)
    {
        if (_treatPartsToTableCoroutines.ContainsKey(petId))
        {
            if (_treatPartsToTableCoroutines[petId] != null)
            {
                StopCoroutine(_treatPartsToTableCoroutines[petId]);
            }
            _treatPartsToTableCoroutines.Remove(petId);
        }
    }

    public void MoveTreatPartToPet(PetController pet)
    {
        StopTreatPartMovingToPet(pet.PetId);
        StopTreatPartMovingToTable(pet.PetId);
        _treatPartsToPetCoroutines.Add(pet.PetId, StartCoroutine(MoveTreatPartToPetEnumerator(pet)));
    }

    private IEnumerator MoveTreatPartToPetEnumerator(PetController pet)
    {
        Transform copyTreatPart = GetCopyTreatPart(pet.PetId);
        if (copyTreatPart != null)
        {
            // Killing the tweens without completing them keeps a pending fade's OnComplete from
            // firing. That callback would regrow the kettle cup, show the cookie and destroy the
            // new copy.
            copyTreatPart.DOKill();
            copyTreatPart.GetComponent<SpriteRenderer>().DOKill();
            RemoveCopyTreatPart(pet.PetId);
        }
        // Always starts from a fresh clone, so a half-faded copy is never reused.
        copyTreatPart = CopyTreatPart(pet.PetId);
        ForPet(pet.PetId).gameObject.SetActive(false);

        yield return new WaitForSeconds(1.25f);
        // The plate swaps to empty only after the 1.25 s pause, when the copy starts moving.
        FullPlate.gameObject.SetActive(false);
        EmptyPlate.gameObject.SetActive(true);

        copyTreatPart.DOScale(0.72f, 1);

        // Follows pet.Cookie at 12 units per second indefinitely, until a Stop call or EndParty
        // ends it.
        while (true)
        {
            yield return new WaitForSeconds(0.02f);
            copyTreatPart.position = Vector3.MoveTowards(copyTreatPart.position, pet.Cookie.position, 12 * Time.deltaTime);
        }
    }

    public void MoveTreatPartToTable(int petId)
    {
        StopTreatPartMovingToPet(petId);
        StopTreatPartMovingToTable(petId);
        _treatPartsToTableCoroutines.Add(petId, StartCoroutine(MoveTreatPartToTableEnumerator(petId)));
    }

    /// <summary>
    /// Without a yield on this path, the coroutine ends at once and leaves the fade tween running
    /// alone. That is why StopTreatPartMovingToTable cannot cancel the fade, while
    /// MoveTreatPartToPetEnumerator kills it.
    /// </summary>
    private IEnumerator MoveTreatPartToTableEnumerator(int petId)
    {
        Transform copyTreatPart = GetCopyTreatPart(petId);
        
        if (copyTreatPart == null)
        {
            ForPet(petId).gameObject.SetActive(true);
            yield break;
        }

        copyTreatPart.DOScale(ForPet(petId).localScale, 0.5f);

        // Over 0.5 s the copy scales to the cookie's size and fades to alpha 0. Only then are the
        // kettle cup and cookie restored and the copy destroyed.
        copyTreatPart.GetComponent<SpriteRenderer>().DOFade(0, 0.5f).OnComplete(() =>
        {
            Table.KettleTreat.ForPet(petId).DOScale(1, 0.5f);
            ForPet(petId).gameObject.SetActive(true);
            RemoveCopyTreatPart(petId);
        });
    }

    public void PrepareToDistribute(Action onEnd)
    {
        StoveAnimator.Play("play");
        // onEnd fires after 5 s whatever the length of the animation.
        StartCoroutine(PrepareToDistributeEnumerator(onEnd));
    }

    private IEnumerator PrepareToDistributeEnumerator(Action onEnd)
    {
        yield return new WaitForSeconds(5);
        if (onEnd != null)
        {
            onEnd();
        }
    }

    public void Distribute(Action onEnd)
    {
        EmptyPlate.gameObject.SetActive(false);
        FullPlate.gameObject.SetActive(true);
        ShowEffect();

        // Counting first tells the completion callbacks how many shrinks to wait for. Both loops
        // assume GetAllEnabled returns the same ids each time.
        int petsCount = 0;
        foreach (int petId in UserData.Instance.pets.GetAllEnabled())
        {
            if (petId != 2 && petId != 3 && petId != 4)
            {
                continue;
            }
            petsCount++;
        }
        int iteration = 0;
        foreach (int petId in UserData.Instance.pets.GetAllEnabled())
        {
            if (petId != 2 && petId != 3 && petId != 4)
            {
                continue;
            }

            // Every callback increments the same captured counter. For example, with enabled ids
            // 2, 4 and 7, petsCount is 2 and onEnd runs after the second shrink. If no id is 2 to
            // 4, no tween starts and onEnd is never called.
            Table.KettleTreat.ForPet(petId).DOScale(0, 0.5f).OnComplete(() => 
            {
                iteration++;
                if (iteration == petsCount)
                {
                    if (onEnd != null)
                    {
                        onEnd();
                    }
                }
            });
        }
    }

    private void ShowEffect()
    {
        AudioManager.Instance.PlaySound("plate", false, 0.05f);
        // Loads the prefab from Resources, centers an instance on FullPlate and destroys it after
        // 2 s.
        GameObject effect = Resources.Load<GameObject>("Location/buy_effect_2");
        GameObject effInstance = Instantiate(effect, FullPlate);
        effInstance.transform.localPosition = Vector3.zero;
        StartCoroutine(DestroyEffect(effInstance));
    }

    private IEnumerator DestroyEffect(GameObject effect)
    {
        yield return new WaitForSeconds(2);
        Destroy(effect);
    }

    /// <summary>
    /// Matches the kettle's cleanup, except that ResetForPet here also regrows the kettle cups.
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
