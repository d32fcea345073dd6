// Stand-in for the Rain Maker asset's DigitalRuby.RainMaker.RainScript (weather effects are not rebuilt).
using UnityEngine;

namespace DigitalRuby.RainMaker
{
    /// <summary>
    /// The rain effect component; only its intensity (0 = none, 1 = full) is kept.
    /// </summary>
    public class RainScript : MonoBehaviour
    {
        [Range(0.0f, 1.0f)]
        public float RainIntensity;
    }
}
