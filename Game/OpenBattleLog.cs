/*
 * Clicking opens the battle log panel for the local player's own id.
 */
using UnityEngine; 


public class OpenBattleLog : MonoBehaviour 
{
	void OnClick()
	{
		DynamicPanelsController.Instance.showPlayerBattleLog(PlayerProfile.Instance.data.pub.id);
	}
}
