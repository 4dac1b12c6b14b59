/*
 * Gates the clan button until the player has a clan or enough battles. Start waits for content and
 * profile data, reads the battle threshold from globals and sets which collider takes clicks.
 * Clan-change broadcasts redo that choice. A locked click shows a tooltip with the battles still
 * needed.
 */
using UnityEngine;
using System.Collections;
using Lanes;

public class ButtonStandardClanHUD : MonoBehaviour {
	
	public GameObject tooltipClanBlocked;
	public UILabel tooltiptext;
	public BoxCollider originalCollider;
	private BoxCollider myCollider;
	public GameObject lensflare;

	public MenuButtonController buttonClan;

	private int minBattles;

	void OnEnable() {
		lensflare.SetActive (false);
		myCollider = GetComponent<BoxCollider>();
		Messenger.AddListener(MessengerEventsEnum.CLAN_CHANGED, setColliders);
	}
	
	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHANGED, setColliders);
	}

	IEnumerator Start(){
		while (!Content.Downloaded) {
			yield return null;
		}
		while (PlayerProfile.Instance.data == null || PlayerProfile.Instance.data.pub == null) {
			yield return null;
		}

		minBattles = Content.Parser.Globals.GetInt ("CLAN_UNLOCKED_MIN_BATTLES");
		setColliders();
		if (this.lensflare) {
			// Shown only when the battle count equals the threshold exactly. With a threshold of
			// 5, it shows at 5 battles but not at 4 or 6.
			this.lensflare.SetActive (PlayerProfile.Instance.data.numBattles == this.minBattles);
		}
	}

	/// <summary>
	/// Clans are open once the profile is loaded and the player either already belongs to a clan or
	/// has played at least minBattles.
	/// </summary>
	private bool CanUseClans(){
		return PlayerProfile.IsLoaded && (PlayerProfile.Instance.data.pub.clan != null
		                                  || PlayerProfile.Instance.data.numBattles >= this.minBattles);
	}

	private void setColliders(){
		bool clansOpen = this.CanUseClans ();
		// This object's collider catches clicks while clans are locked; the original button's
		// collider takes over once they open.
		if (myCollider) myCollider.enabled = !clansOpen;
		if (originalCollider) originalCollider.enabled = clansOpen;
	}

	public void OnClick(){
		if (this.CanUseClans ()) {
			setColliders ();
			buttonClan.OnClick ();
		
		} else {
			int battles = PlayerProfile.Instance.data.numBattles;
			// With minBattles 10 and 7 battles, 3 remain, which is more than 1, so the plural text
			// gets "3". With 9 battles, 1 remains and the single-battle text is used.
			this.tooltiptext.text = this.minBattles - battles > 1 ? InGame.Utils.LocUtils.Localize ("TID_TUTORIAL_TOOLTIP_LOCKED", "" + (this.minBattles - battles)) : InGame.Utils.LocUtils.Localize ("TID_CLAN_TOOLTIP_LOCKED_ONE");
			PlayTweens.ResetAndPlay (tooltipClanBlocked, 90);
		}
	}
}
