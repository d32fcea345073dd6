using System.Collections.Generic;

/// <summary>
/// An animation that AnimUpdater advances. It brings its own list node, so it can sit in one
/// updater at a time; IsPlugedIn and Updater are set by the updater that holds it.
/// </summary>
public interface IAnimUpdatable
{
    bool IsPlugedIn { get; set; }

    AnimUpdater Updater { set; }

    /// <summary>
    /// timePassed in milliseconds.
    /// </summary>
    void Update(int timePassed);

    bool IsComplete();

    /// <summary>
    /// Jumps to the end state.
    /// </summary>
    void ForceComplete();

    LinkedListNode<IAnimUpdatable> GetNode();
}
