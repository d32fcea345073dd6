/*
 * A locust receiver marker. Init registers its cell with the swap manager and sets the cell flag.
 * Hide and Show toggle a visibility flag and notify the listener.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class LocustReceiverCED : BaseCellElementData
	{
		/// <summary>
		/// Starts as false and is not written by SaveToObject.
		/// </summary>
		private bool _isVisible;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			field.swapManager.AddLocustReceiverCell(parentCell);
			base.Init(parentCell, field, param);
			_parentCell.hasLocustReceiver = true;
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasLocustReceiver = false;
		}

		public void Hide()
		{
			_isVisible = false;
			if (listener != null)
			{
				listener.OnElementSpecificDataChanged();
			}
		}

		public void Show()
		{
			_isVisible = true;
			if (listener != null)
			{
				listener.OnElementSpecificDataChanged();
			}
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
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
}
