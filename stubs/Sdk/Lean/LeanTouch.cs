// Stand-in for Lean Touch's Lean.LeanTouch (the old version kept in namespace Lean); touch input is not rebuilt.
using System;
using UnityEngine;

namespace Lean
{
    /// <summary>
    /// The touch hub component (on the scene's "LeanTouch" object) and its static finger events.
    /// This machine has no touches, so no event fires unless a test invokes one.
    /// </summary>
    public class LeanTouch : MonoBehaviour
    {
        public static Action<LeanFinger> OnFingerDown;

        public static Action<LeanFinger> OnFingerUp;

        public static Action<LeanFinger> OnFingerDrag;

        public static Action<LeanFinger> OnFingerSwipe;

        /// <summary>
        /// True while a finger is over a GUI element; with no fingers, never.
        /// </summary>
        public static bool GuiInUse
        {
            get { return false; }
        }

        /// <summary>
        /// Forgets the fingers being tracked, so a drag that began on GUI does not pan; there are none to forget.
        /// </summary>
        public void ResetValues(bool resetFingers)
        {
        }
    }
}
