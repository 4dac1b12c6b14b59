/*
 * Reports a click using actionId and a screen context taken from the active scene. In Main_Menu
 * the context is the current panel's name, in scenes whose name starts with "Battle_" it is
 * "InGame", and elsewhere it is empty.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class TrackingClick : MonoBehaviour {
	
	public string actionId;
	
	void OnClick () {

		if(string.IsNullOrEmpty(actionId)) {
			return;
		}

		Scene scene = SceneManager.GetActiveScene ();

		if(scene.name == "Main_Menu") {
			TrackingClient.trackClick (actionId, PanelHeaderManager.instance.currentPanel.name);
		}
		else if (SceneManager.GetActiveScene().name.StartsWith("Battle_")) {
			TrackingClient.trackClick (actionId, "InGame");
		} else {
			TrackingClient.trackClick (actionId, string.Empty);
		}

	}
}
