using System;

/// <summary>
/// The persistent runner. Static code and objects that may be disabled or destroyed run their
/// coroutines and delayed calls on it, and updateDelegate is called once per frame (the async call
/// manager and the level loop hang on it). It survives scene changes, so SceneLoader coroutines
/// keep running while the scene that started them unloads.
/// </summary>
public class MainBehavior : SingletonBehavior<MainBehavior>
{
    /// <summary>
    /// A field, not an event: callers test it for null and add or remove handlers from outside.
    /// </summary>
    public Action updateDelegate;

    private void Update()
    {
        // Read once, so a handler that unsubscribes itself does not stop the others this frame.
        Action handlers = updateDelegate;
        if (handlers != null)
        {
            handlers();
        }
    }
}
