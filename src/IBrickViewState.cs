using UnityEngine;

/// <summary>
/// View behaviour of a brick by kind, popped by BrickViewStateFactory; BrickView forwards its data
/// events to it.
/// </summary>
public interface IBrickViewState
{
    void Load(BrickData brick, BrickView view);
    void Clear();
    IBrickViewState PushToPool();
    void OnBrickBlow(bool isForcedSimple);
    void OnBrickHit();
    void OnBrickLand();
    void OnColorChanged();
    void OnStateSpecificDataChanged();
    void OnHintStart();
    void OnHintEnd();
    void DespawnStateObject();
}
