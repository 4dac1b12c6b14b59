/*
 * Turns the pink flare and blue light effects on or off with each SHOW_BOX_3D message, the same
 * message ShowBox3D uses to show or hide its box. It listens only while enabled.
 */
using UnityEngine;

public class UltimateBoxParticles : MonoBehaviour {

	public GameObject pinkflares;
	public GameObject bluelight;

	void OnEnable()
	{
		Messenger<bool>.AddListener (MessengerEventsEnum.SHOW_BOX_3D, ShowParticles);
	}

	void OnDisable()
	{
		Messenger<bool>.RemoveListener (MessengerEventsEnum.SHOW_BOX_3D, ShowParticles);
	}

	private void ShowParticles(bool b)
	{
		pinkflares.SetActive (b);
		bluelight.SetActive (b);
	}
}
