/*
 * Marks its cell as holding a pregenerated nut and hands the nut to any shell leaf already on the
 * cell. A leaf added later reads hasPregeneratedNut instead.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class PregeneratedNutCED : BaseCellElementData
	{
		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			if (parentCell.hasShellLeaf)
			{
				(parentCell.GetElementData(typeof (ShellLeafCED)) as ShellLeafCED).AddNut();
			}
			_parentCell.hasPregeneratedNut = true;
		}
	}
}
