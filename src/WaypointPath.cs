/*
 * Stores a serialized color and a list of linked WaypointPath components, the other points of the
 * path.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaypointPath : MonoBehaviour
{
    [SerializeField] private Color _color;
    public List<WaypointPath> wayPointArray = new List<WaypointPath>();
    private readonly Vector3 _v = new Vector3(0.5f, 1, 0);


    private void OnDrawGizmos()
    {
    }
}
