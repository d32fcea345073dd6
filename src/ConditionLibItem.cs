/*
 * A library item type whose Init does nothing when its library loads.
 */
using System;
using UnityEngine;

[Serializable]
public class ConditionLibItem : BaseLibItem 
{
	public ConditionLibItem(){}
	public override void Init()
	{
	}
}
