/*
 * Spins each brick view around the shuffle center, from its current spot to its cell, drawing it
 * toward the center and back out on the way. Init records polar start and end coordinates and a
 * random duration for each brick. Update interpolates angle and radius over that duration and
 * scales the radius. Once the animation is complete, Update hands the views back to their parents.
 */
using System;
using UnityEngine;

public class ShuffleAnimation : BaseShuffleAnimation
{
    private const int EXTRA_CICLES = 4;
    private const float MIDDLE_POINT = 0.5f;
    private const float MIN_RADIUS_RATION = 0.2f;
    private const float EPSILON = 0.001f;

    private float _centerX;
    private float _centerY;

    public override void Init(System.Collections.Generic.List<BrickData> bricks, System.Collections.Generic.Dictionary<BrickData, BrickView> views, int duration, float middleX, float middleY)
    {
        base.Init(bricks, views, duration, middleX, middleY);
        this.duration = duration;
        _centerX = middleX;
        _centerY = -middleY;
        _data = new System.Collections.Generic.List<AnimationData>();
        _parents = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < bricks.Count; i++)
        {
            AnimationData data = views[bricks[i]].animationData;
            _parents.Add(data.view.transform.parent.gameObject);
            // The multiplier 0 leaves a uniform random duration between 0 and duration, so bricks
            // finish at different times.
            data.duration = duration * 0 +
               UnityEngine.Random.Range(0f, 1f) * duration;
            data.fromX = data.view.transform.localPosition.x;
            data.fromY = data.view.transform.localPosition.y;
            data.toX = bricks[i].FixedCell.col * 60;
            // The row is negated to match local Y pointing up, as _centerY is.
            data.toY = -bricks[i].FixedCell.row * 60;
            data.fromRadius = (float)Math.Sqrt((data.fromX - _centerX) * (data.fromX - _centerX) +
                                         (data.fromY - _centerY) * (data.fromY - _centerY));
            data.toRadius = (float)Math.Sqrt((data.toX - _centerX) * (data.toX - _centerX) +
                                       (data.toY - _centerY) * (data.toY - _centerY));
            data.fromAngle = (float)Math.Atan2(data.fromY - _centerY, data.fromX - _centerX);
            data.toAngle = (float)Math.Atan2(data.toY - _centerY, data.toX - _centerX);
            // Forcing toAngle to at least fromAngle and then adding four full turns makes every
            // brick spin counterclockwise by four to five turns.
            if (data.toAngle < data.fromAngle)
            {
                data.toAngle += 2 * (float)Math.PI;
            }
            data.toAngle += 2 * EXTRA_CICLES * (float)Math.PI;
            _data.Add(data);
        }
    }

    public override void Update(int timePassed)
    {
        base.Update(timePassed);
        time += timePassed;
        for (int i = 0; i < _data.Count; i++)
        {
            // Clamping at the brick's own duration holds it at its cell after it arrives.
            float t = (float)Math.Min(_data[i].duration, time);
            float ratio = 0;
            // The radius multiplier falls from 1 to 0.2 over the first half of the brick's
            // duration and climbs back to 1 by its end. With a duration of 800 it is 0.6 at 200,
            // 0.2 at 400 and 1 at 800.
            if (_data[i].duration * MIDDLE_POINT < t)
            {
                ratio = ZalmeNex.PFExtension.LinearInterp(_data[i].duration * MIDDLE_POINT, MIN_RADIUS_RATION,
                                               _data[i].duration, 1, t);
            }
            else
            {
                ratio = ZalmeNex.PFExtension.LinearInterp(0, 1,
                                               _data[i].duration * MIDDLE_POINT, MIN_RADIUS_RATION, t);
            }
            float angle = ZalmeNex.PFExtension.LinearInterp(0, _data[i].fromAngle, _data[i].duration, _data[i].toAngle, t);
            float r = ZalmeNex.PFExtension.LinearInterp(0, _data[i].fromRadius, _data[i].duration, _data[i].toRadius, t);
            r *= ratio;
            _data[i].view.transform.localPosition = new Vector3(r * (float)Math.Cos(angle) + _centerX,
                                                  r * (float)Math.Sin(angle) + _centerY);
            // Views are tilted by twice the angle value while in flight. Once the radius reaches
            // its target within EPSILON, the rotation resets to zero.
            _data[i].view.transform.localRotation = Quaternion.Euler(Math.Abs(r - _data[i].toRadius) > EPSILON ?
                                                  new Vector3(0, 0, angle * 2) :
                                                  Vector3.zero);
        }
        if (IsComplete())
        {
            ReturnChildren();
        }
    }
}
