/*
 * Skin entry holding a decor id and a pet id, with an empty Init.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SkinLibItem : BaseLibItem
{
	public int decorId;
	public int petId;
	public override void Init() {
	}
}
