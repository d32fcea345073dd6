/*
 * Keeps a linked list of animations, advances each one on every Update call and unlinks those that
 * report completion. Each animation supplies its own list node through GetNode, so Push and Remove
 * splice that node directly. They also keep the animation's IsPlugedIn flag and Updater
 * back-reference in step with its membership. _nextNode holds the successor during iteration, so
 * an animation may remove itself or another while being updated. Push throws if the animation is
 * already plugged in, and Remove throws if it is not.
 */
using System.Collections.Generic;

public class AnimUpdater
{
    private readonly LinkedList<IAnimUpdatable> _list;
    /// <summary>
    /// Successor of the node being visited by the Update or ForceComplete loop; Update clears it
    /// when it finishes.
    /// </summary>
    private LinkedListNode<IAnimUpdatable> _nextNode;

    public AnimUpdater()
    {
        _list = new LinkedList<IAnimUpdatable>();
    }

    public void Push(IAnimUpdatable animation)
    {
        if (!animation.IsPlugedIn)
        {
            _list.AddLast(animation.GetNode());
            animation.IsPlugedIn = true;
            animation.Updater = this;
        }
        else
            throw new System.Exception("Animation is already pluged in.");
    }

    public void Remove(IAnimUpdatable animation)
    {
        if (animation != null && animation.IsPlugedIn)
        {
            // If the removed animation is the one the loop would visit next, step past it first,
            // because once its node is detached its Next is null and the loop would stop early.
            if (_nextNode != null && _nextNode.Value == animation)
                _nextNode = animation.GetNode().Next;

            _list.Remove(animation.GetNode());
            animation.IsPlugedIn = false;
            animation.Updater = null;
        }
        else
            throw new System.Exception("Animation is not pluged in.");
    }

    public void Update(int timePassed)
    {
        // The loop advances through _nextNode rather than node.Next, so removals made from inside
        // animation.Update are taken into account.
        for (var node = _list.First; node != null; node = _nextNode)
        {
            var animation = node.Value;
            _nextNode = node.Next;

            animation.Update(timePassed);

            // IsPlugedIn is checked because the animation may already have removed itself during
            // its own Update.
            if (animation.IsComplete() && animation.IsPlugedIn)
            {
                _list.Remove(node);
                animation.IsPlugedIn = false;
                animation.Updater = null;
            }
        }
        _nextNode = null;
    }

    public void ForceComplete()
    {
        // Drives every animation to its end state and unlinks it; the IsPlugedIn check skips any
        // that were removed during ForceComplete.
        for (var node = _list.First; node != null; node = _nextNode)
        {
            var animation = node.Value;
            _nextNode = node.Next;
            animation.ForceComplete();

            if (animation.IsPlugedIn)
            {
                _list.Remove(node);
                animation.IsPlugedIn = false;
                animation.Updater = null;
            }
        }
    }

    public bool IsEmpty
    {
        get {return _list.Count == 0;}
    }

    public bool HasAnimation(IAnimUpdatable animation)
    {
        var node = _list.First;

        // The pending next node is checked first, then the whole list is walked.
        if (_nextNode != null && _nextNode.Value == animation)
            return true;

        while(node != null)
        {
            if (node.Value == animation)
                return true;
            node = node.Next;
        }

        return false;
    }
}
