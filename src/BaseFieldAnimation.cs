/*
 * Base for time-driven animations: subclasses advance time toward duration in Update, and
 * IsComplete reports done once time reaches duration.
 */
using System.Collections.Generic;

public class BaseFieldAnimation : IAnimUpdatable
{
    protected int time;
    protected int duration;
    private readonly LinkedListNode<IAnimUpdatable> _node;
    private bool _isPlugedIn;

    public BaseFieldAnimation()
    {
        _node = new LinkedListNode<IAnimUpdatable>(this);
    }

    public virtual void Update(int timePassed)
    {
    }

    /// <summary>
    /// Jumps time to duration, then calls Update with one unit so a subclass can draw its final
    /// state; IsComplete is true afterwards.
    /// </summary>
    public virtual void ForceComplete()
    {
        time = duration;
        Update(1);
    }

    public virtual bool IsComplete()
    {
        return time >= duration;
    }

    public virtual LinkedListNode<IAnimUpdatable> GetNode()
    {
        return _node;
    }

    public virtual AnimUpdater Updater { set { } }

    public virtual bool IsPlugedIn
    {
        get { return _isPlugedIn; }
        set { _isPlugedIn = value; }
    }
}
