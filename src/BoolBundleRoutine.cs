using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Only tells whether the bundle could be had: true once it is downloaded (or in memory), false
/// when the download failed.
/// </summary>
public class BoolBundleRoutine : BundleRoutine<bool>
{
    public BoolBundleRoutine(string url, Action<bool> callback)
        :
            base(url, callback)
    {
    }

    public override IEnumerator Start(AssetBundle bundle)
    {
        Result = bundle != null;
        yield break;
    }
}
