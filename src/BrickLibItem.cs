/*
 * Brick entry carrying a points value; Init does nothing.
 */
using System;
[Serializable]
public class BrickLibItem : BaseLibItem
{
    public int points;

    public override void Init()
    {
    }
}
