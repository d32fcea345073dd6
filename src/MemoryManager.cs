using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Frees memory between scenes: the loader calls it while it covers the screen.
/// </summary>
public class MemoryManager
{
    public static readonly MemoryManager Instance = new MemoryManager();

    /// <summary>
    /// Unloads the assets nothing refers to any more, then collects garbage, then calls onDone.
    /// The unload is asynchronous, so onDone comes on a later frame. It runs on MainBehavior,
    /// because the scene that asked may unload meanwhile.
    /// </summary>
    public void UnloadUnusedResources(Action onDone)
    {
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(UnloadRoutine(onDone));
    }

    private IEnumerator UnloadRoutine(Action onDone)
    {
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();

        if (onDone != null)
        {
            onDone();
        }
    }
}
