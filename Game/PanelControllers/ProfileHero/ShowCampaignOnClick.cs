/*
 * Switches the UI to the campaign panel. It shows the header, marks the campaign panel and its
 * button as current, then centers the map on the first PVE campaign entry whose hero is the
 * current hero, if any.
 */
using System.Linq;
using UnityEngine;

namespace PanelControllers.ProfileHero
{
	public class ShowCampaignOnClick: MonoBehaviour
	{
		private void OnClick ()
		{
			GetPanel ("Menu Global").GetChildByName ("Panel Header").SetActive (true);

			PanelHeaderManager.instance.SetCurrentPanel (GetPanel ("Panel Campaign"), Tutorial.FindInEntireHierarchy ("Button Campaign"));

			PanelHeaderManager.instance.SetButtonSelected ("Button Campaign");

			var battle = Lanes.Content.CampaignPVE.Values.Where(c => c.hero == CurrentHero.id).FirstOrDefault();

			if (battle != null)
			{
				// The battle id is a string, and int.Parse throws if it is not numeric text.
				MapCameraController.Instance.CenterOnMission(int.Parse(battle.id));
			}
		}

		private GameObject GetPanel (string name)
		{
			return GameObject.FindGameObjectWithTag ("UIRoot").GetChildByName ("Camera UI").GetChildByName (name);
		}
	}
}
