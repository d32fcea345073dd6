/*
 * Shows a bailer brick as an instantiated "Bailer" prefab whose sprite depends on the brick's
 * colour. Load builds the object and OnColorChanged swaps its sprite. On a forced blow the view is
 * removed at once. Otherwise a random delay of up to 0.2 s passes, then a condition bubble is
 * created at the object's position, the view is removed and the object destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class BailerBrickViewState : BaseBrickViewState
{
    private int ColorId;

    public override void Load(BrickData brick, BrickView view)
    {
        base.Load(brick, view);

        // The colour is captured here and refreshed on colour change. The sprite path is built from it, e.g. colour 3 loads
        // "Pictures/Flower/bailer_3".
        ColorId = _brick.color.id;
        AddIdleState(view);
    }

    private void AddIdleState(BrickView view)
    {
        _anim = CreateBrickIdleState();
        _anim.transform.SetParent(view.brickLayer.transform, false);
    }

    private void CommitBrickColor(GameObject target)
    {
        target.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Pictures/Flower/bailer_" + ColorId);
    }

    public GameObject CreateBrickIdleState()
    {
        var obj = Resources.Load<GameObject>("Bailer");
        var brickIdle = GameObject.Instantiate(obj);
        brickIdle.transform.localPosition = Vector3.zero;
        CommitBrickColor(brickIdle);
        return brickIdle;
    }

    public override void OnBrickBlow(bool isForcedSimple)
    {
        // The simple state stops holding this view state as its listener, and _brick is dropped
        // before any delay.
        var simpleState = _brick.State as SimpleBrickState;
        if (simpleState != null)
        {
            simpleState.listener = null;
        }
        _brick = null;
        
        // The object is not destroyed here: RemoveBrickView clears this state, and Clear destroys
        // _anim.
        if (isForcedSimple)
        {
            // Форсируем очистку
            if (_view != null)
            {
                _view.fieldView.RemoveBrickView(_view);
            }
            return;
        }
        MainBehavior.Instance.StartCoroutine(OnBlow());
    }

    public override void DespawnStateObject()
    {
        base.DespawnStateObject();
        _view.SetDefaultState();
    }

    IEnumerator OnBlow()
    {
        // A different delay per brick means bailers blown in the same step do not all finish on
        // the same frame.
        var waitRandomTime = new WaitForSeconds(UnityEngine.Random.Range(0.0f, 0.2f));
        yield return waitRandomTime;
        // If Clear ran during the wait, _anim is already null and nothing more happens.
        if (_anim == null)
        {
            yield break;
        }
        if (_view != null)
        {
            // The bubble gets this state and the object's position while both still exist; the
            // removal that follows clears the state and destroys _anim.
            ConditionBubble.CreateBailer(this, _anim.transform.position);

            _view.fieldView.RemoveBrickView(_view);
        }
        GameObject.Destroy(_anim);
    }

    public override void Clear()
    {
        if (_anim != null)
        {
            GameObject.Destroy(_anim);
        }
        _anim = null;

        base.Clear();
    }

    public override void OnColorChanged()
    {
        // The sprite is swapped on the existing object rather than rebuilding it.
        ColorId = _brick.color.id;
        CommitBrickColor(_anim);
    }

    public GameObject BrickAnimation
    {
        get { return _anim; }
    }
}
