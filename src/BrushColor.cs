using UnityEngine;

/// <summary>
/// The paint colour of a brush decor; BrushController gives it to the brush's renderers.
/// </summary>
public class BrushColor : MonoBehaviour
{
    public Color color = Color.white;
}
