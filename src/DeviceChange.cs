using System;
using UnityEngine;

/// <summary>
/// Watches which landscape side the device is held in. The game runs in landscape, so only
/// LandscapeLeft and LandscapeRight count; face up, face down and portrait keep the last side.
/// orientation stays Unknown until an instance in a scene has seen a landscape side.
/// </summary>
public class DeviceChange : MonoBehaviour
{
    public static event Action<DeviceOrientation> OnOrientationChange;

    public static DeviceOrientation orientation = DeviceOrientation.Unknown;

    private void Update()
    {
        DeviceOrientation current = Input.deviceOrientation;
        if (current != DeviceOrientation.LandscapeLeft && current != DeviceOrientation.LandscapeRight)
        {
            return;
        }

        if (current != orientation)
        {
            orientation = current;
            if (OnOrientationChange != null)
            {
                OnOrientationChange(current);
            }
        }
    }
}
