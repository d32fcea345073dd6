/*
 * Lets clicks pass through the hider only where a highlight mask lies.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiderController : MonoBehaviour, ICanvasRaycastFilter {
    
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
        return !Hider.Instance.IsPointInHighlightedArea(sp);
    }

}
