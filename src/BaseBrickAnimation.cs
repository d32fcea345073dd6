/*
 * A do-nothing animation base for IAnimUpdatable: it owns one list node pointing at itself, tracks
 * the plugged-in flag and ignores the Updater assignment.
 */
using System.Collections.Generic;

public class BaseBrickAnimation : IAnimUpdatable
{
    private bool _isPlugedIn;
    private readonly LinkedListNode<IAnimUpdatable> _node;

    public BaseBrickAnimation()
    {
        _node = new LinkedListNode<IAnimUpdatable>(this);
    }

    public virtual bool IsPlugedIn
    {
        get { return _isPlugedIn; }
        set { _isPlugedIn = value; }
    }

    public virtual void Update(int timePassed)
    {
    }

    /// <summary>
    /// Returns true at once, so an instance pushed unchanged is unlinked on its first Update.
    /// </summary>
    public virtual bool IsComplete()
    {
        return true;
    }

    public virtual LinkedListNode<IAnimUpdatable> GetNode()
    {
        return _node;
    }

    public virtual void ForceComplete() { }

    public virtual AnimUpdater Updater { set { } }
}
