/*
 * Dims the current UI canvas with a full-screen overlay and cuts shaped holes over chosen targets,
 * through one shared instance. Each public Highlight method sets the mask shape and calls Show,
 * which builds the overlay on first use and adds one mask per target under it. Masks pile up
 * across calls until Close removes the overlay and all masks. The shape is stored in a field, so
 * it applies only to masks made by the call that set it. IsPointInHighlightedArea lets other code
 * test whether a screen point falls on any mask.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Hider {
	
	public enum MaskType {
		RoundedRectangle,
		Circle,
		Rectangle
	}

	/// <summary>
	/// Overlay instance, null while hidden; IsVisible and CreateBackground rely on that.
	/// </summary>
	private RectTransform _background;
	/// <summary>
	/// Every mask created since the last Close, in creation order; its count also sets each new
	/// mask's depth.
	/// </summary>
	private List<RectTransform> _masks = new List<RectTransform>();
	
	private readonly RectTransform _backgroundPrefab;
	private readonly RectTransform _roundedRectangleMaskPrefab;
	private readonly RectTransform _rectangleMaskPrefab;
	private readonly RectTransform _circleMaskPrefab;
	private MaskType _maskType = MaskType.RoundedRectangle;
	
	private static Hider _instance;

	/// <summary>
	/// Loads the overlay and the three mask prefabs from Resources once, when Instance is first
	/// read.
	/// </summary>
	private Hider() {
		_backgroundPrefab = Resources.Load<RectTransform>("UI/Hider/UiHider");
		
		_roundedRectangleMaskPrefab = Resources.Load<RectTransform>("UI/Hider/UiMask_RoundedRectangle");
		_rectangleMaskPrefab = Resources.Load<RectTransform>("UI/Hider/UiMask_Rectangle");
		_circleMaskPrefab = Resources.Load<RectTransform>("UI/Hider/UiMask_Circle");
	}
	
	public void HighlightCircle(RectTransform uiTarget) {
		HighlightCircle(uiTarget, Vector2.one);
	}
	
	public void HighlightCircle(RectTransform uiTarget, Vector2 multiplier) {
		_maskType = MaskType.Circle;
		Show(uiTarget, multiplier);
	}
	
	public void HighlightCircle(WorldMaskData data) {
		HighlightCircle(data, Vector2.one);
	}

	public void HighlightCircle(WorldMaskData data, Vector2 multiplier) {
		_maskType = MaskType.Circle;
		Show(data, multiplier);
	}

	public void HighlightCircle(RectMaskData data) {
		HighlightCircle(data, Vector2.one);
	}

	public void HighlightCircle(RectMaskData data, Vector2 multiplier) {
		_maskType = MaskType.Circle;
		Show(data, multiplier);
	}
	
	public void HighlightCircle(IEnumerable<RectTransform> uiTargets) {
		HighlightCircle(uiTargets, Vector2.one);
	}
	
	public void HighlightCircle(IEnumerable<RectTransform> uiTargets, Vector2 multiplier) {
		_maskType = MaskType.Circle;
		Show(uiTargets, multiplier);
	}

	public void HighlightCircle(IEnumerable<RectMaskData> uiTargets) {
		HighlightCircle(uiTargets, Vector2.one);
	}

	public void HighlightCircle(IEnumerable<RectMaskData> uiTargets, Vector2 multiplier) {
		_maskType = MaskType.Circle;
		Show(uiTargets, multiplier);
	}


	public static Hider Instance {
		get {
			if (_instance == null) {
				_instance = new Hider();
			}
			return _instance;
		}
	}
	
	public bool IsVisible => _background != null;

	private void Show(RectTransform uiTarget, Vector2 multiplier) {
		CreateBackground();
		
		// A null target still leaves the dimmed overlay up, only with no hole.
		if (uiTarget == null) {
			return;
		}

		CreateMask(uiTarget, multiplier);
	}

	private void Show(WorldMaskData data, Vector2 multiplier) {
		CreateBackground();

		CreateMask(data, multiplier);
	}
	
	private void ShowWithOffset(WorldMaskData data, Vector2 multiplier, Vector2 offset) {
		CreateBackground();

		CreateMaskWithOffset(data, multiplier, offset);
	}

	private void Show(RectMaskData data, Vector2 multiplier) {
		CreateBackground();

		CreateMask(data, multiplier);
	}

	private void Show(IEnumerable<RectTransform> uiTargets, Vector2 multiplier) {
		CreateBackground();
		
		foreach (var target in uiTargets) {
			CreateMask(target, multiplier);
		}
	}

	private void Show(IEnumerable<RectMaskData> uiTargets, Vector2 multiplier) {
		CreateBackground();
		
		foreach (var target in uiTargets) {
			CreateMask(target, multiplier);
		}
	}

	private void CreateBackground() {
		if (_background != null) {
			return;
		}
		
		Debug.Log("Hider is up!");
		
		// Parented to the canvas WindowsManager reports at this moment and made the last sibling
		// so it draws above that canvas's other children; an overlay that already exists stays
		// where it is.
		_background = UnityEngine.Object.Instantiate(_backgroundPrefab).GetComponent<RectTransform>();
		_background.transform.SetParent(WindowsManager.Instance.GetCurrentCanvas().transform, false);
		_background.SetAsLastSibling();
	}
	
	private void CreateMask(RectTransform target, Vector2 multiplier) {
		var data = new WorldMaskData {
			worldPosition = target.position, 
			size = target.sizeDelta
		};
		CreateMask(data, multiplier);
	}
	
	private void CreateMask(RectMaskData data, Vector2 multiplier) {
		var mask = CreateMaskObject(data.size, multiplier);
		// The anchored position is taken as is, relative to the overlay's anchors; depth follows
		// the same rule as the world variant.
		mask.anchoredPosition3D = new Vector3(data.rectPosition.x, data.rectPosition.y, (-_masks.Count / 10f) - 1);
	}

	private void CreateMask(WorldMaskData data, Vector2 multiplier) {
		var mask = CreateMaskObject(data.size, multiplier);
		mask.position = data.worldPosition;
		// World placement comes first, then the anchored x and y it produced are kept and only z
		// is replaced. CreateMaskObject has already added the mask, so the first gets z = -1/10 -
		// 1 = -1.1, the second -1.2, and so on.
		mask.anchoredPosition3D = new Vector3(mask.anchoredPosition3D.x, mask.anchoredPosition3D.y, (-_masks.Count / 10f) - 1);
	}
	
	private void CreateMaskWithOffset(WorldMaskData data, Vector2 multiplier, Vector2 offset) {
		var mask = CreateMaskObject(data.size, multiplier);
		mask.position = data.worldPosition;
		// As in CreateMask, but the offset is added in the overlay's anchored units after world
		// placement.
		mask.anchoredPosition3D = new Vector3(mask.anchoredPosition3D.x + offset.x, mask.anchoredPosition3D.y + offset.y, (-_masks.Count / 10f) - 1);
	}

	/// <summary>
	/// Instantiates the prefab for the current _maskType under the overlay, so CreateBackground
	/// must run first; size is scaled per axis, e.g. (100, 40) with multiplier (1.2, 1.5) becomes
	/// (120, 60).
	/// </summary>
	private RectTransform CreateMaskObject(Vector2 size, Vector2 multiplier) {
		var mask = UnityEngine.Object.Instantiate(MaskPrefab);
		mask.transform.SetParent(_background.transform, false);
		
		size.x *= multiplier.x;
		size.y *= multiplier.y;
		
		mask.sizeDelta = size;
		_masks.Add(mask);
		return mask;
	}

	/// <summary>
	/// With nothing shown, only an empty list is cleared. Masks are destroyed one by one and the
	/// list emptied, so the next highlight starts again at depth -1.1.
	/// </summary>
	public void Close() {
		if (_background != null && _background.gameObject != null) {
			UnityEngine.Object.Destroy(_background.gameObject);
			_background = null;
		}

		for (var i = 0; i < _masks.Count; i++) {
			if (_masks[i] != null && _masks[i].gameObject != null) {
				UnityEngine.Object.Destroy(_masks[i].gameObject);
			}
		}
		_masks.Clear();
	}

	/// <summary>
	/// Tests each mask's rectangle with the UI camera, so a circle mask counts its full bounding
	/// rectangle; returns false when there are no masks.
	/// </summary>
	public bool IsPointInHighlightedArea(Vector2 screenPoint) {
		foreach (var mask in _masks) {
			if (RectTransformUtility.RectangleContainsScreenPoint(mask, screenPoint, CameraHelper.GetUiCamera())) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Prefab for the last shape chosen; null for a value not listed.
	/// </summary>
	private RectTransform MaskPrefab {
		get {
			switch (_maskType) {
				case MaskType.RoundedRectangle: return _roundedRectangleMaskPrefab;
				case MaskType.Circle: return _circleMaskPrefab;
				case MaskType.Rectangle: return _rectangleMaskPrefab;
			}

			return null;
		}
	}

	
	
	/// <summary>
	/// The Rectangle and RoundedRectangle groups mirror the Circle group, each setting its shape
	/// before Show.
	/// </summary>
	public void HighlightRectangle(RectTransform uiTarget) {
		HighlightRectangle(uiTarget, Vector2.one);
	}
	
	public void HighlightRectangle(RectTransform uiTarget, Vector2 multiplier) {
		_maskType = MaskType.Rectangle;
		Show(uiTarget, multiplier);
	}
	
	public void HighlightRectangle(WorldMaskData data) {
		HighlightRectangle(data, Vector2.one);
	}

	public void HighlightRectangle(WorldMaskData data, Vector2 multiplier) {
		_maskType = MaskType.Rectangle;
		Show(data, multiplier);
	}

	public void HighlightRectangle(RectMaskData data) {
		HighlightRectangle(data, Vector2.one);
	}

	public void HighlightRectangle(RectMaskData data, Vector2 multiplier) {
		_maskType = MaskType.Rectangle;
		Show(data, multiplier);
	}
	
	public void HighlightRectangle(IEnumerable<RectTransform> uiTargets) {
		HighlightRectangle(uiTargets, Vector2.one);
	}
	
	public void HighlightRectangle(IEnumerable<RectTransform> uiTargets, Vector2 multiplier) {
		_maskType = MaskType.Rectangle;
		Show(uiTargets, multiplier);
	}

	public void HighlightRectangle(IEnumerable<RectMaskData> uiTargets) {
		HighlightRectangle(uiTargets, Vector2.one);
	}

	public void HighlightRectangle(IEnumerable<RectMaskData> uiTargets, Vector2 multiplier) {
		_maskType = MaskType.Rectangle;
		Show(uiTargets, multiplier);
	}
	
	

	
	
	
	public void HighlightRoundedRectangle(RectTransform uiTarget) {
		HighlightRoundedRectangle(uiTarget, Vector2.one);
	}
	
	public void HighlightRoundedRectangle(RectTransform uiTarget, Vector2 multiplier) {
		_maskType = MaskType.RoundedRectangle;
		Show(uiTarget, multiplier);
	}
	
	public void HighlightRoundedRectangle(WorldMaskData data) {
		HighlightRoundedRectangle(data, Vector2.one);
	}

	public void HighlightRoundedRectangle(WorldMaskData data, Vector2 multiplier) {
		_maskType = MaskType.RoundedRectangle;
		Show(data, multiplier);
	}
	
	/// <summary>
	/// Only the rounded shape has an offset variant; the offset moves the hole after world
	/// placement.
	/// </summary>
	public void HighlightRoundedRectangleWithOffset(WorldMaskData data, Vector2 multiplier, Vector2 offset) {
		_maskType = MaskType.RoundedRectangle;
		ShowWithOffset(data, multiplier, offset);
	}
	
	public void HighlightRoundedRectangle(RectMaskData data) {
		HighlightRoundedRectangle(data, Vector2.one);
	}

	public void HighlightRoundedRectangle(RectMaskData data, Vector2 multiplier) {
		_maskType = MaskType.RoundedRectangle;
		Show(data, multiplier);
	}
	
	public void HighlightRoundedRectangle(IEnumerable<RectTransform> uiTargets) {
		HighlightRoundedRectangle(uiTargets, Vector2.one);
	}
	
	public void HighlightRoundedRectangle(IEnumerable<RectTransform> uiTargets, Vector2 multiplier) {
		_maskType = MaskType.RoundedRectangle;
		Show(uiTargets, multiplier);
	}

	public void HighlightRoundedRectangle(IEnumerable<RectMaskData> uiTargets) {
		HighlightRoundedRectangle(uiTargets, Vector2.one);
	}

	public void HighlightRoundedRectangle(IEnumerable<RectMaskData> uiTargets, Vector2 multiplier) {
		_maskType = MaskType.RoundedRectangle;
		Show(uiTargets, multiplier);
	}



}
