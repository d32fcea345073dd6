/*
 * Places and orients a pointer at a world position, turning it so it points in from the given side
 * and mirroring it horizontally on request.
 */
using UnityEngine;

public class ScenePointerController : MonoBehaviour
{
    public void Setup(Vector3 targetPosition, ObjectSide side, ObjectFlipMode flipMode)
    {
        Vector3 rotationEulerAngles = Vector3.zero;
        // Each side maps to a z rotation in 45-degree steps, going from Top at 0 through UpperLeft
        // at 45 and Left at 90 to UpperRight at 315; any other value, such as Center, keeps zero
        // rotation.
        switch (side)
        {
            case ObjectSide.UpperRight:
                rotationEulerAngles = new Vector3(0, 0, 315);
                break;
            case ObjectSide.Right:
                rotationEulerAngles = new Vector3(0, 0, 270);
                break;
            case ObjectSide.LowerRight:
                rotationEulerAngles = new Vector3(0, 0, 225);
                break;
            case ObjectSide.Bottom:
                rotationEulerAngles = new Vector3(0, 0, 180);
                break;
            case ObjectSide.LowerLeft:
                rotationEulerAngles = new Vector3(0, 0, 135);
                break;
            case ObjectSide.Left:
                rotationEulerAngles = new Vector3(0, 0, 90);
                break;
            case ObjectSide.UpperLeft:
                rotationEulerAngles = new Vector3(0, 0, 45);
                break;
            case ObjectSide.Top:
                rotationEulerAngles = new Vector3(0, 0, 0);
                break;
        }
        transform.rotation = Quaternion.Euler(rotationEulerAngles);
        transform.position = targetPosition;

        // Left negates the current x scale rather than setting a sign, so two Setup calls with
        // Left give back the original orientation.
        this.transform.localScale = new Vector3(flipMode == ObjectFlipMode.Left ? -transform.localScale.x : transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    public void Setup(Transform target, ObjectSide side, ObjectFlipMode flipMode)
    {
        Setup(target.position, side, flipMode);
    }
}
