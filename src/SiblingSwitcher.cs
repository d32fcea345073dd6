/*
 * Lets callers change this object's order among its parent's children.
 */
using UnityEngine;

public class SiblingSwitcher : MonoBehaviour
{
    public void SetSiblingIndex(int index)
    {
        GetComponent<Transform>().SetSiblingIndex(index);
    }
}
