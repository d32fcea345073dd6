using UnityEngine;

/// <summary>
/// One goal row of the condition panel (BaseConditionData.listener).
/// </summary>
public interface IConditionItem
{
    void Load(BaseConditionData item);
    void Reload();
    void SpawnEffect();
    Vector3 BubblePosition();
    BaseConditionData ConditionData { get; }
    bool IsDone { get; }
    GameObject gameObject { get; }
}
