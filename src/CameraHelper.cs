/*
 * Eases a camera toward a target point with a coroutine run on the MainBehavior singleton. Once
 * every axis is within the tolerance, it snaps the camera onto the target and calls the optional
 * callback. It also finds the camera on the object named "UI Camera", falling back to the main
 * camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraHelper
{
    public float movSpeed = 10f;
    public float fallibility = 0.01f;

    public void MoveCameraToPosition(Camera camera, Vector3 destination, Action OnMovementDone)
    {
        if (camera == null)
            return;

        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(CameraMovementCrtn(camera, destination, OnMovementDone));
    }

    System.Collections.IEnumerator CameraMovementCrtn(Camera camera, Vector3 destination, Action OnMovementDone)
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();

            // Each frame covers a fraction of the remaining distance, about 10/60 ≈ 0.17 at 60
            // fps, so movement slows near the target and relies on the tolerance check to end.
            camera.transform.position = Vector3.Lerp(camera.transform.position, destination, Time.deltaTime * movSpeed);
            Vector3 diff = destination - camera.transform.position;
            if (Mathf.Abs(diff.x) < fallibility && Mathf.Abs(diff.y) < fallibility && Mathf.Abs(diff.z) < fallibility)
                break;
        }

        // Removes the leftover offset, up to the tolerance on each axis, that the easing leaves.
        camera.transform.position = destination;

        if (OnMovementDone != null)
            OnMovementDone();
    }


    public static Camera GetUiCamera()
    {
        var uiCamera = GameObject.Find("UI Camera");
        if (uiCamera == null)
            return Camera.main;
        return uiCamera.GetComponent<Camera>();
    }
 }
