/*
 * Shows the avatar and localized deploy text of the player's unit at a tier index.
 */
using Common;
using Lanes;
using UnityEngine;

public class TierMessage : MonoBehaviour
{
	public UI2DSprite allyUnit;
	public UILabel allyReadyMsg;

	public Lanes.Avatar avatarType = Lanes.Avatar.Circle;


	public void Init(int tier)
	{
		// Tiers of 4 or more change nothing. The text is set only when the unit name has an entry
		// in UnitsData.
		if(tier < 4)
		{

			string unitName = GameManager.Instance.GetPlayerConfig().units[tier].name;

			if(allyUnit)
				allyUnit.sprite2D = Lanes.UnitExtensions.GetUnitAvatar(unitName, avatarType);

			if(allyReadyMsg)
			if(Lanes.Content.UnitsData.ContainsKey(unitName))
				allyReadyMsg.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[unitName].deployText);
				
		}
	}
}
