/*
 * Behaviour state of a coloured locust brick that acts once per turn through the field's actor
 * manager. Each Play either uses up a skipped turn, climbs through the swap manager while no leaf
 * receiver is under it, or eats the leaf on a receiver. Eating fall-locks the cell, hides the leaf
 * and sets the level's failed-restriction type to 0 on the timeline, and further hits are blocked.
 * OnCellChanged keeps the listener's almost-win display matched to the current cell.
 */
using System.Collections.Generic;

using UnityEngine;

public class LocustBrickState : IBrickState, IActor, IFeedbacker
{
    public const int EAT_LEAF_TIME = 2000;
    public const int EAT_DEATH_TIME = 250;

    public BrickData brick;

    bool _skipNextEndTurn;

    public ILocustListener locustListener;
    public IFeedbacker feedbackListener;

    public List<CellData> pathToReceiver;

    public void Load(BrickParams source, BrickData brickData)
    {
        this.brick = brickData;
        brick.isColored = true;
        brick.isLocust = true;
        if (source.color > 0)
            brick.color = ColorLibrary.Instance.GetItem(source.color);
        else
        {
            brick.color = brick.field.level.GetRandomColor();
            brick.isRandomlyColored = true;
        }
        brick.field.actorManager.Add(this);
        // A skipTurn parameter makes the first Play do nothing.
        _skipNextEndTurn = source.skipTurn;

        brick.field.locustManager.OnLocustSpawned();

        // Runs once here so the almost-win display matches the starting cell.
        OnCellChanged();
    }

    #region IActor

    public ActorManager Manager { get; set; }

    public void Play()
    {
        if (_skipNextEndTurn)
        {
            _skipNextEndTurn = false;
            return;
        }

        if (!brick.FixedCell.hasLocustReceiver)
        {
            var moved = brick.field.swapManager.LocustSwap(brick.FixedCell);
            pathToReceiver = null;
            if (moved)
            {
                if (locustListener != null)
                    locustListener.OnClimb();
            }
        }
        else
        {
            brick.field.fallManager.SetCellLockTimeout(brick.FixedCell, 800, "locust eats leaf");

            var leaf = brick.FixedCell.GetElementData(typeof(LocustReceiverCED)) as LocustReceiverCED;
            brick.field.level.timeLineManager.Add(EAT_DEATH_TIME, (param) => leaf.Hide());
            brick.field.level.timeLineManager.Add(750, (param) => brick.field.level.SetFailedRestrictionType((int)param[0]), new object[] { 0 });
            // With the hit lock held, BrickData.TakeHit ignores hits, so hits can no longer blow
            // the winning locust.
            brick.AddHitLock();

            if (locustListener != null)
                locustListener.OnWin();
        }
    }

    public void Clear()
    {
        // Leaves the actor manager so a cleared state is no longer played.
        brick.field.actorManager.Remove(this);
        brick = null;
        pathToReceiver = null;
        _skipNextEndTurn = false;
    }

    #endregion

    public IBrickState PushToPool()
    {
        return null;
    }

    public void TakeHit(int type, ColorLibItem color = null)
    {
        if (type != 2)
            brick.field.SimpleBlowBrick(brick);
    }

    public void OnCellChanged()
    {
        if (locustListener != null)
            locustListener.ToggleAlmostWin(brick.FixedCell.hasLocustReceiver);
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams
        {
            color = brick.color.id
        };
    }

    #region IFeedbacker

    public void FeedbackOn()
    {
        if (feedbackListener != null)
            feedbackListener.FeedbackOn();
    }

    public void FeedbackOff()
    {
        if (feedbackListener != null)
            feedbackListener.FeedbackOff();
    }

    public void FeedbackImpulse()
    {
    }

    #endregion
}
