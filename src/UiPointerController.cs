/*
 * Places a pointer UI element next to a target on a canvas. The side picks a rotation in 45-degree
 * steps and an offset that puts the pointer just outside the target's box. Setup parents the
 * pointer to the given canvas, or to the current one when none is given, moves it to the target's
 * world position and adds the offset to its anchored position. It can mirror the pointer
 * horizontally and sets its first child's local position from a preset distance or an explicit
 * vector. The RectTransform overload passes the target's world position and sizeDelta to the main
 * overload.
 */
using UnityEngine;

public class UiPointerController : MonoBehaviour
{
	public void Setup(Canvas canvas, Vector3 targetPosition, Vector2 targetScreenSize, ObjectSide side, ObjectFlipMode flipMode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close, Vector2? posVector = null)
	{
		RectTransform component = GetComponent<RectTransform>();
		Vector2 vector = Vector2.zero;
		// Half the child image's height is the pointer's own reach; it is added to half the target
		// size along each offset axis.
		float y = GetComponentInChildren<UnityEngine.UI.Image>().GetComponent<RectTransform>().sizeDelta.y;
		Vector3 euler = Vector3.zero;
		// A side value not listed below leaves both rotation and offset at zero.
		switch (side)
		{
		case ObjectSide.UpperRight:
			euler = new Vector3(0f, 0f, 315f);
			// Example: an image height of 100 and a 200 by 120 target give (50 + 100, 50 + 60) =
			// (150, 110). Diagonal sides offset on both axes, straight sides on one.
			vector = new Vector2(y / 2f + targetScreenSize.x / 2f, y / 2f + targetScreenSize.y / 2f);
			break;
		case ObjectSide.Right:
			euler = new Vector3(0f, 0f, 270f);
			vector = new Vector2(y / 2f + targetScreenSize.x / 2f, 0f);
			break;
		case ObjectSide.LowerRight:
			euler = new Vector3(0f, 0f, 225f);
			vector = new Vector2(y / 2f + targetScreenSize.x / 2f, 0f - y / 2f - targetScreenSize.y / 2f);
			break;
		case ObjectSide.Bottom:
			euler = new Vector3(0f, 0f, 180f);
			vector = new Vector2(0f, 0f - y / 2f - targetScreenSize.y / 2f);
			break;
		case ObjectSide.LowerLeft:
			euler = new Vector3(0f, 0f, 135f);
			vector = new Vector2(0f - y / 2f - targetScreenSize.x / 2f, 0f - y / 2f - targetScreenSize.y / 2f);
			break;
		case ObjectSide.Left:
			euler = new Vector3(0f, 0f, 90f);
			vector = new Vector2(0f - y / 2f - targetScreenSize.x / 2f, 0f);
			break;
		case ObjectSide.UpperLeft:
			euler = new Vector3(0f, 0f, 45f);
			vector = new Vector2(0f - y / 2f - targetScreenSize.x / 2f, y / 2f + targetScreenSize.y / 2f);
			break;
		case ObjectSide.Top:
			euler = new Vector3(0f, 0f, 0f);
			vector = new Vector2(0f, y / 2f + targetScreenSize.y / 2f);
			break;
		}
		component.rotation = Quaternion.Euler(euler);
		if (canvas == null)
		{
			canvas = WindowsManager.Instance.GetCurrentCanvas();
		}
		// worldPositionStays false keeps the local values under the new parent, and
		// SetAsLastSibling draws the pointer above its siblings.
		base.transform.SetParent(canvas.transform, worldPositionStays: false);
		base.transform.SetAsLastSibling();
		component.position = targetPosition;
		// The offset is added only after the world position is set, so it is applied in anchored
		// units around the target, and z is forced to -1000.
		Vector3 anchoredPosition3D = new Vector3(component.anchoredPosition3D.x + vector.x, component.anchoredPosition3D.y + vector.y, -1000f);
		component.anchoredPosition3D = anchoredPosition3D;
		// Only ObjectFlipMode.Left negates the x scale. It flips whatever sign the scale already
		// has, so a second Setup with Left flips back.
		component.localScale = new Vector3((flipMode != ObjectFlipMode.Left) ? component.localScale.x : (0f - component.localScale.x), component.localScale.y, component.localScale.z);
		Transform child = component.GetChild(0);
		if (!(child == null))
		{
			switch (posMode)
			{
			case ObjectPositionMode.VeryClose:
				child.transform.localPosition = new Vector3(65f, 65f, 0f);
				break;
			case ObjectPositionMode.Close:
				child.transform.localPosition = new Vector3(80f, 75f, 0f);
				break;
			case ObjectPositionMode.Middle:
				child.transform.localPosition = new Vector3(100f, 90f, 0f);
				break;
			case ObjectPositionMode.Far:
				child.transform.localPosition = new Vector3(115f, 100f, 0f);
				break;
			}
			if (posVector.HasValue)
			{
				// An explicit posVector overrides the preset; its implicit conversion to Vector3
				// gives z = 0.
				child.transform.localPosition = posVector.Value;
			}
		}
	}

	public void Setup(Canvas canvas, RectTransform target, ObjectSide side, ObjectFlipMode flipMode = ObjectFlipMode.Right, ObjectPositionMode posMode = ObjectPositionMode.Close, Vector2? posVector = null)
	{
		// sizeDelta is passed unchanged as targetScreenSize.
		Setup(canvas, target.position, target.sizeDelta, side, flipMode, posMode, posVector);
	}
}
