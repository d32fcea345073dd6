/*
 * Extracts one asset by name from a bundle within the shared download flow and stores it as
 * Result.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public class NamedBundleRoutine : BundleRoutine<Object>
{
    private string _name;

    public NamedBundleRoutine(string url, string name, System.Action<Object> callback)
        :
            base(url, callback)
    {
        _name = name;
    }

    public string Name
    {
        get
        {
            return _name;
        }

        set
        {
            _name = value;
        }
    }

    /// <summary>
    /// Loads the asset asynchronously. Result is set even when the asset is missing, so a failed
    /// lookup yields null after a warning.
    /// </summary>
    public override IEnumerator Start(AssetBundle bundle)
    {
        AssetBundleRequest bundleRequest = bundle.LoadAssetAsync<Object>(_name);
        yield return bundleRequest;

        if (bundleRequest.asset == null)
        {
            Debug.LogWarning("[DLC] GameObject '" + _name + "' not found in bundle '" + _url + "'");
        }

        Result = bundleRequest.asset;
    }
}
