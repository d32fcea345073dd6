using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board in a rewind snapshot: bricks and cell elements with their cells as Vector2(row, col)
/// in parallel lists, and the state of the managers.
/// </summary>
public class FieldSaveData
{
    public List<BrickParams> bricks;
    public List<Vector2> brickCells;
    public List<CEDParamStruct> elements;
    public List<Vector2> elementCells;
    public FogSaveData fog;
    public GeneratorSaveData locust;
    public GeneratorSaveData fly;
    public GeneratorSaveData star;
    public GeneratorSaveData fish;
    public GeneratorSaveData bailer;
    public GeneratorSaveData additionalTime;
    public GeneratorSaveData rune;
    public GeneratorSaveData timerBombs;
}
