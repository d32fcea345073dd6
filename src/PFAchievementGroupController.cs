/*
 * Empty component: Load, Start and Update have no body.
 */
using UnityEngine;

public class PFAchievementGroupController : MonoBehaviour
{	
	public void Load()
	{
		
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
