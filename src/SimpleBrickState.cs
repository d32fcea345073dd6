/*
 * State of an ordinary colored brick. Load takes its color from the parameters or a random level
 * color, and TakeHit blows the brick unless the hit is a bomb. The Transform methods replace it
 * with a line, bomb, color bomb, boomerang or pie state. Each one builds the new state, switches
 * the brick to it, notifies the listener this state held and plays a sound.
 */
using System;
using UnityEngine;

public class SimpleBrickState : IBrickState, ITransformableBrick
{
	public ITransformableBrickListener listener;

	private BrickData _brick;

	public void Load(BrickParams source, BrickData brick)
	{
		_brick = brick;
		_brick.isColored = true;

		// A color id of 0 means no color was given, so a random level color is drawn and the brick
		// is flagged as randomly colored.
		if (source.color != 0)
		{
			_brick.color = ColorLibrary.Instance.GetItem(source.color);
		}
		else
		{
			_brick.color = brick.field.level.GetRandomColor();
			brick.isRandomlyColored = true;
		}
	}

	public ColorLibItem Color
	{
		get
		{
			return _brick.color;
		}
	}

	public void Clear()
	{
		_brick = null;
		listener = null;
	}

	public IBrickState PushToPool()
	{
		return null;
	}

	public void TakeHit(int type, ColorLibItem color = default(ColorLibItem))
	{
		if (type == HitType.BOMB)
			return; // не задетый бомбой, кирпич не взрывается

		// Every other hit type blows the brick through the field; the second argument is true only
		// for hit type 4.
		_brick.field.SimpleBlowBrick(_brick, type == 4);
	}

	public void OnCellChanged()
	{
	}

	public BrickParams SaveToObject()
	{
		// Only the color id is saved; Load reads it back from the library when it is nonzero.
		return new BrickParams { color = _brick.color.id };
	}

	public void TransformByMachete()
	{
		// Picks vertical or horizontal with equal odds.
		TransformToLine(UnityEngine.Random.value < 0.5f);
	}

	public void TransformToHorLine()
	{
		TransformToLine(false);
	}

	public void TransformToVerLine()
	{
		TransformToLine(true);
	}

	private void TransformToLine(bool isVertical)
	{
		// проигнорируем, если произошел конфликт с взрывом бомбы со станком, однако кирпич уже был взорван
		if (_brick == null)
			return;

		// The listener is read before SwitchState, so the notification goes to the listener this
		// state had before the switch.
		var listenerBeforeSwitch = listener;

		var state = new LineBrickState();

		state.Load(
			new BrickParams {
				isVertical = isVertical,
				color = _brick.color.id
			},
			_brick
		);

		_brick.SwitchState(state);

		if (listenerBeforeSwitch != null)
			listenerBeforeSwitch.OnBrickStateTransformedToLine();

		AudioManager.Instance.PlaySound("match4_app", false, 0.05f);
	}

	public void TransformToBomb()
	{
		// проигнорируем, если произошел конфликт с взрывом бомбы со станком, однако кирпич уже был взорван
		if (_brick == null)
			return;

		var listenerBeforeSwitch = listener;

		var state = new BombBrickState();

		// The bomb keeps this brick's color.
		state.LoadManual(_brick, _brick.color);

		_brick.SwitchState(state);

		if (listenerBeforeSwitch != null)
			listenerBeforeSwitch.OnBrickStateTransformedToBomb();

		AudioManager.Instance.PlaySound("match_3ex", false, 0.05f);
	}

	public void TransformToColorBomb()
	{
		// проигнорируем, если произошел конфликт с взрывом бомбы со станком, однако кирпич уже был взорван
		if (_brick == null)
			return;

		var listenerBeforeSwitch = listener;

		var state = new ColorBombBrickState();

		state.LoadManual(_brick);

		_brick.SwitchState(state);

		if (listenerBeforeSwitch != null)
			listenerBeforeSwitch.OnBrickStateTransformedToColorBomb();

		AudioManager.Instance.PlaySound("match_3ex", false, 0.05f);
	}

	public void TransformToBoomerang()
	{
		var listenerBeforeSwitch = listener;

		var state = new BoomerangBrickState();

		state.LoadManual(_brick);

		_brick.SwitchState(state);

		if (listenerBeforeSwitch != null)
			listenerBeforeSwitch.OnBrickStateTransformedToBoomerang();

		AudioManager.Instance.PlaySound("match_3ex", false, 0.05f);
	}

	public void TransformToPie()
	{
		var listenerBeforeSwitch = listener;

		var state = new PieBrickState();

		state.LoadManual(_brick);

		_brick.SwitchState(state);

		if (listenerBeforeSwitch != null)
			listenerBeforeSwitch.OnBrickStateTransformedToPie();

		AudioManager.Instance.PlaySound("match_3ex", false, 0.05f);
	}

	public void TransformAnimation(CellData cell)
	{
		if (listener != null)
			listener.OnTransformAnimation(cell);
	}

	public void LoadManual(BrickData brick, ColorLibItem color)
	{
		_brick = brick;

		_brick.isColored = true;
		_brick.color = color;

		// Throws on a missing color rather than leaving a colored brick without one.
		if (_brick.color == null)
			throw new Exception("Color == null");
	}
}
