/*
 * Shows a level-up popup one level at a time. After a frame ends it derives the old and new level
 * from the profile's level and its count of pending level-ups. It then shows the reward box icon
 * and the xp values, claims the reward locally, asks the server to claim it and to resend the
 * profile, broadcasts PLAYER_LEVELUP and tracks the reward. If the pending count is still nonzero
 * after the claim, another pass waits until the panel is closed and then runs the whole popup
 * again.
 */
using GameObject = UnityEngine.GameObject;
using UnityEngine;
using System.Collections;
using System.Linq;
using ServiceMessages;
using Lanes;
using Messages;
using Common;
using Model;
using InGame.Utils;

public class LevelUpXP : MonoBehaviour {

	public GameObject panel_level_up;
	public UILabel 	value_old;
	public UILabel 	value_new;
	public UISprite box_icon;
	public UILabel xp_points;
	public UILabel xp_points_max;
	public GameObject newArenaPanel;
	public UITexture newArenaTexture;
	public UILabel newArenaName;
	public GameObject nextArenaPanel;
	public UITexture nextArenaTexture;
	public UILabel nextArenaName;
	public UILabel unlock_at;

	private void OnEnable(){
		StartCoroutine(showPopup());
	}

	private IEnumerator showPopup()
	{
		yield return new WaitForEndOfFrame();
		
		int level = Profile.GetLevel(PlayerProfile.Instance.data, Content.Parser);
		// Example: level 12 with 3 pending level-ups shows 9 → 10, so the earliest unclaimed step
		// comes first.
		int new_level = level - PlayerProfile.Instance.data.xp_level_up_nlevels + 1;
		
		value_old.text = (level - PlayerProfile.Instance.data.xp_level_up_nlevels).ToString();
		value_new.text = new_level.ToString();
		
		// The reward is read from the entry for the level shown in the popup.
		ServiceMessages.Bundle level_reward = Lanes.Content.xp[new_level.ToString()].reward;
		// Only the first gacha's type picks the icon. If the bundle has no gachas, the sprite
		// keeps its previous value.
		if (level_reward.gachas.Count > 0)
		{
			Lanes.Box level_gacha_reward = Lanes.Content.Boxes[level_reward.gachas[0].type.ToString()];
			box_icon.spriteName = level_gacha_reward.image;
		}

		setXPvalues();
		panel_level_up.SetActive(true);
		panel_level_up.GetComponent<GachaNotificationPanelLevelUp>().boxHUD.SetActive(true);
		
		Profile.ClaimLevelUpReward(PlayerProfile.Instance.data, Content.Parser);
		ClientSession.instance.Send("ProfileClaimLevelUpReward");
		ClientSession.instance.Send("ProfileRequest");
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.PLAYER_LEVELUP, new Common.Parameters());
		TrackingClient.trackPlayerLevelUpXP(level_reward);
		
		// This count is read after ClaimLevelUpReward, so it decides whether another popup
		// follows.
		if (PlayerProfile.Instance.data.xp_level_up_nlevels != 0) {
			StartCoroutine(multipleLevelUp());
		}
	}
	
	/// <summary>
	/// Polls once per frame until the player closes the panel, so the popups never overlap.
	/// </summary>
	private IEnumerator multipleLevelUp(){
		while (panel_level_up.activeSelf){
			yield return null;
		}
		StartCoroutine(showPopup());
	}
	
	private void setXPvalues(){
		int current_points = PlayerProfile.Instance.data.pub.xp;
		// Both xp labels are optional and are filled only when assigned.
		if (xp_points != null) {
			xp_points.text = current_points.ToString();
		}
		// This depends on the xp table's order, and takes the first entry whose threshold is above
		// the current xp. If no entry is above it, the last entry is used.
		string level_xp_compare = Content.Parser.xp.ToList().SkipWhile(p => p.Value.xp <= current_points).DefaultIfEmpty(Content.Parser.xp.Last()).First().Key;
		// Example: with entries "1":0, "2":100, "3":250 and 120 xp, key "3" is chosen and the
		// maximum shown is 250. The key must parse as an integer.
		int level = int.Parse(level_xp_compare);
		int max_points = Content.Parser.xp[level.ToString()].xp;
		if (xp_points_max != null){
			xp_points_max.text = max_points.ToString();
		}
	}
}
