using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The coloured parts (petals) of the flower in the pot goal row, set in the inspector. They all
/// take the goal's current colour.
/// </summary>
public class FlowerParts : MonoBehaviour
{
    [SerializeField]
    private Image[] _parts;

    public void SetColor(ColorLibItem color)
    {
        if (color == null || _parts == null)
        {
            return;
        }

        Color tint = color.GetColor();
        foreach (Image part in _parts)
        {
            if (part != null)
            {
                part.color = tint;
            }
        }
    }
}
