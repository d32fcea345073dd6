/*
 * Snapshot of a level: score, field and condition data, and a turn flag.
 */
using UnityEngine;

public struct LevelSaveData {
	public int score;
	public FieldSaveData field;
	public ConditionSaveData conditions;
	public bool needsTurnIncrement;
}
