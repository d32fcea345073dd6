/*
 * Cell element entry whose Layer is parsed from the serialized position string on every read;
 * int.Parse throws if that string is null or not a whole number.
 */
using System;
[Serializable]
public class CellElementLibItem : BaseLibItem
{
    [UnityEngine.SerializeField] private string position;
    public int points;

    public override void Init()
    {
    }

    public int Layer { get { return int.Parse(position); } }
}
