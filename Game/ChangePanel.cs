/*
 * Activate hides each non-null object in deactivate, then shows each non-null object in activate,
 * so an object in both lists ends up active.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangePanel : MonoBehaviour
{
	public List<GameObject> activate;

	public List<GameObject> deactivate;

	public void Activate (){
		foreach (var g in deactivate) {
			if (g != null) {
				g.SetActive (false);
			}
		}
		foreach (var g in activate) {
			if (g != null) {
				g.SetActive (true);
			}
		}
	}
}   
