// Stand-in for Lean Touch's Lean.LeanFinger (the old version kept in namespace Lean); touch input is not rebuilt.
using UnityEngine;

namespace Lean
{
    /// <summary>
    /// One finger on the screen: how long it has been down, its last swipe, and its screen position
    /// projected through the main camera.
    /// </summary>
    public class LeanFinger
    {
        public float Age;

        public Vector2 SwipeDelta;

        public Vector2 ScreenPosition;

        public Ray GetRay(Camera camera = null)
        {
            if (camera == null)
                camera = Camera.main;
            if (camera != null)
                return camera.ScreenPointToRay(ScreenPosition);
            return default(Ray);
        }

        public Vector3 GetWorldPosition(float distance, Camera camera = null)
        {
            if (camera == null)
                camera = Camera.main;
            if (camera != null)
                return camera.ScreenToWorldPoint(new Vector3(ScreenPosition.x, ScreenPosition.y, distance));
            return default(Vector3);
        }
    }
}
