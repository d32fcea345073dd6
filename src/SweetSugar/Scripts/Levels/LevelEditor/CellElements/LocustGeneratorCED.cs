/*
 * A turn-based locust spawner. On a Play call while not armed, it asks the locust manager whether
 * a locust may be made. If so, it arms itself, picks a random color and notifies the manager. On a
 * later Play call it spawns a locust brick of that color on its own cell, but only when
 * CanGenerate allows. Otherwise it stays armed and tries again on the next call. The armed flag
 * and the color are saved and restored.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class LocustGeneratorCED : BaseCellElementData, IActor
	{
		private static int _staticId;

		private LocustManager _locustManager;

		private ActorManager _actorManager;

		private bool _willGenerateNextTurn;

		public ColorLibItem CurrentColor { get; private set; }

		public ActorManager Manager
		{
			get
			{
				return _actorManager;
			}
			set
			{
				_actorManager = value;
			}
		}

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			_staticId++;
			base.Init(parentCell, field, param);
			_locustManager = _field.locustManager;
			_field.actorManager.Add(this);
			// willGen and color restore an armed state from the saved params.
			_willGenerateNextTurn = param.willGen;
			CurrentColor = ColorLibrary.Instance.GetItem(param.color);
		}

		public void Play()
		{
			if (_willGenerateNextTurn)
			{
				if (CanGenerate())
				{
					Generate();
					_willGenerateNextTurn = false;
					if (listener != null)
					{
						listener.OnElementSpecificDataChanged();
					}
				}
			}
			else if (_locustManager.CanGenerate())
			{
				_willGenerateNextTurn = true;
				_locustManager.OnPregeneratedLocust();
				SetColor();
				if (listener != null)
				{
					listener.OnElementSpecificDataChanged();
				}
			}
		}

		private void SetColor()
		{
			CurrentColor = _field.level.GetRandomColor(null);
		}

		private void Generate()
		{
			// The cell is fall-locked while its brick is replaced, and unlocked before a
			// full-field match pass.
			_field.fallManager.AddCellFallLock(_parentCell);
			_field.SimpleRemoveBrick(_parentCell.fixedBrick, false);
			var brick = _field.SpawnBrick(_parentCell, new BrickParams
			{
				id = 2,
				color = CurrentColor.id,
				skipTurn = true,
			});

			_locustManager.OnGeneratedLocust();
			// The cast requires the brick spawned with id 2 to carry a LocustBrickState.
			var state = ((LocustBrickState) brick.State);
			if (state.locustListener != null)
			{
				state.locustListener.OnClimb();
			}
			_field.fallManager.RemoveCellFallLock(_parentCell);
			_field.matchManager.MatchEverything();
		}

		private bool CanGenerate()
		{
			// Generation needs a swappable cell that holds either no brick or an ordinary,
			// unmarked, swappable brick. Any of the listed special states blocks it.
			return _parentCell.AllowsSwap && (_parentCell.fixedBrick == null ||
			                                  (!(_parentCell.fixedBrick.State is LocustBrickState) &&
			                                   !(_parentCell.fixedBrick.State is RuneBrickState) &&
			                                   !(_parentCell.fixedBrick.State is BoomerangBrickState) &&
			                                   !(_parentCell.fixedBrick.State is PieBrickState) &&
			                                   !(_parentCell.fixedBrick.State is SwissknifeBrickState) &&
			                                   !(_parentCell.fixedBrick.State is ColorBombBrickState) &&
			                                   !(_parentCell.fixedBrick.State is FishBrickState) &&
			                                   !(_parentCell.fixedBrick.State is SprawlerBrickState) &&
			                                   !_parentCell.fixedBrick.hasMark &&
			                                   _parentCell.fixedBrick.AllowsSwap));
		}

		public override void Clear()
		{
			_actorManager.Remove(this);
		}

		public bool WillGenerateNextTurn
		{
			get
			{
				return _willGenerateNextTurn;
			}
		}

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
				willGen = _willGenerateNextTurn,
				color = CurrentColor != null ? CurrentColor.id : -1,
			};
		}
	}
}
