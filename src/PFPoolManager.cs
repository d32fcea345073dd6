using System.Collections.Generic;
using QuickPool;
using UnityEngine;

/// <summary>
/// Spawns pooled objects by prefab name ("brick_2", "bomb_3", "brick_view", "line", "bubble",
/// "PetTextBubblePanel" ...). The prefabs are the ones listed on this component; Load indexes them
/// by name. Instances come from and go back to the QuickPool pools, so gameObject.Despawn() returns
/// them. An unknown name gives null.
/// </summary>
public class PFPoolManager : MonoBehaviour
{
    private static PFPoolManager _instance;

    [SerializeField] private List<GameObject> _prefabs = new List<GameObject>();

    private readonly Dictionary<string, GameObject> _prefabsByName = new Dictionary<string, GameObject>();
    private bool _isLoaded;

    /// <summary>
    /// The manager of the loaded scenes (the level and the news scenes carry one), or an empty one
    /// made on first use, which knows no prefab.
    /// </summary>
    public static PFPoolManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PFPoolManager>();
                if (_instance == null)
                {
                    _instance = new GameObject("PFPoolManager").AddComponent<PFPoolManager>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Indexes the listed prefabs by name; with two of one name the later one wins. Called by the
    /// views that spawn from the pool; calling it again re-reads the list.
    /// </summary>
    public void Load()
    {
        _prefabsByName.Clear();
        foreach (GameObject prefab in _prefabs)
        {
            if (prefab != null)
            {
                _prefabsByName[prefab.name] = prefab;
            }
        }
        _isLoaded = true;
    }

    /// <summary>
    /// The instance is active and placed as its prefab is. With underPoolRoot it stays under its
    /// pool root (callers that only set a world position rely on that); without, it is taken out
    /// to the scene root for the caller to parent it.
    /// </summary>
    public GameObject Spawn(string name, bool underPoolRoot = true)
    {
        if (!_isLoaded)
        {
            Load();
        }

        GameObject prefab;
        if (name == null || !_prefabsByName.TryGetValue(name, out prefab) || prefab == null)
        {
            Debug.LogWarning("[PFPoolManager] no prefab '" + name + "' in the pool");
            return null;
        }

        GameObject obj = PoolsManager.Spawn(prefab, prefab.transform.position, prefab.transform.rotation);
        if (!underPoolRoot)
        {
            obj.transform.SetParent(null, true);
        }
        return obj;
    }

    /// <summary>
    /// Null when the name is unknown or the object has no T.
    /// </summary>
    public T Spawn<T>(string name) where T : Component
    {
        GameObject obj = Spawn(name);
        return obj != null ? obj.GetComponent<T>() : null;
    }
}
