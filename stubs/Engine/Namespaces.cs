// Stand-in for the small engine namespaces src/ imports: UnityEngine.Assertions and UnityEngine.PlayerLoop (engine not rebuilt).
namespace UnityEngine.Assertions
{
    /// <summary>Unity's assertions (the namespace is only imported by src/).</summary>
    public static class Assert
    {
    }
}

namespace UnityEngine.PlayerLoop
{
    /// <summary>Names of Unity's player loop phases (only imported by src/).</summary>
    public struct Initialization
    {
    }
}
