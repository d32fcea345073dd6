/*
 * Two cell elements for the caterpillar: the receiver and the road each set their own flag on the
 * parent cell in Init, and the receiver clears its flag on removal. A road cell also keeps Exit,
 * Order and RoadId from its parameters and writes them back in SaveToObject.
 */
using UnityEngine;

/// <summary>
/// Ячейка - Приемник гусеницы
/// </summary>

public class CaterpillarReceiverCED : BaseCellElementData
{
	public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
	{
		base.Init(parentCell, field, param);
		_parentCell.hasCaterpillarReceiver = true;
	}

	public override void OnRemovedFromCell()
	{
		_parentCell.hasCaterpillarReceiver = false;
	}

	public override CEDParamStruct SaveToObject()
	{
		return new CEDParamStruct { id = _libItem.id };
	}
}


/// <summary>
/// Ячейка дороги гусеницы (CaterpillarRoad)
/// </summary>

public class CaterpillarRoadCED : BaseCellElementData
{
	public ICaterpillarRoadListener roadListener;


	/// <summary>
	/// These are set only in Init from the parameters, so they round-trip through SaveToObject.
	/// </summary>
	public int Exit { get; private set; }
	public int Order { get; private set; }
	public int RoadId { get; private set; }

	public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
	{
		base.Init(parentCell, field, param);

		_parentCell.hasCaterpillarRoad = true;

		Exit = param.Exit;
		Order = param.Order;
		RoadId = param.RoadId;
	}

	public CellData GetCell()
	{
		return _parentCell;
	}

	public override CEDParamStruct SaveToObject()
	{
		return new CEDParamStruct {
			id = _libItem.id,
			Exit = Exit,
			Order = Order,
			RoadId = RoadId
		};
	}
}
