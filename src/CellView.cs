/*
 * Holds the visuals of one field cell. It creates two empty GameObjects, a front layer and a back
 * layer, that element views attach to, and it keeps each element view in a list and in a
 * dictionary keyed by its data object. Load registers this object as the cell data's listener and
 * builds the views through CellElementViewFactory; after that, the data's OnCellElementAdded and
 * OnCellElementRemoved calls keep the views in step. A view moving between cells leaves through
 * TransferCellElementOut on the old cell and enters through TransferCellElementIn on the new one.
 * Clear clears every view and detaches the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class CellView : ICellDataListener
{
	public FieldView fieldView;
	public CellData data;
	public Transform frontLayer;
	public Transform backLayer;

	private List<ICellElementView> _elementViews;
	/// <summary>
	/// Kept in step with _elementViews: every add and remove below updates both collections.
	/// </summary>
	private Dictionary<BaseCellElementData, ICellElementView> _elementViewsByData;

	public CellView(CellData cell, BaseFieldView fieldView)
	{
		data = cell;
		// Stored through an "as" cast, so passing a BaseFieldView that is not a FieldView leaves
		// fieldView null.
		this.fieldView = fieldView as FieldView;
		frontLayer = new GameObject().transform;
		// The name carries row and column, for example "[2,5] front layer".
		frontLayer.name = $"[{data.row},{data.col}] front layer";
		backLayer = new GameObject().transform;
		backLayer.name = $"[{data.row},{data.col}] back layer";
		_elementViews = new List<ICellElementView>();
		_elementViewsByData = new Dictionary<BaseCellElementData, ICellElementView>();
	}

	public void Load()
	{
		data.listener = this;
		LoadElements();
	}

	public ICellElementView GetElementView(int row, int col, Type type)
	{
		if (_elementViewsByData == null)
		{
			return null;
		}

		// Searches a copy of the keys in order and returns the first element whose row, column and
		// exact runtime type all match; a subclass of the requested type does not match.
		BaseCellElementData foundedData = _elementViewsByData.Keys.ToList().Find(o => o.GetRow() == row && o.GetCol() == col && o.GetType() == type);

		if (foundedData == null)
		{
			return null;
		}

		return _elementViewsByData[foundedData];
	}

	public Dictionary<BaseCellElementData, ICellElementView> GetElementsViews()
	{
		return _elementViewsByData;
	}

	private void LoadElements()
	{
		// Iterates from the last element to the first, so views are created and loaded in reverse
		// list order.
		for (var i = data.elements.Count - 1; i >= 0; i--)
		{
			BaseCellElementData element = data.elements[i];
			ICellElementView elementView = CellElementViewFactory.Create(element);

			if (elementView == null)
			{
				continue;
			}

			_elementViews.Add(elementView);
			_elementViewsByData[element] = elementView;
			elementView.Load(this, element);
		}
	}

	public void SetPos(float x, float y)
	{
		// y is negated, so each successive row sits lower on screen in Unity's y-up space.
		frontLayer.localPosition = new Vector3(x, -y);
		backLayer.localPosition = new Vector3(x, -y);
	}

	public void UnlinkCellElementView(ICellElementView elementView, BaseCellElementData element)
	{
		// Unlike OnCellElementRemoved, this does not Clear the view; ColorShellCEV uses it to
		// leave the cell while it finishes its own animation.
		_elementViewsByData.Remove(element);
		_elementViews.Remove(elementView);
	}

	public void OnCellStateChange(bool primary)
	{
	}

	public ICellElementView TransferCellElementOut(BaseCellElementData element)
	{
		_elementViewsByData.TryGetValue(element, out var elementViews);
		if (elementViews == null)
		{
			return null;
		}

		_elementViewsByData.Remove(element);
		_elementViews.Remove(elementViews);

		return elementViews;
	}

	public void TransferCellElementIn(BaseCellElementData element, ICellElementView elementView)
	{
		if (elementView == null)
		{
			return;
		}

		// Transferring in the same element and view pairing again does nothing, which avoids a
		// duplicate list entry.
		if (_elementViewsByData.ContainsKey(element) && _elementViewsByData[element] == elementView)
		{
			return;
		}

		if (_elementViewsByData.ContainsKey(element))
		{
			// A different view already bound to this element is cleared before the new one takes
			// its place in the dictionary.
			_elementViewsByData[element].Clear();
		}

		_elementViews.Add(elementView);
		_elementViewsByData[element] = elementView;
		// Lets the moved view point its own cell reference at this cell; FlyCEV and FogCEV rely on
		// this.
		elementView.OnChangeParentCell(this);
	}

	public void OnCellElementRemoved(BaseCellElementData element)
	{
		if (element == null)
		{
			return;
		}
		
		if (!_elementViewsByData.ContainsKey(element))
		{
			return;
		}

		ICellElementView elementView = _elementViewsByData[element];
		_elementViewsByData.Remove(element);
		_elementViews.Remove(elementView);
		elementView.Clear();
	}

	public void OnCellElementAdded(BaseCellElementData element)
	{
		// Repeated add notifications for the same element are ignored.
		if (_elementViewsByData.ContainsKey(element))
		{
			return;
		}

		ICellElementView elementView = CellElementViewFactory.Create(element);

		if (elementView == null)
		{
			return;
		}

		_elementViews.Add(elementView);
		_elementViewsByData[element] = elementView;
		elementView.Load(this, element);
	}

	public void Clear()
	{
		foreach (ICellElementView view in _elementViews)
		{
			view.Clear();
		}

		_elementViews.Clear();
		_elementViewsByData.Clear();
		// Detaching the listener stops the data from calling back into views that have been
		// cleared.
		data.listener = null;
	}
}
