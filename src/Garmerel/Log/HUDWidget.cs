using UnityEngine;

namespace Garmerel.Log
{
    /// <summary>
    /// Panel opened by a HUDNode. Initialize runs each time it is shown, Draw every frame while it is
    /// shown, OnDismiss when it closes (subclasses call the base, which hides the panel).
    /// </summary>
    public class HUDWidget : MonoBehaviour
    {
        public HUDNode ParentNode { get; internal set; }

        public virtual void Initialize()
        {
        }

        public virtual void Draw()
        {
        }

        public virtual void OnDismiss()
        {
            gameObject.SetActive(false);
        }

        private void Update()
        {
            Draw();
        }
    }
}
