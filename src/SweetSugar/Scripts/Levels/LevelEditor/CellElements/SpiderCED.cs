/*
 * A spider spanning its own cell and the cell below, which each get a SpiderBodyCED, with up to
 * eight SpiderLegCED legs on the neighboring cells. Each leg reports its destruction through
 * OnLegDestroyed. When the alive count reaches zero, Die removes the bodies and the spider and
 * rebuilds the fall links.
 */
using System;
using System.Collections.Generic;
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class SpiderCED : BaseCellElementData
	{
		public const int BLOCK_TIME_ON_SPAWN = 832;

		public List<SpiderLegCED> legs;

		public ISpiderListener spiderListener;

		public bool isOld;

		private List<SpiderBodyCED> _bodies;

		private int _aliveLegs;

		public Action OnDie;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_bodies = new List<SpiderBodyCED>();
			legs = new List<SpiderLegCED>();
			var aliveLegs = param.aliveLegs;
			isOld = param.isOld;
			var bodyUp = new SpiderBodyCED();
			bodyUp.Init(parentCell, field, new CEDParamStruct {spider = this});
			parentCell.AddElement(bodyUp);
			_bodies.Add(bodyUp);
			var bodyDownCell = parentCell.bottomCell;
			var bodyDown = new SpiderBodyCED();
			bodyDown.Init(bodyDownCell, field, new CEDParamStruct {spider = this});
			bodyDownCell.AddElement(bodyDown);
			_bodies.Add(bodyDown);
			// Indexes 0–3 are the left column, from top-left down to two rows below the left cell,
			// and 4–7 are the same on the right. Leg indexes and the saved aliveLegs entries
			// follow this order.
			var legsCells = new[]
			{
				parentCell.topLeftCell,
				parentCell.leftCell, 
				parentCell.bottomLeftCell, 
				parentCell.bottomLeftCell.bottomCell, 
				parentCell.topRightCell, 
				parentCell.rightCell, 
				parentCell.bottomRightCell, 
				parentCell.bottomRightCell.bottomCell
			};

			_aliveLegs = 0;
			for (var i = 0; i < legsCells.Length; i++)
			{
				SpiderLegCED leg = null;
				// A null aliveLegs means all eight legs are alive. A dead leg is kept as a null
				// entry so that later indexes stay aligned.
				bool isAlive = aliveLegs == null || aliveLegs[i];
				if (isAlive)
				{
					_aliveLegs++;
					leg = (SpiderLegCED) _field.SpawnCellElement(legsCells[i], new CEDParamStruct {id = 1002, parent = this, index = i});
				}
				
				legs.Add(leg);
			}

			// Fall links are rebuilt after the new covers are placed, and the level is then
			// blocked for 832.
			_field.fallManager.UpdateCellsFallLinks();
			_field.level.AddBlockEvent(BLOCK_TIME_ON_SPAWN);
		}

		public void OnLegDestroyed(SpiderLegCED spiderLegCED)
		{
			_aliveLegs -= 1;
			_field.level.conditionManager.CountByType(1000);
			if (spiderListener != null)
			{
				spiderListener.OnLegDestroyed(legs.IndexOf(spiderLegCED));
			}

			if (_aliveLegs == 0)
			{
				Die();
			}
		}

		private void Die()
		{
			// OnDie runs first, then the bodies go, then the listener, the condition count, the
			// score and the removal. The fall manager is read before removal so it can rebuild the
			// links afterwards.
			var onDie = OnDie;
			if (onDie != null)
			{
				onDie();
			}

			for (var i = 0; i < _bodies.Count; i++)
			{
				_bodies[i].Die();
			}

			if (listener != null)
			{
				listener.OnDestroyed();
			}

			var fallManager = _field.fallManager;
			_field.level.conditionManager.CountByType(9);
			_field.level.ChangeScore(_libItem.points);
			_parentCell.RemoveElement(this);
			fallManager.UpdateCellsFallLinks();
		}

		public override void Clear()
		{
			_bodies = null;
			legs = null;
			base.Clear();
		}

		public override CEDParamStruct SaveToObject()
		{
			var aliveLegs = new bool[legs.Count];
			for (int i = 0; i < legs.Count; i++)
			{
				// Legs that were never spawned or were destroyed are saved as false. isOld is
				// always saved as true.
				aliveLegs[i] = legs[i] != null && !legs[i].destroyed;
			}

			return new CEDParamStruct
			{
				id = _libItem.id,
				aliveLegs = aliveLegs,
				isOld = true,
			};
		}
	}
}
