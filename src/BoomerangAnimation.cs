/*
 * Flies a bird sprite along a chain of cells, one straight segment per bounce, and turns it to
 * face each segment's direction. Init loads and places the sprite, sets duration to the last
 * bounce time and draws the first frame. Each Update finds the current segment from the
 * accumulated time, reorients the sprite only when the segment changes, and interpolates its
 * position. Once the animation completes, the bird is swapped for its exit pose and feathers and
 * destroyed two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoomerangAnimation : BaseFieldAnimation
{
  private List<CellData> _bounceCells;
  private List<int> _bounceTimes;
  private GameObject _anim;
  private float _timeFrom;
  private float _timeTo;
  private int _fromX;
  private int _fromY;
  private int _toX;
  private int _toY;
  private int _lastIndex = -1;

  /// <summary>
  /// bounceCells and bounceTimes are parallel, with cell k reached at time k, so both need the same
  /// count and at least two entries.
  /// </summary>
  public void Init(CellData epicenter, List<CellData> bounceCells, List<int> bounceTimes)
  {
    _bounceTimes = bounceTimes;
    _bounceCells = bounceCells;
    var prefab = Resources.Load<GameObject>("level/bird_fly");
    _anim = Object.Instantiate(prefab, LevelScreen.Instance.GetFieldView().animationLayer);
    duration = _bounceTimes[_bounceTimes.Count - 1];
    // Advancing by 1 places the sprite on the first segment before the first external Update
    // arrives.
    Update(1);
  }

  public override void Update(int timePassed)
  {
    time += timePassed;

    if (IsComplete())
    {
      Cleanup();
      return;
    }

    int i = 0;
    // Walks forward while the next bounce time has already passed. For times [0, 200, 500] and
    // time 250 it stops at i = 1, the 200–500 segment.
    while (_bounceTimes.Count > i + 1 && time >= _bounceTimes[i + 1])
    {
      i += 1;
    }

    // Segment endpoints and orientation are recomputed only on entering a new segment, and cell
    // coordinates become pixels at 60 per cell.
    if (_lastIndex != i)
    {
      _timeFrom = _bounceTimes[i];
      _timeTo = _bounceTimes[i + 1];
      _fromX = 60 * _bounceCells[i].col;
      _fromY = 60 * _bounceCells[i].row;
      _toX = 60 * _bounceCells[i + 1].col;
      _toY = 60 * _bounceCells[i + 1].row;
      // A positive X scale faces right and -50 mirrors the sprite to face left. Rows grow
      // downward, so moving to a higher row rotates by -90 and moving to a lower row rotates by
      // 90, with diagonals at ±45. When both cells coincide, no branch matches and the previous
      // orientation is kept.
      if (_fromX < _toX && _fromY == _toY)
      {
        _anim.transform.localScale = new Vector3(50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, 0);
      }
      else if (_fromX > _toX && _fromY == _toY)
      {
        _anim.transform.localScale = new Vector3(-50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, 0);
      }
      else if (_fromX == _toX && _fromY < _toY)
      {
        _anim.transform.localScale = new Vector3(50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, -90);
      }
      else if (_fromX == _toX && _fromY > _toY)
      {
        _anim.transform.localScale = new Vector3(50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, 90);
      }
      else if (_fromX < _toX && _fromY > _toY)
      {
        _anim.transform.localScale = new Vector3(50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, 45);
      }
      else if (_fromX > _toX && _fromY > _toY)
      {
        _anim.transform.localScale = new Vector3(-50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, -45);
      }
      else if (_fromX < _toX && _fromY < _toY)
      {
        _anim.transform.localScale = new Vector3(50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, -45);
      }
      else if (_fromX > _toX && _fromY < _toY)
      {
        _anim.transform.localScale = new Vector3(-50, 50);
        _anim.transform.localRotation = Quaternion.Euler(0, 0, 45);
      }
    }
    _lastIndex = i;
    float x = ZalmeNex.PFExtension.LinearInterp(_timeFrom, _fromX, _timeTo, _toX, time);
    float y = ZalmeNex.PFExtension.LinearInterp(_timeFrom, _fromY, _timeTo, _toY, time);
    // Y is negated because rows count downward while local Y points up.
    _anim.transform.localPosition = new Vector3(x, -y);
  }

  private void Cleanup()
  {
    _anim.transform.localScale = new Vector3(50, 50);
    _anim.transform.localRotation = Quaternion.Euler(0, 0, 0);
    _anim.transform.Find("bird_fly").gameObject.SetActive(false);
    _anim.transform.Find("bird_out").gameObject.SetActive(true);
    _anim.transform.Find("feather_1").gameObject.SetActive(true);
    _anim.transform.Find("feather_2").gameObject.SetActive(true);
    _anim.transform.Find("feather_3").gameObject.SetActive(true);
    _anim.transform.Find("feather_4").gameObject.SetActive(true);
    _anim.transform.Find("feather_5").gameObject.SetActive(true);

    // The wait runs as a coroutine on the MainBehavior instance, which keeps the exit pose on
    // screen for 2 seconds before the object is destroyed.
    SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnAnimDone());
  }

  private IEnumerator OnAnimDone()
  {
    yield return new WaitForSeconds(2f);
    Object.Destroy(_anim);
  }

}
