using QuickPool;

using UnityEngine;


public class PoolParticleSystemAutoDestroy : MonoBehaviour
{
    ParticleSystem ps;

    // Use this for initialization
    public void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }
    // Update is called once per frame
    public void Update()
    {
        // IsAlive also checks child systems. Once all particles are finished, the object returns
        // to the pool and its scale is reset for the next spawn.
        if (!ps.IsAlive())
        {
            gameObject.Despawn();
            gameObject.transform.localScale = Vector3.one;
        }
    }
}
