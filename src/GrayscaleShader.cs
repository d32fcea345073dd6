/*
 * Grays out this object's UI Image: Awake gives it a new grayscale material, and Update copies
 * amount into it every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class GrayscaleShader : MonoBehaviour
{
    [Range(0f, 1f)] public float amount;

    private Image _image;

    void Awake()
    {
        _image = GetComponent<Image>();
        _image.material = new Material(Shader.Find("GarmeRel/Grayscale"));
        _image.material.SetFloat("_EffectAmount", amount);
    }

    void Update()
    {
        _image.material.SetFloat("_EffectAmount", amount);
    }
}
