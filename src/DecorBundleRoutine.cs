using System;
using Object = UnityEngine.Object;

/// <summary>
/// Loads one named asset (a style prefab or a preview) from a decor's bundle; the bundle is the
/// decor's asset link.
/// </summary>
public class DecorBundleRoutine : NamedBundleRoutine
{
    public DecorBundleRoutine(DecorLibItem decor, string name, Action<Object> callback)
        :
            base(decor.GetLink(), name, callback)
    {
    }
}
