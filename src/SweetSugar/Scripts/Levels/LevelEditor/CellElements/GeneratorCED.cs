/*
 * A generator marker on a cell that can hand out a fixed sequence of colors. Init parses a
 * comma-separated id list such as "3,5,7" into library items and restores the read position from
 * predefIndex. GetNextPredefinedColor and PeekAtNextPredefinedColor read from that sequence, and
 * HasPredefinedColors reports whether any colors remain. SaveToObject writes the list and the
 * position back.
 */
using System.Collections.Generic;
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class GeneratorCED : BaseCellElementData
	{
		private bool _canGenerateRunes;

		private List<ColorLibItem> _predefinedColors;

		private int _nextPredefinedColorIndex;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_parentCell.hasGenerator = true;
			_parentCell.generator = this;
			_canGenerateRunes = param.generatesRunes > 0;
			// The index stays at -1 when no color list is given.
			_nextPredefinedColorIndex = -1;
			string predefinedColorIds = param.predefinedColors;
			if (!string.IsNullOrEmpty(predefinedColorIds))
			{
				string[] ids = predefinedColorIds.Split(new char[] {',',});
				if (ids.Length > 0)
				{
					_predefinedColors = new List<ColorLibItem>();
					for (int i = 0; i < ids.Length; i++)
					{
						_predefinedColors.Add(ColorLibrary.Instance.GetItem(int.Parse(ids[i])));
						if (_predefinedColors[i] == null)
						{
							// An id with no library item aborts Init. A non-numeric id already
							// fails in int.Parse.
							throw new System.Exception("Bad color ID " + ids[i]);
						}
					}

					_nextPredefinedColorIndex = param.predefIndex;
				}
			}
		}

		public bool HasPredefinedColors
		{
			get { return _predefinedColors != null && _nextPredefinedColorIndex < _predefinedColors.Count; }
		}

		/// <summary>
		/// Returns the color at the current index and then advances the index. At index 0 it
		/// returns the first color and leaves the index at 1. Past the end, the List indexer
		/// throws; HasPredefinedColors tells whether a color is left.
		/// </summary>
		public ColorLibItem GetNextPredefinedColor()
		{
			_nextPredefinedColorIndex += 1;
			return _predefinedColors[_nextPredefinedColorIndex - 1];
		}

		public CellData ParentCell
		{
			get
			{
				return _parentCell;
			}
		}

		public ColorLibItem PeekAtNextPredefinedColor()
		{
			return _predefinedColors[_nextPredefinedColorIndex];
		}

		public bool CanGenerateRunes
		{
			get { return _canGenerateRunes; }
		}

		public override CEDParamStruct SaveToObject()
		{
			string ids = null;
			if (_predefinedColors != null)
			{
				ids = string.Empty;
				for (int i = 0; i < _predefinedColors.Count; i += 1)
				{
					ids += _predefinedColors[i].id;
					if (i != _predefinedColors.Count - 1)
					{
						ids += ",";
					}
				}
			}

			return new CEDParamStruct
			{
				id = _libItem.id,
				generatesRunes = _canGenerateRunes ? 1 : 0,
				predefinedColors = ids,
				predefIndex = _nextPredefinedColorIndex,
			};
		}
	}
}
