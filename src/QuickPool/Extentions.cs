/*
 * Extension methods that forward spawning and despawning of game objects to PoolsManager.
 */
using UnityEngine;

namespace QuickPool
{
    public static class Extentions
    {
        public static GameObject Spawn(this GameObject prefabToSpawn, Vector3 pos, Quaternion rot, bool needDespawnFirst = false)
        {
            return PoolsManager.Spawn(prefabToSpawn, pos, rot, needDespawnFirst);
        }
        public static T Spawn<T>(this GameObject prefabToSpawn, Vector3 pos, Quaternion rot) where T : Component
        {
            // needDespawnFirst is not passed here, and GetComponent returns null when the spawned
            // object has no T.
            return PoolsManager.Spawn(prefabToSpawn, pos, rot).GetComponent<T>();
        }
        public static void Despawn(this GameObject objToDespawn)
        {
            PoolsManager.Despawn(objToDespawn);
        }
    }
}
