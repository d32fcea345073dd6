using UnityEngine;

/// <summary>
/// Counter component of the win window. The window only holds a reference to it.
/// </summary>
public class CountUpdater : MonoBehaviour
{
}
