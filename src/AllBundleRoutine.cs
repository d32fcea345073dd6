using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads every asset of the bundle; the callback gets them all, or null when the download failed.
/// </summary>
public class AllBundleRoutine : BundleRoutine<Object[]>
{
    public AllBundleRoutine(string url, Action<Object[]> callback)
        :
            base(url, callback)
    {
    }

    public override IEnumerator Start(AssetBundle bundle)
    {
        Result = bundle.LoadAllAssets();

        if (Result == null || Result.Length == 0)
        {
            Debug.LogWarning("[DLC] bundle '" + _url + "' holds no assets");
        }

        yield break;
    }
}
