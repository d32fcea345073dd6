/*
 * Hooks the camera's render-image callback and exposes a material field.
 */
using UnityEngine;

public class TestCameraEffect : MonoBehaviour {

    public Material _material;

    void OnRenderImage(RenderTexture source, RenderTexture destination) 
    {
    }
}
