/*
 * Hides the referenced popup object when DeactivatePopup is called.
 */
using UnityEngine;

public class DisableGemsConfirmationPopup : MonoBehaviour {

	public GameObject popup;

	public void DeactivatePopup(){
		popup.SetActive(false);
	}



}
