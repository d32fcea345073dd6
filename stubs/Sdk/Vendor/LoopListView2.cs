// Stand-in for the SuperScrollView asset's namespace; the game imports it but calls none of its members, so this
// holds its list view component type and nothing else.
using UnityEngine;

namespace SuperScrollView
{
    /// <summary>
    /// The asset's recycling list view; no member is used by the game.
    /// </summary>
    public class LoopListView2 : MonoBehaviour
    {
    }
}
