/*
 * Despawns its game object back to the pool time seconds after OnSpawn starts the coroutine.
 */
using System.Collections;
using UnityEngine;

namespace QuickPool
{
    public class DespawnIn : MonoBehaviour
    {
        public float time;

        public void OnSpawn()
        {
            StartCoroutine("Destroy");
        }

        private IEnumerator Destroy()
        {
            yield return new WaitForSeconds(time);

            gameObject.Despawn();
        }
    }
}
