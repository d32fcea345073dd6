/*
 * Grays out this object's UI Image on demand: the Amount setter loads a grayscale material on
 * first use, then pushes each new value to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGrayscaleShader : MonoBehaviour
{
    [SerializeField]
    [Range(0f, 1f)] private float _amount = 0;
    private Image _image;

    private bool _loaded = false;

    public float Amount
    {
        get
        {
            return _amount;
        }
        set
        {
            // The lazy load makes sure _image exists before ReDraw; Load writes the old amount,
            // then ReDraw applies the new one.
            if (!_loaded)
            {
                Load();
            }

            _amount = value;
            ReDraw();
        }
    }

    public void Load()
    {
        _image = GetComponent<Image>();
        _image.material = new Material(Shader.Find("Custom/UI/Grayscale"));
        _image.material.SetFloat("_EffectAmount", Amount);
        _loaded = true;
    }

    void ReDraw()
    {
        _image.material.SetFloat("_EffectAmount", Amount);
        _image.materialForRendering.SetFloat("_EffectAmount", Amount);
    }
}
