/*
 * Shows two mirrored fog sprites under a shared container that stretch outward from its center as
 * time passes, and destroys them on completion. Callers place and turn the container with
 * SetPosition and SetRotation.
 */
using UnityEngine;

public class LanternHitAnimation : BaseFieldAnimation {
  private const int EXTRA_DURATION = 100;
  private const float SCALE_Y = 1f;

  private int _timePerCell;
  private GameObject _anim;
  private GameObject _leftBlast;
  private GameObject _rightBlast;

  public void Init(int durationValue)
  {
    _anim = new GameObject();
    _anim.transform.SetParent(LevelScreen.Instance.GetFieldView().animationLayer);

    _leftBlast = new GameObject();
    var leftSR = _leftBlast.AddComponent<SpriteRenderer>();
    leftSR.sprite = Resources.Load<Sprite>("Pictures/fog");
    leftSR.sortingOrder = 5;
    _leftBlast.transform.SetParent(_anim.transform);
    _leftBlast.transform.localScale = new Vector3(30f, 10f);

    _rightBlast = new GameObject();
    var rightSR = _rightBlast.AddComponent<SpriteRenderer>();
    rightSR.sprite = Resources.Load<Sprite>("Pictures/fog");
    rightSR.sortingOrder = 5;
    _rightBlast.transform.SetParent(_anim.transform);
    _rightBlast.transform.localScale = new Vector3(30f, 10f);

    // The animation runs 100 units past the caller's value.
    duration = durationValue + EXTRA_DURATION;
    _timePerCell = 30;

    Update(0);
  }

  public void SetPosition(float x, float y)
  {
    _anim.transform.localPosition = new Vector3(x, y);
  }

  public void SetRotation(float rotate)
  {
    // Rotate adds to the current rotation, so repeated calls accumulate.
    _anim.transform.Rotate(0, 0, rotate);
  }

  public override void Update(int timePassed)
  {
    time += timePassed;

    // Integer division makes the fog grow in steps every 30 units. At time 90 the ratio is 3,
    // giving scales of (-300, 3) and (300, 3). At time 0 both scales are zero, which replaces the
    // scale set in Init.
    int timeRatio = time / _timePerCell;
    _leftBlast.transform.localScale = new Vector3(-timeRatio * EXTRA_DURATION, timeRatio * SCALE_Y);
    _rightBlast.transform.localScale = new Vector3(timeRatio * EXTRA_DURATION, timeRatio * SCALE_Y);

    if (IsComplete())
    {
      Cleanup();
    }
  }

  private void Cleanup()
  {
    Object.Destroy(_leftBlast);
    Object.Destroy(_rightBlast);
    Object.Destroy(_anim);
  }
}
