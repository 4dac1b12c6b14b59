/*
 * Copies every listed Behaviour onto a recipient through CopyComponent, and enables each returned
 * copy when enable is set.
 */
using UnityEngine;
using InGame.Utils;

public class CopyComponents : MonoBehaviour 
{
	public bool enable;
	public Behaviour[] components;

	public void CopyTo(GameObject recipient)
	{
		foreach(var component in components)
		{
			var tComponent = component.CopyComponent<Behaviour>(recipient);
			if(tComponent && enable)
			{
				tComponent.enabled = true;
			}
		}	
	}
}
