/*
 * Component offering spotlight enable and disable calls, both of which have empty bodies.
 */
using UnityEngine;

public class SpotlightController : MonoBehaviour 
{
	public SpotlightController() 
	{
	}
	
	public void EnableSpotlight(GameObject targetObj, Color _color)
	{
	}
	
	public void DisableSpotlight()
	{
	}
}
