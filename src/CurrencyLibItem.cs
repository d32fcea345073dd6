/*
 * A currency library item whose Init, called on loading, does nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class CurrencyLibItem : BaseLibItem 
{
	public CurrencyLibItem():base()
	{
	}
	public override void Init()
	{
	}
}
