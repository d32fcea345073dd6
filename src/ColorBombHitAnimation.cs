/*
 * Shoots one colored droplet from a bomb's epicenter to each affected cell so that it lands
 * exactly at that cell's model delay. Init precomputes the endpoints for each cell and a launch
 * time that keeps the flight near a preferred speed, and sets duration to the latest arrival.
 * Update creates each droplet lazily when its launch time comes, moves it linearly, and destroys
 * it on arrival.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorBombHitAnimation : BaseFieldAnimation
{
  public const string KNIVES = "knives";
  public const string JAM = "jam";

  private const float PREFERED_FLIGHT_SPEED_MEAN = 1f;
  private const float PREFERED_FLIGHT_SPEED_VARIANCE = 0.5f;

  private const int BLOB_HEAD_START_TIME = 25;

  class HelperData
  {
    public int modelDelay;

    public int delay;
    public float distance;
    public GameObject droplet;

    public int fromX;
    public int fromY;
    public int toX;
    public int toY;

    public bool blobLaunched;
  }

  private List<HelperData> _data;
  private GameObject _prefab;

  public void Init(List<CellData> cells, List<int> modelDelays, CellData epicenter,
                   ColorLibItem color, AnimUpdater updater, string source)
  {
    _prefab = Resources.Load<GameObject>("Level/color_bomb_hit");
    // Tints the loaded prefab asset itself, so every droplet instantiated from it afterwards takes
    // this color.
    _prefab.GetComponent<SpriteRenderer>().color = color.GetColor();
    _data = new List<HelperData>();
    for (int i = 0; i < cells.Count; i++)
    {
      HelperData data = new HelperData() { modelDelay = modelDelays[i] };
      // The integer overload of Random.Range returns -1 or 0, so speed is either 0.5 or 1 pixel
      // per time unit.
      float speed = PREFERED_FLIGHT_SPEED_MEAN +
        UnityEngine.Random.Range(-1, 1) * PREFERED_FLIGHT_SPEED_VARIANCE;
      data.fromX = 60 * epicenter.col;
      data.fromY = 60 * epicenter.row;
      data.toX = 60 * cells[i].col;
      data.toY = 60 * cells[i].row;
      data.distance = Mathf.Sqrt((data.toX - data.fromX) * (data.toX - data.fromX) + (data.toY - data.fromY) * (data.toY - data.fromY));
      // If the droplet cannot cover the distance at the chosen speed in time, it leaves at time 0
      // and flies faster; otherwise it leaves just late enough to fly at that speed. For example,
      // distance 120, modelDelay 300 and speed 1 give 0.4, so delay = 300 - 120 = 180.
      if (data.distance / data.modelDelay > speed)
      {
        data.delay = 0;
      }
      else
      {
        data.delay = data.modelDelay - (int)(data.distance / speed);
      }

      duration = Mathf.Max(duration, data.modelDelay);
      _data.Add(data);
    }
  }

  public override void Update(int timePassed)
  {
    time += timePassed;

    for (int i = 0; i < _data.Count; i++)
    {
      if (_data[i].delay > time)
      {
        continue;
      }

      if (_data[i].modelDelay - BLOB_HEAD_START_TIME <= time &&
          !_data[i].blobLaunched)
      {
        _data[i].blobLaunched = true;
      }

      // From its arrival time on this branch wins, so the droplet is removed and never recreated.
      if (_data[i].modelDelay <= time)
      {
        if (_data[i].droplet != null)
        {
          UnityEngine.Object.Destroy(_data[i].droplet);
        }
      }
      else
      {
        if (_data[i].droplet == null)
        {
          var droplet = UnityEngine.Object.Instantiate(_prefab, LevelScreen.Instance.GetFieldView().animationLayer);
          _data[i].droplet = droplet;
          float targetAngle = Mathf.Atan2(-_data[i].toY - -_data[i].fromY, _data[i].toX - _data[i].fromX);
          _data[i].droplet.transform.localRotation = Quaternion.Euler(0, 0, 270 + Mathf.Rad2Deg * targetAngle);
        }
        float x = ZalmeNex.PFExtension.LinearInterp(_data[i].delay, _data[i].fromX, _data[i].modelDelay, _data[i].toX, time);
        float y = ZalmeNex.PFExtension.LinearInterp(_data[i].delay, _data[i].fromY, _data[i].modelDelay, _data[i].toY, time);
        _data[i].droplet.transform.localPosition = new Vector3(x, -y);
      }
    }

    if (IsComplete())
    {
      Cleanup();
    }
  }

  private void Cleanup()
  {

  }

  public override bool IsComplete()
  {
    return time >= duration;
  }

  public override void ForceComplete()
  {
    // Advancing past duration brings every droplet to its arrival time, so all of them are
    // destroyed in one step.
    Update(Mathf.Abs(duration - time) + 1);
  }
}
