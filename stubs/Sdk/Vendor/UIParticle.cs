// Stand-in for the Coffee.UIExtensions package's namespace (UI Particle); the game imports the namespace but calls
// none of its members, so this holds its one component type and nothing else.
using UnityEngine;

namespace Coffee.UIExtensions
{
    /// <summary>
    /// Renders particle systems inside a UI canvas; no member is used by the game.
    /// </summary>
    public class UIParticle : MonoBehaviour
    {
    }
}
