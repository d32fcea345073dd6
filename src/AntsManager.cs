/*
 * Spawns a batch of ants around a target with staggered delays and keeps them in a list; Despawn
 * fades them all out and then destroys this object, taking the parented shadows with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AntsManager : MonoBehaviour
{
    [SerializeField] private GameObject _antPrefab;
    public GameObject _antShadow;
    private Transform _targetForAnts;

    private List<AntController> _ants = new List<AntController>();
    
    public void Load(Transform targetForAnts)
    {
        _targetForAnts = targetForAnts;
        for (int i = 0; i < UnityEngine.Random.Range(7, 11); i++)
        {
            // Spawn i waits i × 0.4 s, e.g. i = 3 appears after 1.2 s.
            StartCoroutine(SpawnNewAnt(i * 0.4f));
        }
    }

    private IEnumerator SpawnNewAnt(float delay)
    {
        yield return new WaitForSeconds(delay);
        var ant = Instantiate(_antPrefab, transform).GetComponent<AntController>();
        _ants.Add(ant);
        ant.Load(_targetForAnts);
    }

    public void Despawn()
    {
        for(int i = 0; i < _ants.Count; i++)
        {
            _ants[i].Despawn();
        }
        StartCoroutine(DestroyEnumerator());
    }

    private IEnumerator DestroyEnumerator()
    {
        // 5 s outlasts an ant's slowest fade: up to 3.5 s delay plus 1 s.
        yield return new WaitForSeconds(5);
        Destroy(gameObject);
    }
}
