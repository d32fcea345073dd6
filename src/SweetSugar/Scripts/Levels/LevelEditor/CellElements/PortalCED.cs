/*
 * Marks a portal element as an entrance or an exit based on the cell's portal links. PortalData
 * pairs an in cell with an out cell and holds a closed flag.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public sealed class PortalCED : BaseCellElementData
	{
		public bool isPortalIn;

		public bool isPortalOut;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			// A bottom portal wins when both links exist. With neither link, both flags stay
			// false.
			if (parentCell.bottomPortal != null)
			{
				isPortalIn = true;
			}
			else if (parentCell.topPortal != null)
			{
				isPortalOut = true;
			}
		}

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
			};
		}
	}

	public sealed class PortalData
	{
		public CellData inCell;

		public CellData outCell;

		public bool isClosed;
	}
}
