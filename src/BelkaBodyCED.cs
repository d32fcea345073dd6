/*
 * Marks one cell as part of a larger body. On Init it sits in front, blocks bricks and flags the
 * cell as transparent and fall-through, and removal clears those flags. Bricks can neither fall
 * into nor out of it, swapping is refused, and FeedbackOn runs the handler set through
 * InteractionHandler.
 */
using System;
using UnityEngine;

public class BelkaBodyCED : BaseCellElementData, ICellFallModifier, IFeedbacker
{
	private Action _interactionHandler;

	public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
	{
		base.Init(parentCell, field, param);

		isFront = true;
		blocksBricks = true;

		parentCell.hasTransparentBody = true;
		parentCell.isFallThrough = true;
	}

	public Action InteractionHandler
	{
		set
		{
			_interactionHandler = value;
		}
	}

	public bool TestIsAllowsBrickFallOut(bool diagonalMode)
	{
		return false;
	}

	public bool TestIsAllowsBrickFallIn(bool diagonalMode)
	{
		return false;
	}

	public override bool IsAllowSwap
	{
		get
		{
			return false;
		}
	}

	public void FeedbackOn()
	{
		if (_interactionHandler != null)
			_interactionHandler();
	}

	public void FeedbackOff()
	{
		
	}

	public void FeedbackImpulse()
	{

	}


	public override void OnRemovedFromCell()
	{
		_parentCell.hasTransparentBody = false;
		_parentCell.isFallThrough = false;
		_parentCell.HasFeedback = false;
	}
}
