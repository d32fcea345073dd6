/*
 * Sets an image's width from its height so the image keeps its sprite's proportions, using the
 * override sprite when one is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(AspectRatioFitter))]
public class ImageAspectController : MonoBehaviour {

    private Image _image;

    private void Start() {
        Setup();
    }

    /// <summary>
    /// Public so callers can apply it again after changing the sprite; it changes nothing if the
    /// image or sprite is missing.
    /// </summary>
    public void Setup() {
        _image = GetComponent<Image>();
        if (_image == null) {
            return;
        }

        if (sprite == null) {
            return;
        }

        var aspectRatio = GetComponent<AspectRatioFitter>();
        if (aspectRatio == null) {
            return;
        }

        aspectRatio.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
        aspectRatio.aspectRatio = CalculateRatio();
    }

    private Sprite sprite {
        get {
            if (_image.overrideSprite == null) {
                return _image.sprite;
            }
            return _image.overrideSprite;
        }
    }

    private float CalculateRatio() {
        if (sprite == null) {
            return 1;
        }

        // Example: bounds 200 by 100 give 2, so the width becomes twice the height.
        var result = sprite.bounds.size.x / sprite.bounds.size.y;
        return result;
    }

}
