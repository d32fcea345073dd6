/*
 * Blurs the camera's rendered image: Start builds a material from the assigned shader, Update
 * pushes amount into it each frame, and OnRenderImage blits through it.
 */
using System;
using UnityEngine;

public class BlurShader : MonoBehaviour
{
    public Shader shader;

    [Range(0f, 0.02f)]
    public float amount = 0f;

    private Material _mat;

    void Start()  
    {
        _mat = new Material(shader);
        _mat.SetFloat("_BlurAmount", amount);
    }
 
    void Update()
    {
        _mat.SetFloat("_BlurAmount", amount);
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)     
    {
        Graphics.Blit(src, dest, _mat);
    }
}
