/*
 * Pool helpers: CreateRoot makes a named parent object for one pool's instances under a shared
 * Instances object kept under PoolsManager.
 */
using UnityEngine;

namespace QuickPool
{
    public static class Utils
    {
        public static GameObject CreateRoot(string name)
        {
            // The shared container is looked up by name and created only when it is missing; Find
            // skips inactive objects.
            GameObject instances = GameObject.Find("Instances");
            if(instances == null)
            {
                instances = new GameObject("Instances");
                instances.transform.SetParent(PoolsManager.Instance.transform);
            }
            // For the name "Bullet" this adds "Bullet_Root"; each call adds a new root, even if
            // one with that name already exists.
            GameObject rootg = new GameObject(name + "_Root");
            rootg.transform.SetParent(instances.transform);
            return rootg;
        }

        public static int DrawBitMaskField(Rect aPosition, int aMask, System.Type aType, GUIContent aLabel)
        {
            string[] data = System.Enum.GetNames(aType);
            int[] values = System.Enum.GetValues(aType) as int[];
            int val = aMask;
            return val;
        }
    }
}
