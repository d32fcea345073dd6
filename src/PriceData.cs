/*
 * Serialized price entry: a currency id, and a count read from a nested value field.
 */
using System;
using UnityEngine;

[Serializable]
public class PriceData
{
	[Serializable]
	private struct Data {
		public int value;
	}

	[SerializeField] private int _id;
	[SerializeField] private PriceData.Data data;

	public int Count { get { return data.value; } }
	public int Id { get { return _id; } }

}
