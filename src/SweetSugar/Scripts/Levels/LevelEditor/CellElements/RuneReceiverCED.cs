/*
 * Marks its cell as a rune receiver on Init and clears the cell flag when removed. Only the
 * library id is saved.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class RuneReceiverCED : BaseCellElementData
	{
		public override void OnRemovedFromCell()
		{
			_parentCell.hasRuneReceiver = false;
		}

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_parentCell.hasRuneReceiver = true;
		}

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
			};
		}
	}
}
