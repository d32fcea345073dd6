/*
 * Adds per-brick animation data and parent object lists to the field animation base for shuffle
 * subclasses; Init here does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseShuffleAnimation : BaseFieldAnimation
{
    protected List<AnimationData> _data;
    protected List<GameObject> _parents;

    public virtual void Init(List<BrickData> bricks, Dictionary<BrickData, BrickView> views, int duration, float middleX, float middleY)
    { 
    }

    protected void ReturnChildren()
    {
        _parents = null;
    }
}
