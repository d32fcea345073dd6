/*
 * Simulates a damped spring that pulls a 2D offset back to the origin. Impacts add to velocity,
 * and each Update applies the pull, damps velocity and moves the offset by it once.
 */
using UnityEngine;

public class ImpactProcessor
{
  public float minVelocity;
  public float dumping;
  public float rubberStrength;

  public Vector2 velocity;
  public Vector2 offset;

  public ImpactProcessor(float rubberStrength, float dumping, float minVelocity)
  {
    this.minVelocity = minVelocity;
    this.dumping = dumping;
    this.rubberStrength = rubberStrength;

    offset = new Vector2();
    velocity = new Vector2();
  }

  public void OnImpact(Vector2 impact)
  {
    velocity = velocity + impact;
  }

  public void Update(int timePassed)
  {
    // The pull grows with the square of the distance. An offset of length 10 gives 0.016 × 100 =
    // 1.6 per update, directed toward the origin.
    float strength = rubberStrength * (offset.x * offset.x + offset.y * offset.y);
    float offsetAngle = Mathf.Atan2(offset.y, offset.x);
    velocity.x -= Mathf.Cos(offsetAngle) * strength;
    velocity.y -= Mathf.Sin(offsetAngle) * strength;

    float dv = 0;

    if (velocity.magnitude <= minVelocity)
    {
      // Below minVelocity the exponent is divided by 1.2, so damping is gentler. Over 16 time
      // units the factor is 0.985^16 ≈ 0.785 above the threshold and ≈ 0.817 below it.
      dv = Mathf.Pow(dumping, timePassed / 1.2f);
    }
    else
    {
      dv = Mathf.Pow(dumping, timePassed);
    }

    velocity.x *= dv;
    velocity.y *= dv;

    offset = offset + velocity;
  }

  public void Stop()
  {
    velocity.Set(0, 0);
    offset.Set(0, 0);
  }
}
