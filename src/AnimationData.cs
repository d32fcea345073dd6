/*
 * Holds the start and end positions, angles and radii, a duration and the view for one animated
 * object.
 */
using UnityEngine;

public class AnimationData
{
  public float fromX;
  public float fromY;
  public float toX;
  public float toY;
  public float toAngle;
  public float fromAngle;
  public float fromRadius;
  public float toRadius;
  public float duration;
  public GameObject view;
}
