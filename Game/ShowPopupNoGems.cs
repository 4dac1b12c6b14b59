/*
 * Sends the player from this popup to the shop and closes it, and hides the 3D box while the popup
 * is enabled.
 */
using UnityEngine;

public class ShowPopupNoGems : MonoBehaviour {

	public GameObject panelHeader;
	public GameObject panelHeaderButtonGacha;
	public GameObject panelGacha;
	public GameObject playerHUD;

	public void goToShop() {
		playerHUD.SetActive(true);
		panelHeader.SetActive(true);
		// Raises a simulated click on the gacha header button before ShopController switches to
		// the shop.
		panelHeaderButtonGacha.SendMessage("OnClick");

		panelGacha.GetComponent<ShopController>().OnButtonGoToShop();

		Messenger.Broadcast(MessengerEventsEnum.CLOSE_THIS_PANEL);
	}

	/// <summary>
	/// The 3D box is hidden on enable and shown again on disable.
	/// </summary>
	private void OnEnable() {
		Messenger<bool>.Broadcast(MessengerEventsEnum.SHOW_BOX_3D, false);
	}

	private void OnDisable() {
		Messenger<bool>.Broadcast(MessengerEventsEnum.SHOW_BOX_3D, true);
	}
}
