using UnityEngine;

/// <summary>
/// Base of the game's persistent managers (MainBehavior, LibraryManager, CutscenesManager).
/// Instance is the live object of type T: the one registered in Awake, else the one found in the
/// loaded scenes, else a new GameObject named after T. The object is kept across scene loads.
/// </summary>
public abstract class SingletonBehavior<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (T) FindObjectOfType(typeof(T));

                if (_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    _instance = go.AddComponent<T>();
                }

                KeepAlive(_instance);
            }

            return _instance;
        }
    }

    /// <summary>
    /// The first object to wake up becomes the instance. A second one (e.g. the Load scene opened
    /// again) removes only itself, so the managers never run twice and the other components on
    /// its GameObject stay.
    /// </summary>
    protected virtual void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
            KeepAlive(_instance);
        }
        else if (_instance != this)
        {
            Destroy(this);
        }
    }

    protected virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Only a root object can survive a scene change, so a child is kept through its root.
    /// </summary>
    private static void KeepAlive(T instance)
    {
        if (instance != null)
        {
            DontDestroyOnLoad(instance.transform.root.gameObject);
        }
    }
}
