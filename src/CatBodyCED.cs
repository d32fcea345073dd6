/*
 * Marks one cell of a cat's 3 by 3 body. Init puts it in front, blocks bricks and sets the cell's
 * transparent, fall-through and feedback flags, and OnRemovedFromCell clears all three. Bricks
 * cannot fall in or out, swaps are refused, and FeedbackOn calls the handler that the owning cat
 * assigns.
 */
using System;
using UnityEngine;

public class CatBodyCED : BaseCellElementData, ICellFallModifier, IFeedbacker
{
	private Action _interactionHandler;

	public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
	{
		base.Init(parentCell, field, param);

		isFront = true;
		blocksBricks = true;

		parentCell.hasTransparentBody = true;
		parentCell.isFallThrough = true;
		parentCell.HasFeedback = true;
	}

	public override void OnRemovedFromCell()
	{
		_parentCell.hasTransparentBody = false;
		_parentCell.isFallThrough = false;
		_parentCell.HasFeedback = false;
	}

	public override bool IsAllowSwap
	{
		get
		{
			return false;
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

	public Action InteractionHandler
	{
		set
		{
			_interactionHandler = value;
		}
	}
}
