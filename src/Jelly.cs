/*
 * Gives this object's UI Graphic a new material from the GarmeRel/Jelly shader in Awake, then
 * copies speed, amount and distance into it every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Jelly : MonoBehaviour
{
    [Range(0.1f, 10f)][SerializeField] private float _speed;
    [Range(0.1f, 10f)][SerializeField]private float _amount;
    [Range(0f, 50f)] [SerializeField] private float _distance;

    private Graphic _graphic;
    [SerializeField] private int _renderQueue = 3000;

    void Awake()
    {
        _graphic = GetComponent<Graphic>();
        _graphic.material = new Material(Shader.Find("GarmeRel/Jelly"));
        _graphic.material.SetFloat("_Speed", _speed);
        _graphic.material.SetFloat("_Amount", _amount);
        _graphic.material.SetFloat("_Distance", _distance);
        // The render queue is set only here, so changing _renderQueue after Awake has no effect,
        // unlike the three floats.
        _graphic.material.renderQueue = _renderQueue;
    }

    void Update()
    {
        _graphic.material.SetFloat("_Speed", _speed);
        _graphic.material.SetFloat("_Amount", _amount);
        _graphic.material.SetFloat("_Distance", _distance);
    }
}
