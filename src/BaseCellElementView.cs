using UnityEngine;

/// <summary>
/// Base of the cell element views. A plain object made with new by CellElementViewFactory; it links
/// itself to its element data as the listener on Load and unlinks on Clear. Visuals are owned by the
/// subclasses, which destroy or despawn them before calling base.Clear.
/// </summary>
public class BaseCellElementView : ICellElementView
{
	protected GameObject _baseAnim;
	protected CellView _view;
	protected BaseCellElementData _element;

	public BaseCellElementView()
	{ }

	public BaseCellElementData Element
	{
		get { return _element; }
	}

	/// <summary>
	/// Base views are not static; shells, webs and sprawlers say otherwise.
	/// </summary>
	public virtual bool IsStatic
	{
		get { return false; }
	}

	public virtual void Load(CellView cellView, BaseCellElementData element)
	{
		_view = cellView;
		_element = element;

		if (_element != null)
		{
			_element.listener = this;
		}
	}

	/// <summary>
	/// Unlinks from the element only while it still points at this view, so a view that took over
	/// the element keeps its link.
	/// </summary>
	public virtual void Clear()
	{
		if (_element != null && _element.listener == this)
		{
			_element.listener = null;
		}

		_element = null;
		_view = null;
	}

	public virtual void OnChangeParentCell(CellView newCell)
	{
		_view = newCell;
	}

	public virtual void OnDestroyed()
	{
	}

	public virtual void OnElementSpecificDataChanged()
	{
	}

	public virtual void OnUpdate()
	{
	}

	/// <summary>
	/// Null while the view has no visual of its own (or its prefab could not be loaded).
	/// </summary>
	public Transform GetBaseAnim()
	{
		return _baseAnim != null ? _baseAnim.transform : null;
	}

	/* Shorthands for the engine's object calls, as the views are not Unity objects themselves. */

	/// <summary>
	/// A missing prefab gives null instead of throwing, so a view without art still loads.
	/// </summary>
	protected static T Instantiate<T>(T original) where T : Object
	{
		return original != null ? Object.Instantiate(original) : null;
	}

	protected static T Instantiate<T>(T original, Transform parent) where T : Object
	{
		return original != null ? Object.Instantiate(original, parent) : null;
	}

	protected static void Destroy(Object obj)
	{
		if (obj != null)
		{
			Object.Destroy(obj);
		}
	}
}
