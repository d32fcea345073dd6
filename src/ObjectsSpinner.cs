using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Slot-machine strip: the added images run down through the mask one after another; the last one
/// stops in the middle, and then onDone runs.
/// </summary>
public class ObjectsSpinner : MonoBehaviour
{
    /// <summary>
    /// Distance above and below the middle where images enter and leave.
    /// </summary>
    [SerializeField] private float _distance = 200f;
    [SerializeField] private float _passTime = 0.3f;
    [SerializeField] private float _interval = 0.15f;

    private readonly List<LinearAutoMovingGameObject> _objects = new List<LinearAutoMovingGameObject>();
    private Sequence _sequence;

    public void Add(List<LinearAutoMovingGameObject> objects)
    {
        _objects.AddRange(objects);
    }

    public void Run(Action onDone)
    {
        if (_sequence != null && _sequence.IsActive())
            _sequence.Kill();
        _sequence = null;

        if (_objects.Count == 0)
        {
            if (onDone != null)
                onDone();
            return;
        }

        _sequence = DOTween.Sequence();
        Vector3 top = new Vector3(0, _distance, 0);
        Vector3 bottom = new Vector3(0, -_distance, 0);

        for (int i = 0; i < _objects.Count; i++)
        {
            var item = _objects[i];
            if (i < _objects.Count - 1)
            {
                _sequence.InsertCallback(i * _interval, () => { item.Move(top, bottom, _passTime * 2f, () => { item.gameObject.SetActive(false); }); });
            }
            else
            {
                _sequence.InsertCallback(i * _interval, () => { item.Move(top, Vector3.zero, _passTime, onDone); });
            }
        }
    }

    public void Clear()
    {
        if (_sequence != null && _sequence.IsActive())
            _sequence.Kill();
        _sequence = null;
        _objects.Clear();
    }
}
