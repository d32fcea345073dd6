/*
 * Shows a whale prefab in the cell's front layer and rebuilds it after feeding. Each data change
 * schedules a callback EATING_DURATION ahead on the field's timeline. A lock counter tracks
 * pending eats, and the prefab is rebuilt, with the whale marked ready again, only when the
 * counter reaches zero.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class WhaleCEV : BaseCellElementView
{
    public const int WHALE_STATES = 3;
    private const int EATING_DURATION = 297;

    private GameObject _anim;
    private WhaleCED _whaleElement;
    private bool _isReadyToEat;
    private int _readyToEatLocks;
    private int _currentState;
		
    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        _whaleElement = (WhaleCED)_element;
        GameObject baseResource = Resources.Load<GameObject>("Whale");
        _anim = Instantiate(baseResource);
        _anim.transform.SetParent(_view.frontLayer, false);
        _anim.transform.localPosition = new Vector3(0,-30,0);
        _isReadyToEat = true;
			
        SyncStage();
    }
		
    private void SyncStage()
    {
        // The fed ratio is capped at 1, so the stage ranges from 0 to 2. For example, a ratio of
        // 0.6 gives 1.2, stored as 1.
        var fedRatio = (float)Math.Min(_whaleElement.FedRatio, 1f);
        var stage = 2f * fedRatio;
        if(_currentState!=stage)
        {
            _currentState = (int)stage;
        }

        // Replaces the prefab with a fresh instance at the same offset, so it restarts from its
        // default state.
        Destroy(_anim);
        GameObject baseResource = Resources.Load<GameObject>("Whale");
        _anim = Instantiate(baseResource);
        _anim.transform.SetParent(_view.frontLayer, false);
        _anim.transform.localPosition = new Vector3(0,-30,0);
    }

    public override void Clear()
    {
        Destroy(_anim);
        _whaleElement = null;
        base.Clear();
    }
    
    public override void OnElementSpecificDataChanged()
    {
        Action CheckStage = () => 
        {
            _readyToEatLocks--;
            if (_readyToEatLocks > 0)
                return;
				
            SyncStage();
            _isReadyToEat = true;
        };
        
        // The counter rises only when the whale is ready, but every change schedules a callback
        // that lowers it. The first callback that brings it to zero or below triggers the rebuild.
        if (_isReadyToEat)
        {
            _isReadyToEat = false;
            _readyToEatLocks++;
        }
        
        _view.fieldView.timeLineManager.Add(EATING_DURATION, (param) => {
            CheckStage();
        }, new object[]{null, "whale checks if it needs to grow"});
    }
}
