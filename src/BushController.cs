/*
 * A decoration that spawns one _bfPrefab instance at local offset _pos when tapped and destroys
 * that instance ten seconds later. It can also attach a watering-can helper over itself. Activate
 * runs the same tap handling through TapHandler.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BushController : DecorController
{

    [SerializeField] private GameObject _bfPrefab;
    [SerializeField] private Vector3 _pos;
    private GameObject _bf;

    [Header("WateringCan")] [SerializeField]
    protected GameObject wateringCanPrefab;
    protected LittleThingsController wateringCan;

    public override void TapHandler()
    {
        base.TapHandler();
    }

    protected override void TapEventStart()
    {
        base.TapEventStart();
        // This guard keeps a single instance alive. After Destroy runs, Unity's null check lets
        // the next tap spawn a new one.
        if (_bf != null) return;
        _bf = Instantiate(_bfPrefab, transform);
        _bf.transform.localPosition = _pos;
        StartCoroutine(OnAnimEnd());
    }

    private IEnumerator OnAnimEnd()
    {
        yield return new WaitForSeconds(10f);
        Destroy(_bf);
    }

    public void ShowWateringCan(int repeatCount = 1)
    {
        if (QuestEffects.IsWateringCanDecor(DecorId)) return;
        var objectSprites = GetComponentsInChildren<SpriteRenderer>();
        if (objectSprites != null && objectSprites.Length > 0)
        {
            wateringCan = Instantiate(wateringCanPrefab).GetComponent<LittleThingsController>();
            // The position takes x and y from this object and z from the first child sprite.
            // Without any child sprite, no can is created.
            var pos = new Vector3(transform.position.x, transform.position.y, objectSprites[0].transform.position.z);
            wateringCan.Show(transform, pos);
        }
    }

    public override void Activate()
    {
        base.Activate();
        TapHandler();
    }
}
