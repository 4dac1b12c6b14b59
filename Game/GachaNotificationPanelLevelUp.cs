/*
 * Shows the pending gacha box count on the level-up panel and keeps the continue prompt hidden
 * until asked. When the tweens end it refreshes the count from the profile and, if the box HUD
 * isn't active, broadcasts GACHA_BOX_LEVEL_UP.
 */
using UnityEngine;

public class GachaNotificationPanelLevelUp : MonoBehaviour
{
	public UILabel notification;
	public GameObject tap2continue;
	int gachasinbox;
	public GameObject boxHUD;
	
	void OnEnable()
	{
		tap2continue.SetActive(false);
		gachasinbox = PlayerProfile.Instance.data.gachas.Count;
		if (notification)
		{
			notification.text = gachasinbox.ToString();
			// The badge is hidden when there are no boxes.
			notification.gameObject.SetActive(gachasinbox > 0);
		}
	}
	
	public void showTap2continue()
	{
		tap2continue.SetActive(true);
	}

	public void OnTweensFinished(){
		if (notification) {
			// The count is read again here, since it may have changed while the tweens ran.
			notification.gameObject.SetActive(PlayerProfile.Instance.data.gachas.Count > 0);
			notification.text = PlayerProfile.Instance.data.gachas.Count.ToString();
		}
		
		// activeSelf checks only the HUD's own flag, not whether its parents are active.
		if(!boxHUD.activeSelf){
			Common.Parameters parameters = new Common.Parameters();
			Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.GACHA_BOX_LEVEL_UP, parameters);
		}
		
	}
}
