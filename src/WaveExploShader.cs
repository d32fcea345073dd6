using UnityEngine;

public class WaveExploShader : MonoBehaviour
{
    public Shader shader;
    public Material mat;

    public float radius;
    // Start is called before the first frame update
    void Start()
    {
        mat = new Material(shader);
    }

    // Update is called once per frame
    void Update()
    {
        // Sent every frame so that radius can be animated by other scripts or the inspector.
        mat.SetFloat("_Radius", radius);
    }

    /// <summary>
    /// Runs only when this component is on a camera; the full image is redrawn through mat.
    /// </summary>
    void OnRenderImage(RenderTexture src, RenderTexture dest){
        Graphics.Blit(src, dest, mat);
    }
}
