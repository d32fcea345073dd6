/*
 * Spins an object set up from top, bottom and start angle, then moved by angle deltas.
 */
using UnityEngine;

/// <summary>
/// Spinning interface
/// </summary>
public interface ISpinnable {
    bool IsTargeted { get; set; }
    void Initialize(Vector3 top, Vector3 bottom, float startAngle);
    void SetPosition(float angleDelta);
    float CurrentAngle { get; }
}
