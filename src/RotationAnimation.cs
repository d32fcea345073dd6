/*
 * Rotates the contents of a ring of cells one slot around an epicenter in three timed phases
 * spanning 599 time units. Phase one (0–120) nudges each view onto a common circle and raises its
 * sorting order. Phase two (120–479) sweeps every view along that circle to the next slot. Phase
 * three (479–599) nudges each view off the circle into its new cell and restores its sorting
 * order. _currentPhase holds the active phase, and each Update invokes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RotationAnimation : BaseFieldAnimation
{
  public const int SHIFT_PHASE_DURATION = 120;
  public const float SHIFT_RATIO = 0.5f;

  /// <summary>
  /// Slot angles are in radians, indexed by slot number. Even indexes point straight up, right,
  /// down or left, and odd ones point along diagonals. Slot 0 is up, and the numbers increase
  /// clockwise.
  /// </summary>
  private readonly List<float> _angles = new List<float>
  {
    (float)Math.PI / 2, (float)Math.PI / 4, 0, -(float)Math.PI / 4,
    -(float)Math.PI / 2, -3 * (float)Math.PI / 4, (float)Math.PI,
    3 * (float)Math.PI / 4
  };
  private List<AnimationData> _data;
  private float _centerX;
  private float _centerY;
  private int _phase2Duration;
  private int _phase2StartTime;
  private int _phase3StartTime;
  private List<GameObject> _views;
  private List<FogCEV> _fogElementViews;
  private List<AnimationData> _animData;
  private float _radius;
  private Action _currentPhase;
  private bool _hasSmallRadius;
  private List<int> _indexes;
  private List<Transform> _parents;
  private List<CellData> _targetCells;
  private Dictionary<CellData, CellView> _viewsByCell;

  /// <summary>
  /// indexes, targetCells and the lists built here are parallel by position, and the item at
  /// position i moves to the slot of position i + 1, wrapping to 0. indexes and targetCells
  /// therefore need the same count. viewsByBrick must hold the fixed brick of every cell without
  /// fog.
  /// </summary>
  public void Init(CellData epicenter, List<int> indexes, List<CellData> targetCells,
                   Dictionary<BrickData, BrickView> viewsByBrick, Dictionary<CellData, CellView> viewsByCell)
  {
    _viewsByCell = viewsByCell;
    _targetCells = targetCells;
    _indexes = indexes;
    duration = 599;
    _centerX = epicenter.col * 60;
    _centerY = epicenter.row * 60;
    // This radius lies midway between an orthogonal neighbor at 60 and a diagonal one at 60√2 ≈
    // 84.85: 84.85 - 12.43 ≈ 72.43.
    _radius = Mathf.Sqrt(2f) * 60f -
        (Mathf.Sqrt(2f) - 1) / 2f * 60f;
    _views = new List<GameObject>();
    _parents = new List<Transform>();
    _animData = new List<AnimationData>();
    _fogElementViews = new List<FogCEV>();

    for (int i = 0; i < targetCells.Count; i++)
    {
      // A fog cell contributes its fog sprite instead of a brick. The fog element is taken out of
      // the cell view and kept so that it can be handed to the next cell at the end.
      if (targetCells[i].hasFog)
      {
        var fogData = (FogCED)targetCells[i].GetElementData(typeof(FogCED));
        var cell = viewsByCell[targetCells[i]];
        var fogView = (FogCEV)cell.TransferCellElementOut(fogData);
        AnimationData anim = new AnimationData();
        if (fogView != null)
        {
          anim.view = fogView.GetSpriteForRotationAnimation();
          anim.view.transform.localPosition = fogView.GetSpriteForRotationAnimation().transform.localPosition;
        }
        _fogElementViews.Add(fogView);
        _views.Add(anim.view);
        _animData.Add(new AnimationData());
      }
      else
      {
        _fogElementViews.Add(null);
        AnimationData animData = new AnimationData { view = viewsByBrick[targetCells[i].fixedBrick].gameObject };
        _views.Add(animData.view);
        _animData.Add(animData);
      }
      if (_views[i] != null)
      {
        _parents.Add(_views[i].transform.parent);
      }

    }

    _hasSmallRadius = true;

    // With _hasSmallRadius set, phase two runs 599 - 240 = 359 units from time 120, and phase
    // three starts at 479.
    _phase2Duration = _hasSmallRadius ? duration - 2 * SHIFT_PHASE_DURATION : duration;
    _currentPhase = _hasSmallRadius ? UpdatePhase1 : (Action)UpdatePhase2;
    _phase2StartTime = _hasSmallRadius ? SHIFT_PHASE_DURATION : 0;
    _phase3StartTime = duration - SHIFT_PHASE_DURATION;

    if (_hasSmallRadius)
    {
      InitBeforePhase1();
    }
  }

  public override void Update(int timePassed)
  {
    time += timePassed;

    _currentPhase.Invoke();
  }

  private void InitBeforePhase1()
  {
    for (int i = 0; i < _indexes.Count; i++)
    {
      if (_views[i] == null)
      {
        continue;
      }
      // Raising the sorting order by 100 draws the moving views above the field, and
      // InitBeforePhase3 subtracts the same amount.
      foreach (var r in _views[i].GetComponentsInChildren<SpriteRenderer>(true))
      {
        r.sortingOrder += 100;
      }
      AnimationData animData = _animData[i];
      float angle = _angles[_indexes[i]];
      animData.fromX = _views[i].transform.position.x;
      animData.fromY = _views[i].transform.position.y;

      // The shift is (√2 - 1) × 60 × 0.5 ≈ 12.43 along the slot angle, outward for even slots and
      // inward for odd ones. A view at 60 or at 84.85 from the center therefore ends on the 72.43
      // circle.
      float val = _indexes[i] % 2 == 0 ? 0.5f : -0.5f;
      animData.toX = animData.fromX + (float)Math.Cos(angle) * (Mathf.Sqrt(2) - 1) *
          60f * val;
      animData.toY = animData.fromY + (float)Math.Sin(angle) * (Mathf.Sqrt(2) - 1) *
          60f * val;
    }
  }

  private void UpdatePhase1()
  {
    int numeratorTime = Math.Min(time, SHIFT_PHASE_DURATION);

    for (int i = 0; i < _indexes.Count; i++)
    {
      if (_views[i] == null)
      {
        continue;
      }

      AnimationData animData = _animData[i];
      _views[i].transform.position = new Vector3(
              ZalmeNex.PFExtension.LinearInterp(0, animData.fromX, SHIFT_PHASE_DURATION, animData.toX, numeratorTime),
              ZalmeNex.PFExtension.LinearInterp(0, animData.fromY, SHIFT_PHASE_DURATION, animData.toY, numeratorTime));
    }

    if (time >= duration)
    {
      FinishAnimation();
      return;
    }

    if (time >= SHIFT_PHASE_DURATION)
    {
      InitBeforePhase2();
      _currentPhase = UpdatePhase2;
    }
  }

  private void InitBeforePhase2()
  {
    for (int i = 0; i < _indexes.Count; i++)
    {
      AnimationData animData = _animData[i];
      // The target is the next position's slot angle, lowered by 2π whenever it is not already
      // below the start. Every view therefore turns toward decreasing angles, which is clockwise
      // on screen. For example, slot 0 (π/2) to slot 6 (π) gives π - 2π = -π, and equal slots give
      // a full turn.
      float toAngle = _angles[_indexes[(i + 1) % _indexes.Count]];
      float angle = toAngle - _angles[_indexes[i]];
      toAngle = angle < 0 ? toAngle : toAngle - 2 * (float)Math.PI;
      animData.fromAngle = _angles[_indexes[i]];
      animData.toAngle = toAngle;
    }
  }
  private void UpdatePhase2()
  {
    int numeratorTime = Math.Min(time, _phase2StartTime + _phase2Duration);

    for (int i = 0; i < _indexes.Count; i++)
    {
      AnimationData animData = _animData[i];
      float angle = ZalmeNex.PFExtension.LinearInterp(_phase2StartTime, animData.fromAngle,
                                       _phase2StartTime + _phase2Duration,
                                       animData.toAngle, numeratorTime);

      if (_views[i] != null)
      {
        _views[i].transform.localPosition = new Vector3(
                _centerX + (float)Math.Cos(angle) * _radius,
                -_centerY + (float)Math.Sin(angle) * _radius);
      }
    }

    if (time >= duration)
    {
      FinishAnimation();
      return;
    }

    if (time >= _phase2StartTime + _phase2Duration)
    {
      if (_hasSmallRadius)
      {
        InitBeforePhase3();
        _currentPhase = UpdatePhase3;
      }
      else
      {
        FinishAnimation();
      }
    }
  }

  private void InitBeforePhase3()
  {
    for (int i = 0; i < _indexes.Count; i++)
    {
      if (_views[i] == null)
      {
        continue;
      }

      foreach (var r in _views[i].GetComponentsInChildren<SpriteRenderer>(true))
      {
        r.sortingOrder -= 100;
      }

      // This uses the destination slot's parity and angle and subtracts, undoing the phase-one
      // shift for the new slot. An even slot moves 12.43 back inward and an odd slot moves 12.43
      // outward.
      float val = _indexes[(i + 1) % _indexes.Count] % 2 == 0 ? 0.5f : -0.5f;
      AnimationData animData = _animData[i];
      float angle = _angles[_indexes[(i + 1) % _indexes.Count]];
      animData.fromX = _views[i].transform.position.x;
      animData.fromY = _views[i].transform.position.y;
      animData.toX = animData.fromX - (float)Math.Cos(angle) * ((float)Math.Sqrt(2) - 1) *
        60f * val;
      animData.toY = animData.fromY - (float)Math.Sin(angle) * ((float)Math.Sqrt(2) - 1) *
        60f * val;
    }
  }

  private void UpdatePhase3()
  {
    int numeratorTime = Math.Min(time, duration);

    for (int i = 0; i < _indexes.Count; i++)
    {
      if (_views[i] == null)
      {
        continue;
      }

      AnimationData animData = _animData[i];
      _views[i].transform.position = new Vector3(
              ZalmeNex.PFExtension.LinearInterp(_phase3StartTime, animData.fromX, duration, animData.toX, numeratorTime),
              ZalmeNex.PFExtension.LinearInterp(_phase3StartTime, animData.fromY, duration, animData.toY, numeratorTime));
    }

    if (time >= duration)
    {
      FinishAnimation();
    }
  }

  private void FinishAnimation()
  {
    for (int i = 0; i < _indexes.Count; i++)
    {
      if (_fogElementViews[i] != null)
      {
        // Fog taken from position i's cell goes to the next position's cell, which is where its
        // sprite was carried.
        _viewsByCell[_targetCells[(i + 1) % _indexes.Count]].TransferCellElementIn(
          _fogElementViews[i].Element, _fogElementViews[i]);
      }
    }
    Cleanup();
  }

  private void Cleanup()
  {
    _parents = null;
    _views = null;
    _targetCells = null;
    _viewsByCell = null;
  }
}
