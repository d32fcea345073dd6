/*
 * Keeps items in a dictionary by id, filled by Init from an array and read by lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class BaseLibrary
{
	
	public Dictionary<int, BaseLibItem> itemsDict = new Dictionary<int, BaseLibItem>();

	public void Init<T>(T[] itemsArr)
	{
		if(null == itemsArr)
			return;
		foreach(var iArr in itemsArr)
		{
			var item = iArr as BaseLibItem;
			item.Init();
			try	{
				// Add throws on a repeated id, so the first item with that id is kept and the
				// later one is only logged.
				itemsDict.Add(item.id, item);
			}	catch	{
				Debug.LogWarning(typeof(T) + " with id " + item.id + " already exists!");
			}
		}
	}

	protected List<T> GetItems<T>()
	{
		var rez = new List<T>();
		foreach(var i in itemsDict)
		{
			if(null == i.Value)
				continue;
			if(i.Value is T) 
			{
				rez.Add((T)Convert.ChangeType(i.Value, typeof(T)));
			}
		}
		return rez;
	}
	public BaseLibItem GetBaseItem(int id)
	{
		// Unknown ids give null.
		return itemsDict.ContainsKey(id) ? itemsDict[id] : null;
	}

	public virtual void Clear()
	{
		itemsDict.Clear();
	}
}
