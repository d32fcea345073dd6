/*
 * Downloads a list of bundles through DLCManager with a bounded number in flight, starting the
 * next item each time one finishes, and reports combined progress. Completion fires once every
 * item has loaded; a failure only calls onError.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParallelBundleLoader
{
    private const int PARALLEL_COUNT = 5;
    
    private List<IBundleLoadable> _loadables;
    private System.Action _onDone;
    private System.Action _onError;
    private System.Action<int, float> _onProgress;
    
    private int _loadedCount;
    private float _progress;
    private int _index;
    private bool _ignoreEmptyAsset;

    public ParallelBundleLoader(List<IBundleLoadable> loadables, System.Action onDone, System.Action onError = null, System.Action<int, float> onProgress = null, bool ignoreEmptyAsset = false)
    {
        _loadables = loadables;
        _onDone = onDone;
        _onError = onError;
        _onProgress = onProgress;
        _ignoreEmptyAsset = ignoreEmptyAsset;
    }

    /// <summary>
    /// 0 - no limit
    /// </summary>
    public void StartLoading(int maxParallelCount = -1)
    {
        // -1 means up to five at once (fewer for short lists), 0 means all at once, and any other
        // value is used as given.
        if (maxParallelCount == -1)
        {
            maxParallelCount = System.Math.Min(PARALLEL_COUNT, _loadables.Count);
        }
        else if (maxParallelCount == 0)
        {
            maxParallelCount = _loadables.Count;
        }

        // An empty list completes at once.
        if (_loadables.Count == 0)
        {
            _onDone();
            return;
        }

        _index = 0;
        for (int i = 0; i < maxParallelCount && _index < _loadables.Count; i++)
        {
            LoadAsset(_loadables[_index]);
            _index++;
        }
        // _index is left on the last started item, so the increment in OnAssetLoaded points at the
        // first unstarted one. With 8 items and 5 slots, items 0 to 4 start and _index ends at 4;
        // the first completion then starts item 5.
        _index--;
    }

    private void LoadAsset(IBundleLoadable loadable)
    {
        float prevProgress = 0.0f;
        string assetLink = loadable.GetLink();
        DLCManager.DownloadAssetBundle(loadable.GetID(), assetLink, 0, obj =>
        {
            // The bool overload is used, and false means no bundle was obtained. With
            // ignoreEmptyAsset, an empty link counts as loaded. Otherwise the failure neither
            // counts toward completion nor starts another item.
            if (!obj)
            {
                if (_ignoreEmptyAsset)
                {
                    if (assetLink == string.Empty || assetLink == null)
                    {
                        Debug.LogWarning("loadable asset is empty, IGNORE IT");
                        OnAssetLoaded();
                        return;
                    }
                }
                
                Debug.Log("Download error " + loadable.GetType() + " id " + loadable.GetID());

                if (_onError != null) _onError();
                return;
            }
            OnAssetLoaded();
        }, www =>
        {
            // Each download replaces its previous contribution, so _progress stays the sum of the
            // latest fraction reported by every running download.
            _progress -= prevProgress;
            _progress += www.progress;
            prevProgress = www.progress;
            if (_onProgress != null) _onProgress(_loadedCount, _progress);
        });
    }

    private void OnAssetLoaded()
    {
        _loadedCount++;
        _index++;
        // Removes the finished download's share, which is 1 if its last report was complete.
        _progress--;

        if (_index < _loadables.Count)
        {
            LoadAsset(_loadables[_index]);
        }

        if (_loadedCount == _loadables.Count)
        {
            _onDone();
        }
    }
}
