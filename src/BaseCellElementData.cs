/// <summary>
/// Base for elements attached to a cell. Init stores the owning cell and field. When param.id is
/// nonzero it looks up a library item and takes layer from it, and a negative layer marks the
/// element as front. Subclasses override the virtual hooks. In the base class OnRemovedFromCell and
/// OnChangeParentCell do nothing, TakeHit returns false, swapping is allowed and SaveToObject
/// returns null. GetCol and GetRow read the parent cell, so they need Init and must not run after
/// Clear.
/// </summary>
public class BaseCellElementData
{
	public ICellElementView listener;

	protected CellData _parentCell;

	protected FieldData _field;

	/// <summary>
	/// Перед ячейкой или за ней.
	/// </summary>
	public bool isFront;

	protected CellElementLibItem _libItem;

	protected bool _isPregenerated;

	public int layer;

	public bool blocksBricks;

	public bool blocksCrystal;

	public virtual void Init(CellData parentCell, FieldData field, CEDParamStruct param)
	{
		_parentCell = parentCell;
		_field = field;

		int tid = param.id;
		if (tid != 0)
		{
			_libItem = CellElementLibrary.Instance.GetItem(tid);

			if (_libItem != null)
			{
				layer = _libItem.Layer;

				isFront = layer < 0;// -1 - перед ячейкой поверх всего , 1 под кирпичом в ячейке.
			}
		}

		_isPregenerated = param.isPregenerated;
	}

	public virtual void OnRemovedFromCell()
	{
		
	}

	public virtual void OnChangeParentCell(CellData newCell)
	{
		
	}

	public int GetCol()
	{
		return _parentCell.col;
	}

	public int GetRow()
	{
		return _parentCell.row;
	}

	public virtual void Clear()
	{
		_parentCell = null;
		_field = null;
	}

	public virtual bool TakeHit(int hitType, ColorLibItem hitColor)
	{
		return false;
	}

	public virtual bool IsAllowSwap
	{
		get
		{
			return true;
		}
	}

	public virtual int Score
	{
		get
		{
			return _libItem.points;
		}
	}

	public virtual CEDParamStruct SaveToObject()
	{
		return null;
	}
	public virtual FieldData Field
	{
		get
		{
			return _field;
		}
	}
}
