using System;
using UnityEngine;

/// <summary>
/// targetTimestamp is compared with DorbeVan.GetTimestamp(), and the difference is read as seconds.
/// </summary>
public class CountdownPanelData
{
	public string iconSpritePath;
	public int targetTimestamp;
	public Transform targetTransform;
	public Action OnHide;
}
