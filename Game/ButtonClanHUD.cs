/*
 * Swaps a HUD button between a clan banner and a plain standard. Start waits until the session is
 * connected and the profile's public data has loaded, then shows the banner only if that data has
 * a clan. While enabled, banner-selection, clan-leave and cancel-edit broadcasts switch the view.
 */
using UnityEngine;
using System.Collections;
using Lanes;

public class ButtonClanHUD : MonoBehaviour {

	public ClanBanner banner;
	public GameObject standard;
	public GameObject tooltip_unlockedClan;
	
	void OnEnable() {
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, bannerChanged);
		Messenger.AddListener (MessengerEventsEnum.CLAN_LEAVE, clanLeave);
		Messenger<string>.AddListener (MessengerEventsEnum.CLAN_CANCEL_EDIT, clanLeaveWithName);
		tooltip_unlockedClan.SetActive (true);
	}
	
	void OnDisable() {
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, bannerChanged);
		Messenger.RemoveListener (MessengerEventsEnum.CLAN_LEAVE, clanLeave);
		Messenger<string>.RemoveListener (MessengerEventsEnum.CLAN_CANCEL_EDIT, clanLeaveWithName);
	}

	IEnumerator Start(){
		while (!ClientSession.IsConnected || PlayerProfile.Instance.data == null || PlayerProfile.Instance.data.pub == null) {
			yield return null;
		}

        showClanBanner(false);

		if (Model.Clans.hasClan(PlayerProfile.Instance.data.pub)) {
			this.banner.init(PlayerProfile.Instance.data.pub.clan.banner);
			showClanBanner(true);
		}
	}

	private void bannerChanged(string data){
		// Any data other than "0-0-0" shows the banner; "0-0-0" shows the standard, though the
		// banner is still initialised with it.
		showClanBanner (data!="0-0-0");
		this.banner.init(data);
	}

	private void clanLeave(){
		showClanBanner (false);
	}

	private void clanLeaveWithName(string clanName){
		clanLeave ();
	}

	/// <summary>
	/// Banner and standard are always set opposite, so exactly one of them is visible.
	/// </summary>
	private void showClanBanner(bool b){
		this.banner.gameObject.SetActive (b);
		this.standard.SetActive (!b);
	}
}
