using System.Collections.Generic;
using UnityEngine;

namespace QuickPool
{
    /// <summary>
    /// One pool per prefab. Spawn hands out a free instance of the prefab (or a new one) at the given
    /// place, active; Despawn deactivates an instance and keeps it under its pool root for the next
    /// Spawn. An object that no pool made is destroyed by Despawn instead.
    /// Pool roots live under "Instances" below this object, which is kept across scene loads; spawned
    /// objects that callers move into a scene go away with that scene and are skipped later.
    /// </summary>
    public class PoolsManager : MonoBehaviour
    {
        private sealed class Pool
        {
            public GameObject prefab;
            public GameObject root;
            public readonly List<GameObject> free = new List<GameObject>();
            public readonly List<GameObject> spawned = new List<GameObject>();
        }

        private static PoolsManager _instance;

        private readonly Dictionary<GameObject, Pool> _poolsByPrefab = new Dictionary<GameObject, Pool>();
        private readonly Dictionary<GameObject, Pool> _poolsByInstance = new Dictionary<GameObject, Pool>();

        /// <summary>
        /// Found in the loaded scenes, or made on first use.
        /// </summary>
        public static PoolsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PoolsManager>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("PoolsManager").AddComponent<PoolsManager>();
                    }
                    DontDestroyOnLoad(_instance.transform.root.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns null for a null prefab. With needDespawnFirst the oldest live instance is taken
        /// back and reused when the pool has no free one, so the prefab is never on screen twice.
        /// </summary>
        public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot, bool needDespawnFirst = false)
        {
            if (prefab == null)
            {
                return null;
            }
            return Instance.SpawnInstance(prefab, pos, rot, needDespawnFirst);
        }

        public static void Despawn(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            Instance.DespawnInstance(obj);
        }

        private GameObject SpawnInstance(GameObject prefab, Vector3 pos, Quaternion rot, bool needDespawnFirst)
        {
            Pool pool = GetPool(prefab);
            pool.spawned.RemoveAll(o => o == null);

            GameObject obj = TakeFree(pool);
            if (obj == null && needDespawnFirst)
            {
                if (pool.spawned.Count > 0)
                {
                    DespawnInstance(pool.spawned[0]);
                    obj = TakeFree(pool);
                }
            }

            if (obj == null)
            {
                obj = Instantiate(prefab, pool.root.transform);
                obj.name = prefab.name;
                _poolsByInstance[obj] = pool;
            }

            obj.transform.position = pos;
            obj.transform.rotation = rot;
            obj.SetActive(true);
            pool.spawned.Add(obj);

            DespawnIn despawnIn = obj.GetComponent<DespawnIn>();
            if (despawnIn != null)
            {
                despawnIn.OnSpawn();
            }

            return obj;
        }

        private void DespawnInstance(GameObject obj)
        {
            Pool pool;
            if (!_poolsByInstance.TryGetValue(obj, out pool))
            {
                Destroy(obj);
                return;
            }

            pool.spawned.Remove(obj);
            if (pool.free.Contains(obj))
            {
                return;
            }

            obj.SetActive(false);
            obj.transform.SetParent(pool.root.transform, false);
            pool.free.Add(obj);
        }

        private Pool GetPool(GameObject prefab)
        {
            Pool pool;
            if (!_poolsByPrefab.TryGetValue(prefab, out pool) || pool.root == null)
            {
                pool = new Pool { prefab = prefab, root = Utils.CreateRoot(prefab.name) };
                _poolsByPrefab[prefab] = pool;
            }
            return pool;
        }

        /// <summary>
        /// Instances destroyed with a scene are dropped on the way.
        /// </summary>
        private GameObject TakeFree(Pool pool)
        {
            while (pool.free.Count > 0)
            {
                GameObject obj = pool.free[pool.free.Count - 1];
                pool.free.RemoveAt(pool.free.Count - 1);
                if (obj != null)
                {
                    return obj;
                }
                _poolsByInstance.Remove(obj);
            }
            return null;
        }
    }
}
