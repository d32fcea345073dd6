/*
 * Drives tutorial steps on the level screen. It finds targets by name or by field cell, darkens
 * the screen around them through the Hider singleton, and spawns pointer and swap-arrow prefabs
 * that the constructor loads once. It also limits field input to a cell rectangle and runs looping
 * DOTween pulses whose kill callbacks restore the scale. Its Wait methods register one-shot
 * handlers on field mouse-up, boost, swap, turn-end and button events, or start a coroutine on
 * MainBehavior. Field positions assume a 60-unit cell grid. Clear detaches the remaining handlers
 * and stops the click coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Provides low level operations with tutorial (interactivity disabling, etc)
/// </summary>
public class TutorialUtility
{
	/// <summary>
	/// Defines waiting type for click (on button down or on button up)
	/// </summary>
	public enum WaitForClickType
	{
		/// <summary>
		/// onDown completes in the frame the left mouse button is pressed, and onUp in the frame it
		/// is released; see WaitForAnyClickCrtn.
		/// </summary>
		onDown,
		onUp
	}
	
	//main game canvas
	private readonly Canvas _canvas;
	//prefabs for ui arrow
	private readonly UiPointerController _uiArrowPrefab;
	//prefabs for scene arrow
	private readonly ScenePointerController _sceneArrowPrefab;
	//swap arrows
	private readonly GameObject _swapArrows;

	/// <summary>
	/// Both boost waits write this one field, and Clear removes the stored handler from both boost
	/// events.
	/// </summary>
	private Action<BoostLibItem> _waitForBoostReadyToUse = null;
	/// <summary>
	/// Kept so that a new WaitForAnyClick or Clear can stop the running coroutine on MainBehavior.
	/// </summary>
	private Coroutine _waitForClickCoroutine = null;
	private Action _waitForSwapAction = null;
	private Action _waitForTurnEndAction = null;
	/// <summary>
	/// The lambdas are stored here so they can remove themselves from mouseUpDelegate, because a
	/// delegate is removed only by the same instance that was added.
	/// </summary>
	private FieldViewHitArea.MouseUpDelegate _mouseUpAction = null;
	private FieldViewHitArea.MouseUpDelegate _mouseUpOnCellAction = null;
	/// <summary>
	/// These hold the callbacks for the pending swap and turn-end waits; a new wait overwrites the
	/// previous callback.
	/// </summary>
	private Action _onSwapDone = null;
	private Action _onDoneTurnEnd = null;

	/// <summary>
	/// Maps each button to the listener added by WaitForButtonClick, so a repeated wait on the same
	/// button replaces the old listener and Clear can remove them all.
	/// </summary>
	private readonly Dictionary<Button, UnityAction> _buttonsWaitForClick = new Dictionary<Button, UnityAction>();
	
	//constructor
	public TutorialUtility(Canvas canvas)
	{
		_canvas = canvas;
		// The prefabs are loaded from Resources once here and instantiated again on every pointer
		// or arrow request.
		_uiArrowPrefab = Resources.Load<UiPointerController>("UI/Tutorial ui pointer");
		_sceneArrowPrefab = Resources.Load<ScenePointerController>("UI/ScenePointer");
		_swapArrows = Resources.Load<GameObject>("UI/TutorialSwapArrows");
	}
	
	//highlight Ui element (add mask to it)
	public void HighlightUiElement(string name, Vector2 multiplier, Hider.MaskType maskType = Hider.MaskType.RoundedRectangle)
	{
		// GameObject.Find returns null when no active object has this name or hierarchy path; the
		// overload below logs that case and returns.
		GameObject target = GameObject.Find(name);
		HighlightUiElement(target, multiplier, maskType);
	}
	
	//highlight Ui element (add mask to it)
	public void HighlightUiElement(GameObject target, Vector2 multiplier, Hider.MaskType maskType = Hider.MaskType.RoundedRectangle)
	{
		if (target == null)
		{
			Debug.Log("There is no target!");
			return;
		}

		RectTransform rt = target.GetComponent<RectTransform>();
		// The mask shape picks the Hider call; a value outside these three cases leaves the screen
		// as it is.
		switch (maskType)
		{
			case Hider.MaskType.RoundedRectangle:
				Hider.Instance.HighlightRoundedRectangle(rt, multiplier);
				break;
			
			case Hider.MaskType.Rectangle:
				Hider.Instance.HighlightRectangle(rt, multiplier);
				break;
			
			case Hider.MaskType.Circle:
				Hider.Instance.HighlightCircle(rt, multiplier);
				break;
		}
	}

	public void HighlightCell(int row, int col)
	{
		// Passing the same cell as both corners yields a rect of one cell, which is then enlarged
		// by 1.2 on both axes.
		RectMaskData target = CreateCanvasRectBetweenTwoCells(row, col, row, col);
		Hider.Instance.HighlightRoundedRectangle(target, new Vector2(1.2f, 1.2f));
	}
	
	public WorldMaskData CreateCanvasRectForUiElement(string name)
	{
		GameObject target = GameObject.Find(name);
		return CreateCanvasRectForUiElement(target);
	}

	public WorldMaskData CreateCanvasRectForUiElement(GameObject target)
	{
		// sizeDelta is used as the size, and it matches the drawn size only when the anchors are
		// not stretched.
		RectTransform rt = target.GetComponent<RectTransform>();
		WorldMaskData maskData = new WorldMaskData
		{
			size = rt.sizeDelta,
			worldPosition = rt.position
		};
		return maskData;
	}

	//creates and set up ui pointer (arrow) near certain Ui element
	public UiPointerController PointArrowToUiElement(string name, ObjectSide side, 
		ObjectFlipMode flipMode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close)
	{
		GameObject target = GameObject.Find(name);
		return PointArrowToUiElement(target, side, flipMode);
	}
	
	//creates and set up ui pointer (arrow) near certain Ui element
	public UiPointerController PointArrowToUiElement(GameObject target, ObjectSide side, 
		ObjectFlipMode flipMode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close, 
		Vector2? posVector = null)
	{
		if (target == null)
		{
			Debug.Log("There is no target!");
			return null;
		}
		
		// Each call instantiates a new pointer; the caller receives it and is responsible for
		// removing it.
		UiPointerController pointer = UnityEngine.Object.Instantiate(_uiArrowPrefab);
		pointer.Setup(_canvas, target.GetComponent<RectTransform>(), side, flipMode, posMode, posVector);
		return pointer;
	}
	
	//creates and set up scene pointer (arrow) near certain object
	public ScenePointerController PointArrowToGameobject(string name, ObjectSide side,
		ObjectFlipMode mode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close)
	{
		GameObject target = GameObject.Find(name);
		return PointArrowToGameobject(target, side, mode, posMode);
	}
	
	public UiPointerController PointArrowToCell(Cell cell, ObjectSide side,
		ObjectFlipMode mode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close)
	{
		return PointArrowToCell(cell.row, cell.col, side, mode, posMode);
	}
	
	public UiPointerController PointArrowToCell(int row, int col, ObjectSide side,
		ObjectFlipMode mode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close)
	{
		UiPointerController pointer = UnityEngine.Object.Instantiate(_uiArrowPrefab);
		// The cell is placed in field space by GetCellWorldPosition and given a square size of
		// CalculateCellCanvasSize units, so Setup gets a position and a size instead of a
		// RectTransform.
		Vector3 cellCameraPosition = GetCellWorldPosition(row, col);
		LevelUtility levelUtility = new LevelUtility();
		int cellCanvasSize = levelUtility.CalculateCellCanvasSize();
		Vector2 cellSize = new Vector2(cellCanvasSize, cellCanvasSize);
		pointer.Setup(_canvas, cellCameraPosition, cellSize, side, mode, posMode);
		if (LevelScreen.Instance != null)
		{
			// On a level screen the pointer is scaled by the field multiplier so it matches the
			// scaled cells.
			pointer.transform.localScale *= BaseFieldView.FieldScaleMultipiller;
		}

		return pointer;
	}

	public GameObject SwapArrows(int row1, int col1, int row2, int col2, ObjectOrientation orientation)
	{
		GameObject arrows = UnityEngine.Object.Instantiate(_swapArrows);
		Vector3 firstWorldPos = GetCellWorldPosition(row1, col1);
		Vector3 secondWorldPos = GetCellWorldPosition(row2, col2);
		// The arrows sit at the midpoint of the two cell centres. For example, cells (2,3) and
		// (2,4) on an unscaled field at local position (0,0) give x = (180+240)/2 = 210 and y =
		// -120.
		float middleX = (firstWorldPos.x + secondWorldPos.x) * 0.5f;
		float middleY = (firstWorldPos.y + secondWorldPos.y) * 0.5f;
		arrows.transform.position = new Vector3(middleX, middleY, firstWorldPos.z);
		// The prefab is horizontal by default, so vertical swaps rotate it 90 degrees around z.
		if (orientation == ObjectOrientation.Vertical)
		{
			arrows.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
		}
		
		if (LevelScreen.Instance != null)
		{
			arrows.transform.localScale *= BaseFieldView.FieldScaleMultipiller;
		}
		
		return arrows.gameObject;
	}
	
	//get world position for column and row
	private Vector3 GetCellWorldPosition(int row, int col)
	{
		FieldView fieldView = LevelScreen.Instance.GetFieldView();
		// Cell centres are 60 units apart: x grows with the column and y falls with the row, both
		// scaled by the field's local scale and offset by its local position, with z fixed at 1.
		// For example, row 1, col 2 at scale 0.5 and position (10,20) gives (70, -10, 1).
		Vector3 pos = new Vector3(fieldView.transform.localPosition.x + 
		                          col* 60 * fieldView.transform.localScale.x, fieldView.transform.localPosition.y - 
		                                                                      row* 60 * fieldView.transform.localScale.y, 1);
		return pos;
	}
	
	//creates and set up scene pointer (arrow) near certain object
	public ScenePointerController PointArrowToGameobject(GameObject target, ObjectSide side,
		ObjectFlipMode mode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close)
	{
		if (target == null)
		{
			Debug.Log("There is no target!");
			return null;
		}
		
		ScenePointerController pointer = UnityEngine.Object.Instantiate(_sceneArrowPrefab);
		// The pointer is parented to the target so it moves with it, then receives the target's
		// world position and the chosen side.
		pointer.transform.SetParent(target.transform);
		pointer.Setup(target.transform.position, side, mode);
		return pointer;
	}

	//wait for player to make click (press and release)
	public void WaitForMouseUp(Action onDone)
	{
		// The lambda fires once, on the next mouse-up anywhere on the field hit area, and detaches
		// itself through the stored field.
		_mouseUpAction = (x, y) =>
		{
			LevelScreen.Instance.GetFieldHitArea().mouseUpDelegate -= _mouseUpAction;
			_mouseUpAction = null;
			if (onDone != null) onDone();
		};
		LevelScreen.Instance.GetFieldHitArea().mouseUpDelegate += _mouseUpAction;
	}
	
	//wait for player to make click (press and release) *ON CELL
	public void WaitForMouseCellUp(Action onFail, Action onSuccess)
	{
		_mouseUpOnCellAction = (x, y) =>
		{
			// It unsubscribes first, so only one release is checked, whether it hits or misses.
			LevelScreen.Instance.GetFieldHitArea().mouseUpDelegate -= _mouseUpOnCellAction;
			
			// The hit-area x and y are converted to a column and a row on the same 60-unit grid.
			int row = PixToCell(y);
			int col = PixToCell(x);
			CellData cell = LevelScreen.Instance.Level.field.GetCell(row, col, true);
			// A missing cell or a disabled cell counts as a miss.
			if (cell == null || !cell.isEnabled)
			{
				if (onFail != null) onFail();
			}
			else
			{
				if (onSuccess != null) onSuccess();		
			}
		};
		LevelScreen.Instance.GetFieldHitArea().mouseUpDelegate += _mouseUpOnCellAction;
	}
	
	protected int PixToCell(int pix)
	{
		// Shifting by half a cell makes each cell span from its centre minus 30 to its centre plus
		// 30. For example, pix 89 becomes 119 and maps to 1, and pix 91 becomes 121 and maps to 2.
		// Every value below -30 gives the same -1000.
		pix += 30;
		return (pix < 0) ? -1000 : Mathf.FloorToInt(pix / 60f);
	}

	//wait for boost to be ready to use (counted as turn start)
	public void WaitOnBoostReadyToUse(Action<BoostLibItem> onDone = null)
	{
		// On the first boost-ready event the handler detaches itself and passes the boost to
		// onDone.
		_waitForBoostReadyToUse = (boost) =>
		{
			LevelScreen.OnBoostReadyToUse -= _waitForBoostReadyToUse;
			_waitForBoostReadyToUse = null;
			Debug.Log("Wait on boost ready to use");
			if (onDone != null) onDone(boost);
		};
		LevelScreen.OnBoostReadyToUse += _waitForBoostReadyToUse;
	}
	
	public void WaitOnBoostFromPetReadyToUse(Action<BoostLibItem> onDone = null)
	{
		// This uses the same pattern on the pet boost event and overwrites the shared handler
		// field.
		_waitForBoostReadyToUse = (boost) =>
		{
			LevelScreen.OnBoostFromPetReadyToUse -= _waitForBoostReadyToUse;
			_waitForBoostReadyToUse = null;
			Debug.Log("Wait on boost from pet ready to use");
			if (onDone != null) onDone(boost);
		};
		LevelScreen.OnBoostFromPetReadyToUse += _waitForBoostReadyToUse;
	}
	
	//wait for any button click
	public void WaitForButtonClick(Button button, Action onClick)
	{
		// If the button already has a pending wait, its previous listener is removed first, so
		// only the latest onClick runs.
		if (_buttonsWaitForClick.ContainsKey(button))
		{
			button.onClick.RemoveListener(_buttonsWaitForClick[button]);
			_buttonsWaitForClick.Remove(button);
		}
		
		UnityAction waitForButtonClickAction = null;
		waitForButtonClickAction = () =>
		{
			// The listener removes itself after one click; a destroyed button compares equal to
			// null in Unity, and then nothing runs.
			if (button == null) return;
			button.onClick.RemoveListener(waitForButtonClickAction);
			if (onClick != null) onClick();
		};
		// The dictionary entry remains after the click fires, until the next wait on this button
		// or Clear removes it.
		_buttonsWaitForClick.Add(button, waitForButtonClickAction);
		button.onClick.AddListener(waitForButtonClickAction);
	}

	//you can make swap!
	public void WaitForSwap(Action onDone)
	{
		_onSwapDone = onDone;
		// Removing before adding keeps at most one OnSwap subscription across repeated calls;
		// removing a handler that is not subscribed does nothing.
		EndTurnManager.OnSwapMade -= OnSwap;
		EndTurnManager.OnSwapMade += OnSwap;
	}

	//swap made
	private void OnSwap()
	{
		// The handler detaches before it invokes the callback, so each WaitForSwap completes once.
		EndTurnManager.OnSwapMade -= OnSwap;
		if(_onSwapDone!=null) _onSwapDone();
	}
		
	//wait for turn end
	public void WaitForTurnEnd(Action onDone)
	{
		_onDoneTurnEnd = onDone;
		// This uses the same remove-then-add guard as WaitForSwap, so repeated calls keep one
		// subscription and only the latest onDone.
		EndTurnManager.OnTurnEnd -= OnTurnEnd;
		EndTurnManager.OnTurnEnd += OnTurnEnd;
	}

	//turn ended
	private void OnTurnEnd()
	{
		EndTurnManager.OnTurnEnd -= OnTurnEnd;
		if(_onDoneTurnEnd != null) _onDoneTurnEnd();
	}
	
	//anywhere clicking
	public void WaitForAnyClick(Action onDone, WaitForClickType clickType = WaitForClickType.onUp)
	{
		Debug.Log("Wait for click ");
		if (_waitForClickCoroutine != null)
		{
			// Only one click wait runs at a time; a new request cancels the old coroutine without
			// calling its callback.
			MainBehavior.Instance.StopCoroutine(_waitForClickCoroutine);
		}
		
		_waitForClickCoroutine = null;
		_waitForClickCoroutine = MainBehavior.Instance.StartCoroutine(WaitForAnyClickCrtn(onDone, clickType));
	}

	//wait for any click corutine
	IEnumerator WaitForAnyClickCrtn(Action onDone, WaitForClickType clickType)
	{
		// Waiting for two frame ends keeps the click that may have started this wait from
		// completing it at once.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		while (true)
		{
			// Input is polled once per frame; GetMouseButtonUp and GetMouseButtonDown are true
			// only in the frame the left button changes state.
			yield return null;
			if (clickType == WaitForClickType.onUp ? Input.GetMouseButtonUp(0) : Input.GetMouseButtonDown(0))
			{
				break;
			}
		}
		
		if (onDone != null) onDone();
	}

	public void MoveCameraToLocationObject(GameObject target, Action onFinish)
	{
		// Only x changes, so the camera keeps its y and z and moves sideways to the target through
		// CameraHelper, which is given onFinish.
		Vector3 targetPosition = Camera.main.transform.position;
		targetPosition.x = target.transform.position.x;
		CameraHelper cameraHelper = new CameraHelper();
		cameraHelper.MoveCameraToPosition(Camera.main, targetPosition, onFinish);
	}
	
	//allow tap to define only one cell on fruit field
	public void SetInputRectForCell(int row, int col)
	{
		// A single cell is passed as both corners, which gives a 60 by 60 input rect around its
		// centre.
		Rect rect = CreateInputRectBetweenTwoCells(row, col, row, col);
		InputUtility.LockFruitFieldRect(rect);
		
	}
	
	//allow tap to define only one specific area in the fruit field
	public void SetInputRectForArea(Cell upperLeftCell, Cell lowerRightCell)
	{
		SetInputRectForArea(upperLeftCell.row, upperLeftCell.col, lowerRightCell.row, lowerRightCell.col);
	}
	
	//allow tap to define only one specific area in the fruit field
	public void SetInputRectForArea(int upperLeftCellRow, int upperLeftCellColumn, int lowerRightCellRow, int lowerRightCellColumn)
	{
		Rect rect = CreateInputRectBetweenTwoCells(upperLeftCellRow, upperLeftCellColumn, lowerRightCellRow, lowerRightCellColumn);
		InputUtility.LockFruitFieldRect(rect);
	}
	
	//creates rect that separate from the rest of the screen by hider, which paints everything in dark except rect space
	//so player caould look on that cell better (consider it like some kind of tutorial highlight)
	public RectMaskData CreateCanvasRectBetweenTwoCells(Cell upperLeftCell, Cell lowerRightCell)
	{
		return CreateCanvasRectBetweenTwoCells(upperLeftCell.row, upperLeftCell.col, lowerRightCell.row, lowerRightCell.col);
	}
	
	//creates rect that separate from the rest of the screen by hider, which paints everything in dark except rect space
	//so player caould look on that cell better (consider it like some kind of tutorial highlight)
	public RectMaskData CreateCanvasRectBetweenTwoCells(int upperLeftCellRow, int upperLeftCellColumn, int lowerRightCellRow, int lowerRightCellColumn)
	{
		LevelUtility levelUtility = new LevelUtility();
		// LevelUtility gives the corners in screen pixels with y pointing up; the top edge is
		// flipped to a y-down origin before the rect is built.
		Vector3 upperLeftCellPosition = levelUtility.CalculateCellUpperLeftCornerScreenPosition(upperLeftCellRow, upperLeftCellColumn);
		Vector3 lowerRightCellPosition = levelUtility.CalculateCellLowerRightCornerScreenPosition(lowerRightCellRow, lowerRightCellColumn);
		float posY = Screen.height - upperLeftCellPosition.y;
		float width = lowerRightCellPosition.x - upperLeftCellPosition.x;
		float height = upperLeftCellPosition.y - lowerRightCellPosition.y;
		Rect rect = new Rect(upperLeftCellPosition.x, posY, width, height);
		
		RectTransform canvasRT = _canvas.GetComponent<RectTransform>();
		Vector2 canvasSize = canvasRT.sizeDelta;
		// Dividing by scaleFactor converts screen pixels to canvas units.
		rect = new Rect(rect.x / _canvas.scaleFactor, rect.y / _canvas.scaleFactor, rect.width/ _canvas.scaleFactor, rect.height/ _canvas.scaleFactor);
		RectMaskData maskData = new RectMaskData();
		Vector2 pos = rect.center;
		// The centre is flipped back to y-up canvas coordinates. For example, screen height 1000,
		// corners (100,800) and (220,680), and scaleFactor 2 with canvas height 500 give the rect
		// (50,100,60,60) with centre (80,130), so rectPosition is (80,370) and size is (60,60).
		pos.y = canvasSize.y - pos.y;
		maskData.rectPosition = pos;
		maskData.size = rect.size;
		return maskData;
	}
	
	/// Creates rect for input, start from left upper cell to lower right cell (borders included)
	public Rect CreateInputRectBetweenTwoCells(int upperLeftCellRow, int upperLeftCellColumn, int lowerRightCellRow, int lowerRightCellColumn)
	{
		// Input rects use the unscaled 60-unit grid with y growing downward by row, and each cell
		// spans its centre plus or minus 30. For example, cells (1,2) to (2,3) give a 120 by 120
		// rect at (90,30).
		Vector2 upperLeftCellPosition = new Vector2(upperLeftCellColumn * 60 - 30, upperLeftCellRow * 60 - 30);
		Vector2 lowerRightCellPosition = new Vector2(lowerRightCellColumn * 60 +30, lowerRightCellRow * 60 +30);
		float width = lowerRightCellPosition.x - upperLeftCellPosition.x;
		float height = lowerRightCellPosition.y - upperLeftCellPosition.y;
		Rect rect = new Rect(upperLeftCellPosition.x, upperLeftCellPosition.y, width, height);
		return rect;
	}

	//pulse cell object to highlight attention on it
	public Sequence PulseCellObject<TypeData>(int row, int col)
	{
		CellData cellData = LevelScreen.Instance.Level.field.GetCell(row, col, false);
		// When the cell, its element view of TypeData, or that view's animated transform is
		// missing, the caller gets null and no sequence.
		if (cellData == null) return null;
		
		BaseCellElementView cellElement = LevelScreen.Instance.GetFieldView().GetCellView(cellData).GetElementView(row, col, typeof(TypeData)) as BaseCellElementView;
		if (cellElement == null) return null;
		Transform tr = cellElement.GetBaseAnim();
		if (tr == null) return null;
		
		Vector3 defaultScale = tr.localScale;
		Sequence seq = DOTween.Sequence();
		// The element grows to 110% over half a second and shrinks back over the next half.
		// SetLoops(-1) repeats this endlessly until the sequence is killed, and OnKill then
		// restores the captured scale.
		seq.Insert(0f, tr.DOScale(defaultScale * 1.1f, 0.5f));
		seq.Insert(0.5f, tr.transform.DOScale(defaultScale, 0.5f));
		seq.SetLoops(-1);
		seq.OnKill(() =>
		{
			tr.localScale = defaultScale;
		});
		return seq;
	}

	/// Pulse cell object to highlight attention on it
	public Sequence PulseCellObjects<TypeData>(int upperLeftCellRow, int upperLeftCellCol, int lowerRightCellRow, int lowerRightCellCol,
		float scale = 1.1f)
	{
		// Every matching element in the inclusive rectangle pulses in one shared sequence; cells
		// or element views that are missing are skipped.
		Sequence seq = DOTween.Sequence();
		List<Transform> transforms = new List<Transform>();
		
		Vector3 defaultScale = Vector3.one;
		for (int row = upperLeftCellRow; row <= lowerRightCellRow; row++)
		{
			for (int col = upperLeftCellCol; col <= lowerRightCellCol; col++)
			{
				CellData cell = LevelScreen.Instance.Level.field.GetCell(row, col, false);
				if (cell == null) continue;
				
				BaseCellElementView cellElement = LevelScreen.Instance.GetFieldView().GetCellView(cell).GetElementView(row, col, typeof(TypeData)) as BaseCellElementView;
				if (cellElement == null) continue;
				
				Transform tr = cellElement.GetBaseAnim();
				if (tr == null) return null;
				
				// defaultScale ends up as the scale of the last element found, and OnKill applies
				// that value to every collected transform.
				defaultScale = tr.localScale;
				seq.Insert(0f, tr.DOScale(defaultScale * scale, 0.5f));
				seq.Insert(0.5f, tr.transform.DOScale(defaultScale, 0.5f));
				transforms.Add(tr);
			}
		}
		
		// Yoyo plays every other loop in reverse; the cycle starts and ends at the resting scale,
		// so the motion looks the same.
		seq.SetLoops(-1, LoopType.Yoyo);
		seq.OnKill(() =>
		{
			foreach (Transform tr in transforms)
			{
				tr.localScale = defaultScale;
			}
			
		});
		return seq;
	}
	
	//pulse cell object to highlight attention on it
		public Sequence PulseBrick(int row, int col)
		{
			CellData cell = LevelScreen.Instance.Level.field.GetCell(row, col, false);
			// Only the cell's fixed brick pulses: its brick layer grows to 1.2 and returns to
			// scale one, and OnKill resets it to one if it still exists.
			BrickData brick = cell.fixedBrick;
			if (brick == null) return null;
			
			BrickView brickView = LevelScreen.Instance.GetFieldView().GetBrickView(brick);
			Transform tr = brickView.brickLayer.transform;
			Sequence seq = DOTween.Sequence();
			
			seq.Insert(0f, brickView.brickLayer.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.5f));
			seq.Insert(0.5f, brickView.brickLayer.transform.DOScale(Vector3.one, 0.5f));
			seq.SetLoops(-1);
			seq.OnKill(() =>
			{
				if (tr != null) tr.localScale = Vector3.one;
			});
			return seq;
		}
		
		//pulse cell object to highlight attention on it
			public Sequence PulseBricks<T>(int upperLeftCellRow, int upperLeftCellCol, int lowerRightCellRow, int lowerRightCellCol, float scale = 1.2f) where T : IBrickState
			{
				Sequence seq = DOTween.Sequence();
    			List<Transform> transforms = new List<Transform>();
				Vector3 defaultScale = Vector3.one;
    			for (int row = upperLeftCellRow; row <= lowerRightCellRow; row++)
    			{
    				for (int col = upperLeftCellCol; col <= lowerRightCellCol; col++)
    				{
    					CellData cell = LevelScreen.Instance.Level.field.GetCell(row, col, false);
    					if (cell == null) continue;
    					
    					BrickData brick = cell.fixedBrick;
    					if (brick == null) continue;
    					
    					// Only fixed bricks whose State is a T pulse, each brick layer going to
    					// the given scale and back to one.
    					if (!(brick.State is T)) continue;
    					
    					BrickView brickView = LevelScreen.Instance.GetFieldView().GetBrickView(brick);
    					Transform tr = brickView.brickLayer.transform;
    					// As in PulseCellObjects, OnKill restores every collected layer to the
    					// scale read from the last matching brick.
    					defaultScale = tr.localScale;
    					seq.Insert(0f, tr.DOScale(new Vector3(scale, scale, scale), 0.5f));
    					seq.Insert(0.5f, tr.DOScale(Vector3.one, 0.5f));
    					transforms.Add(tr);
    				}
    			}
    			
    			seq.SetLoops(-1, LoopType.Yoyo);
    			seq.OnKill(() =>
    			{
    				foreach (Transform tr in transforms)
    				{
	    				tr.localScale = defaultScale;
    				}
    			});
    			return seq;
			}
	
    /// Pulse cell object to highlight attention on it
    public Sequence PulseBricks(int upperLeftCellRow, int upperLeftCellCol, int lowerRightCellRow, int lowerRightCellCol)
    {
	    // Pulses the fixed brick of every cell in the inclusive rectangle without a type filter,
	    // and resets the layers that still exist to scale one when killed.
	    Sequence seq = DOTween.Sequence();
		List<Transform> transforms = new List<Transform>();
		
		for (int row = upperLeftCellRow; row <= lowerRightCellRow; row++)
		{
			for (int col = upperLeftCellCol; col <= lowerRightCellCol; col++)
			{
				CellData cell = LevelScreen.Instance.Level.field.GetCell(row, col, false);
				BrickData brick = cell.fixedBrick;
				BrickView brickView = LevelScreen.Instance.GetFieldView().GetBrickView(brick);
				seq.Insert(0f, brickView.brickLayer.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.5f));
				seq.Insert(0.5f, brickView.brickLayer.transform.DOScale(Vector3.one, 0.5f));
				transforms.Add(brickView.brickLayer.transform);
			}
		}
		
		seq.SetLoops(-1);
		seq.OnKill(() =>
		{
			foreach (Transform tr in transforms)
			{
				if (tr != null) tr.localScale = Vector3.one;
			}
		});
		return seq;
    }
    
    /// Pulse cell object to highlight attention on it
	public Sequence PulseElementOnBricks<T>(int upperLeftCellRow, int upperLeftCellCol, int lowerRightCellRow, int lowerRightCellCol, float scale = 1.2f) where T : IBrickElement
	{
		Sequence seq = DOTween.Sequence();
		List<Transform> transforms = new List<Transform>();
		Vector3 defaultScale = Vector3.one;
		for (int row = upperLeftCellRow; row <= lowerRightCellRow; row++)
		{
			for (int col = upperLeftCellCol; col <= lowerRightCellCol; col++)
			{
				CellData cell = LevelScreen.Instance.Level.field.GetCell(row, col, false);
				if (cell == null) continue;
				
				BrickData brick = cell.fixedBrick;
				if (brick == null) continue;
				// This filters on the brick's Element being a T and pulses the element layer
				// instead of the brick layer.
				if (!(brick.Element is T)) continue;
				
				BrickView brickView = LevelScreen.Instance.GetFieldView().GetBrickView(brick);
				Transform tr = brickView.brickElementLayer.transform;
				defaultScale = tr.localScale;
				seq.Insert(0f, tr.DOScale(new Vector3(scale, scale, scale), 0.5f));
				seq.Insert(0.5f, tr.DOScale(Vector3.one, 0.5f));
				transforms.Add(tr);
			}
		}

		seq.SetLoops(-1, LoopType.Yoyo);
		seq.OnKill(() =>
		{
			foreach (Transform tr in transforms)
			{
				tr.localScale = defaultScale;
			}
		});
		return seq;
	}
	
	//pulse cell object to highlight attention on it
	public Sequence PulseUIElement(RectTransform element, float increasedScaleMultiplier = 1.1f)
	{
		Vector3 defaultScale = element.localScale;
		// The scale is multiplied, not set, so an element at 0.8 pulses between 0.8 and 0.88 with
		// the default 1.1; OnKill restores 0.8 if the element still exists.
		Vector3 increasedScale = defaultScale * increasedScaleMultiplier;
		Sequence seq = DOTween.Sequence();
		seq.Insert(0f, element.DOScale(increasedScale, 0.5f));
		seq.Insert(0.5f, element.DOScale(defaultScale, 0.5f));
		seq.SetLoops(-1);
		seq.OnKill(() =>
		{
			if (element != null) element.localScale = defaultScale;
		});
		return seq;
	}

	//Clear for rest singletons object
	public void Clear()
	{
		// Detaches the turn-end, swap and boost handlers; removing a handler that is not
		// subscribed does nothing.
		EndTurnManager.OnTurnEnd -= OnTurnEnd;
		EndTurnManager.OnSwapMade -= OnSwap;
		LevelScreen.OnBoostReadyToUse -= _waitForBoostReadyToUse;
		LevelScreen.OnBoostFromPetReadyToUse -= _waitForBoostReadyToUse;
		
		if (_waitForClickCoroutine != null)
		{
			// The callback of a stopped click coroutine never runs.
			MainBehavior.Instance.StopCoroutine(_waitForClickCoroutine);
		}
		
		foreach (var buttonVsAction in _buttonsWaitForClick)
		{
			buttonVsAction.Key.onClick.RemoveListener(buttonVsAction.Value);
		}
		
		// The dictionary is emptied after the loop because changing it during enumeration would
		// throw.
		_buttonsWaitForClick.Clear();
	}
}
