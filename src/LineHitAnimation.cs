/*
 * Places two copies of the line-hit prefab back to back under a container that the caller
 * positions and rotates, and destroys them once the animation completes. The run time is the
 * caller's duration plus 150.
 */
using UnityEngine;

public class LineHitAnimation : BaseFieldAnimation
{
  private const int EXTRA_DURATION = 150;

  private GameObject _anim;
  private GameObject _animLeft;
  private GameObject _animRight;

  public void Init(int durationValue)
  {
    _anim = new GameObject();
    _anim.transform.SetParent(LevelScreen.Instance.GetFieldView().animationLayer);

    var prefab = Resources.Load<GameObject>("Level/line_hit");
    _animLeft = Object.Instantiate(prefab, _anim.transform);
    _animRight = Object.Instantiate(prefab, _anim.transform);
    // Turning the second copy by 180 degrees makes the pair point in opposite directions.
    _animRight.transform.localRotation = Quaternion.Euler(0, 0, 180);
    
    duration = durationValue + EXTRA_DURATION;
  }

  public void SetPosition(float x, float y)
  {
    _anim.transform.localPosition = new Vector3(x, y);
  }

  public void SetRotation(float rotate)
  {
    // Rotate is additive, so calling this twice compounds the angle.
    _anim.transform.Rotate(0, 0, rotate);
  }

  public override void Update(int timePassed)
  {
    time += timePassed;

    if (IsComplete())
    {
      Cleanup();
    }
  }

  private void Cleanup()
  {
    Object.Destroy(_animLeft);
    Object.Destroy(_animRight);
    Object.Destroy(_anim);
  }
}
