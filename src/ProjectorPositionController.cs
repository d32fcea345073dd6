/*
 * Each physics step, keeps this object over the linked bone at height _yPos.
 */
using UnityEngine;

public class ProjectorPositionController : MonoBehaviour

{
	[SerializeField] private Transform _linkedBone;
	[SerializeField] private float _yPos = 4f;

    private void FixedUpdate()
    {
		transform.position = new Vector3(_linkedBone.position.x, _yPos, _linkedBone.position.z);
	}
}
