// Stand-in for Unity UI Extensions' UnityEngine.UI.Extensions.UILineRenderer (the line mesh is not rebuilt).
namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// A UI graphic drawing a polyline through Points; it only holds the line's settings.
    /// </summary>
    public class UILineRenderer : Graphic
    {
        public bool relativeSize;

        public float LineThickness = 2f;

        public Vector2[] Points = new Vector2[0];
    }
}
