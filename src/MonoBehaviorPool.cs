using UnityEngine;

/// <summary>
/// A pool of components of type T. BaseFieldView declares one for the brick views but spawns them
/// through PFPoolManager ("brick_view"), so nothing fills or reads it.
/// </summary>
public class MonoBehaviorPool<T> where T : MonoBehaviour
{
}
