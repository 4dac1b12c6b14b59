/*
 * Shows a panel over one campaign map node with the opposing team's avatars, its reward icons and
 * a single status sub-panel, driven by the saved status of battle num. On enable it waits a frame,
 * reads that status and draws slot, team and rewards. It also subscribes to map-press and
 * button-click broadcasts, whose handlers compare the broadcast number with num to decide between
 * opening this panel and playing its hide tween. currentStatus steers every handler, and Hidden
 * marks both a closed panel and a battle whose timer is still running. Hero battles also run a
 * coroutine that pops a tooltip at random intervals while the slot is closed and locked.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Lanes;
using InGame.Utils;

public class CampaignSlotTeam : MonoBehaviour {

	public GameObject up_arrow;

	public GameObject down_arrow;

	public UIGrid gridTeam;

	public UIGrid gridRewardsOther;

	public UIGrid gridRewardsClaim;
	
	private UIGrid gridRewards;
	
	public UIAtlas gemAtlas;

	public UIAtlas Atlas;

	public GameObject[] rewardItems;

	public GameObject[] status;
	
	public GameObject tooltip;
	
	/// <summary>
	/// True when the parent node is at or below y 0, so the panel hangs below it and the up arrow
	/// is the one shown.
	/// </summary>
	private bool upSide = false;

	/// <summary>
	/// Not always the saved status: Hidden is written here whenever the panel is closed or a battle
	/// timer is running.
	/// </summary>
	private Model.Campaign.Status currentStatus;

	private ServiceMessages.Bundle reward;
	
	/// <summary>
	/// Receives each reward item DrawReward shows, in the order gems, materials, gachas.
	/// </summary>
	private List<GameObject> collectable_rewards = new List<GameObject>();

	/// <summary>
	/// Handle of the pending tooltip coroutine, kept so playTweensHide can stop it before starting
	/// a new one and only one cycle runs.
	/// </summary>
	private Coroutine showTooltipCO = null;
	
	/// <summary>
	/// Guards playTweensHide so the hide tween plays once until playTweensShow clears it.
	/// </summary>
	private bool isHidden = false;

	private bool lastArrowshow = false;

	/// <summary>
	/// Set by animRewards and cleared by markAsCompleted; OnDisable reads it to hide the receptor
	/// panel if the animation is cut short.
	/// </summary>
	private bool doingAnimRewards = false;
	
	/// <summary>
	/// Battle index, used directly into campaignBattles and as a string key into campaignPVE.
	/// </summary>
	public int num { get; set; }

	void Awake() {
		// Starts collapsed with no status sub-panel active and gridRewards assigned before any
		// draw.
		hidden ();
	}
	
	IEnumerator StartMap() {
		yield return new WaitForEndOfFrame ();
		CampaignBattleStatus ();
	}
	
	void OnEnable() {
		// Both reward grids start inactive; the status methods reactivate the one gridRewards
		// points to.
		gridRewardsClaim.gameObject.SetActive (false);
		gridRewardsOther.gameObject.SetActive (false);
		StartCoroutine (StartMap ());
		Messenger<int>.AddListener (MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, modifyStatus);
		Messenger<int>.AddListener (MessengerEventsEnum.CAMPAIGN_MAP_PRESSED, OnMapPressed);
	}
	
	void OnDisable() {
		Messenger<int>.RemoveListener (MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, modifyStatus);
		Messenger<int>.RemoveListener (MessengerEventsEnum.CAMPAIGN_MAP_PRESSED, OnMapPressed);
		// Coroutines are stopped here only for hero slots, where the tooltip loop runs.
		if (Model.Campaign.isHero(num, Content.Parser)) {
			StopAllCoroutines();
		}
		// Cleans up the receptor panel and tween state when the reward animation has not reached
		// markAsCompleted.
		if(doingAnimRewards) {
			DynamicPanelsController.Instance.hideReceptorReward();
			playTweensHide();
			doingAnimRewards = false;
		}
	}

	void Update() {
		zoom2d ();
	}
	
	/// <summary>
	/// Runs every frame: a parent at y 30 puts the panel at 100 with upSide false, a parent at y
	/// -10 puts it at -125 with upSide true.
	/// </summary>
	void zoom2d() {
		float posy;
		if (transform.parent.localPosition.y > 0) {
			posy = 100f;
		} else {
			posy = -125f;
		}
		gameObject.transform.localPosition = new Vector3 (transform.localPosition.x, posy, 0f);	
		upSide = posy < 0;
	}

	/// <summary>
	/// Shows exactly one arrow when show is true, picked by upSide, and none when false; the flag
	/// is kept in lastArrowshow.
	/// </summary>
	void showArrow(bool show) {
		lastArrowshow = show;
		down_arrow.SetActive (!upSide && lastArrowshow);
		up_arrow.SetActive (upSide && lastArrowshow);
	}
	
	void CampaignBattleStatus() {
		if (Model.Campaign.isHero (num, Content.Parser)) {
			showTooltipCO = StartCoroutine (showTooltip());
		}
		currentStatus = PlayerProfile.Instance.data.campaignBattles[num].status;
		if (Model.Campaign.hasActiveTimer (
			PlayerProfile.Instance.data, 
			Content.Parser,
			num,
			currentStatus,
			CurrentServerTime.Instance.now())) {
			// A running timer closes the slot on first draw; it can still be opened later by a
			// click.
			currentStatus = Model.Campaign.Status.Hidden;
		}
		DrawSlot ();
		DrawTeam ();
		DrawReward (Content.Parser.campaignPVE [num.ToString ()].reward);
	}
	
	/// <summary>
	/// Only Fight opens on its own, with the show tween deferred a frame; Locked and Completed
	/// collapse, and Hidden leaves the panel as it is.
	/// </summary>
	void DrawSlot() {
		upSide = transform.parent.localPosition.y < 0 ? true :false;
		switch (currentStatus) {
		case(Model.Campaign.Status.Locked):
		case(Model.Campaign.Status.Completed):
			hidden();
			break;
		case(Model.Campaign.Status.Fight):
			StartCoroutine (initTweensShow());
			Fight ();
			break;
		}
	}

	/// <summary>
	/// Rereads the saved status, dropping the timer override set at draw time.
	/// </summary>
	void ShowSlotWhenClicked() {
		currentStatus = PlayerProfile.Instance.data.campaignBattles[num].status;
		if (Model.Campaign.isHero (num, Content.Parser)) {		
			// The hero tooltip and all of this slot's coroutines are stopped before the panel
			// opens.
			tooltip.SetActive (false);
			StopAllCoroutines();
		}
		switch (currentStatus) { 
		case(Model.Campaign.Status.Locked):
			playTweensShow();
			Locked();
			break;		
		case(Model.Campaign.Status.Completed):
			playTweensShow();
			Completed();
			break;		
		case(Model.Campaign.Status.Fight):
			// A Fight battle opens only when it has a timer and that timer is ready; otherwise the
			// status stays Hidden and nothing is shown.
			if(Model.Campaign.hasTimer(Content.Parser, num, currentStatus) &&
				Model.Campaign.isTimerReady(
					PlayerProfile.Instance.data, 
					Content.Parser,
					num,
					CurrentServerTime.Instance.now())) {
				StartCoroutine (initTweensShow());
				Fight ();
			} else {
				currentStatus = Model.Campaign.Status.Hidden;
			}
			break;
		}
	}
	
	public void hidden() {
		gridRewards = gridRewardsOther;
		isHidden = true;
		gridTeam.gameObject.SetActive (false);
		gridRewards.gameObject.SetActive (false);
		foreach (GameObject st in status) {
			st.SetActive (false);
		}
		currentStatus = Model.Campaign.Status.Hidden;
		showArrow (false);
	}
	
	void Locked() {
		gridRewards = gridRewardsOther;	
		gridTeam.gameObject.SetActive (true);
		gridRewards.gameObject.SetActive (true);
		activateStatus (Model.Campaign.Status.Locked);	
		showArrow (true);
	}
	
	void Fight() {
		gridRewards = gridRewardsOther;
		isHidden = false;
		gridTeam.gameObject.SetActive (true);
		gridRewards.gameObject.SetActive (true);
		activateStatus (Model.Campaign.Status.Fight);	
		showArrow (true);
	}

	void Claim() {
	}

	void Completed() {
		gridRewards = gridRewardsOther;
		isHidden = false;
		gridTeam.gameObject.SetActive (true);
		gridRewards.gameObject.SetActive (false);
		activateStatus (Model.Campaign.Status.Completed);
		showArrow (true);
		// For battles 0 to 2, status[3] swaps its fight button and label for its tutorial child.
		if (num <= 2) {
			status [3].GetChildByName ("buttonFight").gameObject.SetActive (false);
			status [3].GetChildByName ("Label").gameObject.SetActive (false);
			status [3].GetChildByName ("tutorial").gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// The enum's integer value is the index: a status whose value is 1 activates status[1] and
	/// deactivates every other entry.
	/// </summary>
	void activateStatus(Model.Campaign.Status st) {
		for(int i = 0; i < status.Length; i++) {
			status[i].SetActive((int)st == i ? true : false);
		}
	}

	void DrawTeam () {
		// Sets one avatar per child of gridTeam, so the team list needs at least as many units as
		// the grid has children.
		List<Lanes.MetaContentParser.CampaignBattle.TeamUnit> team  = Content.Parser.campaignPVE [num.ToString()].team;
		List<Transform> childs = gridTeam.GetChildList ();
		for (int i = 0; i < childs.Count; i++) {
			childs[i].GetComponent<UI2DSprite>().sprite2D = team[i].hero.GetUnitAvatar(Lanes.Avatar.Button);
		}
	}

	/// <summary>
	/// OnPress broadcasts the pressed button, or -1 by default. Locked and Completed always hide,
	/// Hidden hides unless the press is for this slot, and Fight replays its tween only for this
	/// slot.
	/// </summary>
	void OnMapPressed(int onNum) {
		switch (currentStatus) {
		case(Model.Campaign.Status.Locked):
		case(Model.Campaign.Status.Completed):
			playTweensHide ();
			break;
		case(Model.Campaign.Status.Hidden):
			if(num != onNum) {
				playTweensHide();
			}
			break;
		case(Model.Campaign.Status.Fight):
			if(num == onNum) {
				PlayTweens.ResetAndPlay (gameObject, 40);
			}
			break;
		}
	}

	/// <summary>
	/// A click on this slot while closed opens it, clicks for other slots hide it, and an open
	/// Fight slot ignores clicks.
	/// </summary>
	void modifyStatus(int onNum) {
		switch (currentStatus) {
		case(Model.Campaign.Status.Locked):
		case(Model.Campaign.Status.Completed):			
			playTweensHide ();
			break;
		case(Model.Campaign.Status.Hidden):
			if(num == onNum) {
				ShowSlotWhenClicked();
			} else {
				playTweensHide ();
			}
			break;
		case(Model.Campaign.Status.Fight):			
			break;		
		}
	}

	public void FightButton() {
		// Disabling the button first stops a second press from launching twice while the launch
		// waits a frame.
		status[1].GetChildByName ("buttonFight").GetComponent<UIButton>().isEnabled = false;
		StartCoroutine(InitFight ());
	}
	
	IEnumerator InitFight() {
		yield return new WaitForEndOfFrame ();
		GameManager.NextGameMode = Common.EGameMode.Campaign;
		
		// CREATE CONFIG
		var battleConfig = BattleConfigurator.CreateConfig ( 
			PlayerProfile.Instance.data.AsSingleElement (), 
			Content.Parser );
		// The battle scene comes from this slot's campaign entry, and campaignBattle records which
		// battle is being fought.
		battleConfig.sceneId = Content.CampaignPVE [num.ToString()].scene;
		battleConfig.campaignBattle = num;

		// Launch battle
		FightLauncher.LaunchOnRoom (FightLauncher.PrivateRoomName (), string.Empty, battleConfig, true);
	}

	public void ClaimButton() {

	}

	IEnumerator initTweensShow() {
		yield return new WaitForEndOfFrame ();
		playTweensShow ();
	}

	void playTweensShow() {
		// Clearing isHidden lets the next playTweensHide play.
		isHidden = false;
		PlayTweens.ResetAndPlay (gameObject, 38);
	}

	/// <summary>
	/// For hero slots each hide restarts the tooltip timer, stopping any pending one first.
	/// </summary>
	void playTweensHide() {
		if(!isHidden) {
			isHidden = true;				
			PlayTweens.ResetAndPlay (gameObject, 39);
			if (Model.Campaign.isHero (num, Content.Parser)) {
				if(showTooltipCO != null) {
					StopCoroutine(showTooltipCO);
				}
				showTooltipCO = StartCoroutine (showTooltip());
			}
		}
	}

	/// <summary>
	/// A bundle with id Nothing is replaced by one Guaranteed gacha whose box is the first
	/// guaranteed box with a token equal to this battle's hero. Items then take free rewardItems
	/// slots in order: gems, each material, and one per gacha type. With three slots, 50 gems and
	/// materials of quantity 1 and 4, the labels read 50, blank and 4, and gachas get no slot.
	/// </summary>
	void DrawReward(ServiceMessages.Bundle slotreward) {
		reward = new ServiceMessages.Bundle();
		// CHANGE DROP FOR GUARANTEEDBOX IN HEROES
		if (slotreward.id == "Nothing") {
			var hero = Content.Parser.campaignPVE[num.ToString()].hero;
			var box = new ServiceMessages.Gacha();
			box.guaranteed_id = Content.Parser.guaranteedboxes.Values.Where(b => b.token == hero).First().id;
			box.type =  "Guaranteed";
			reward.gachas.Add(box);
		} else {
			reward = slotreward;
		}
		// Works as a queue of unused slots; each filled slot is removed from the front.
		List<GameObject> childNGUIs = new List<GameObject> (rewardItems.Count());

		foreach (GameObject child in rewardItems) {
			child.SetActive (false);
			childNGUIs.Add(child);
		}
		// GEMS
		if (reward.gems != 0) {
			childNGUIs[0].GetChildByName ("amount").GetComponent<UILabel> ().text = reward.gems != 1 ? reward.gems.ToString () : "";
			childNGUIs[0].GetChildByName ("icon").GetComponent<UISprite> ().atlas = gemAtlas;
			childNGUIs[0].GetChildByName ("icon").GetComponent<UISprite> ().spriteName = "icon_gems";
			childNGUIs[0].SetActive(true);
			childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Gems);
			childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = "icon_gems";
			childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = gemAtlas;
			collectable_rewards.Add (childNGUIs[0]);
			childNGUIs.RemoveAt(0);
		}
		
		// LOOP THROUGH MATERIALS
		if (reward.materials.Count != 0 && childNGUIs.Count != 0) {
			for (int i = 0; i < reward.materials.Count; i++) {
				// ASSIGN VALUES TO ITEM
				childNGUIs[0].GetChildByName ("amount").GetComponent<UILabel> ().text = reward.materials [i].quantity != 1 ? reward.materials [i].quantity.ToString () : "";
				childNGUIs[0].GetChildByName ("icon").GetComponent<UISprite> ().atlas = gemAtlas;
				childNGUIs[0].GetChildByName ("icon").GetComponent<UISprite> ().spriteName = Content.Materials [reward.materials [i].id].icon;
				childNGUIs[0].SetActive (true);
				childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Team);
				childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = Content.Materials [reward.materials [i].id].icon;
				childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = gemAtlas;
				collectable_rewards.Add (childNGUIs[0]);
				childNGUIs.RemoveAt(0);
				if(childNGUIs.Count == 0) {
					break;
				}
			}
		}
		
		// LOOP THROUGH GACHAS AND MERGE THE SAME.
		if (reward.gachas.Count != 0 && childNGUIs.Count != 0) {
			// Gachas are merged by type: types A, A, B give two icons labelled 2 and blank.
			var distinctTypes = reward.gachas.Select(x => x.type).Distinct();
			foreach(var oneType in distinctTypes) {
				var amountOfGacha = reward.gachas.Where(x => x.type == oneType).Count();
				childNGUIs[0].GetChildByName ("amount").GetComponent<UILabel> ().text = amountOfGacha != 1 ? amountOfGacha.ToString () : "";
				childNGUIs[0].GetChildByName ("icon").GetComponent<UISprite> ().atlas = gemAtlas;
				childNGUIs[0].GetChildByName ("icon").GetComponent<UISprite> ().spriteName = Content.Boxes [oneType].image;
				childNGUIs[0].SetActive (true);
				childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Altar);
				childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = Content.Boxes [oneType].image;
				childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = gemAtlas;
				collectable_rewards.Add (childNGUIs[0]);
				
				// The Guaranteed icon overlays the hero's token sprite, named hero plus _token2d.
				if (oneType == "Guaranteed") {
					childNGUIs[0].GetChildByName ("icon").GetChildByName ("token").GetComponent<UISprite> ().spriteName = Content.Parser.campaignPVE[num.ToString()].hero+"_token2d";
					childNGUIs[0].GetChildByName ("icon").GetChildByName ("token").SetActive (true);
					childNGUIs[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().setGuaranteedToken(Content.Parser.campaignPVE[num.ToString()].hero);
				}

				childNGUIs.RemoveAt(0);
				if (childNGUIs.Count == 0) {
					break;
				}
			}
		}

		// DO THE REPOSITION
		gridRewards.repositionNow = true;
	}
	
	/// <summary>
	/// Item i starts after i seconds and completion follows after count times 1.5 seconds: three
	/// items start at 0, 1 and 2 seconds and complete at 4.5.
	/// </summary>
	void animRewards(List<GameObject> rewards) {
		doingAnimRewards = true;
		for (int i = 0; i< rewards.Count; i++) {
			StartCoroutine (initAnim(i, rewards[i]));
		}
		DynamicPanelsController.Instance.showReceptorReward (reward);
		StartCoroutine (markAsCompleted (rewards.Count*1.5f));
	}
	
	/// <summary>
	/// Replaces the static icon and amount with the Collectable_box child.
	/// </summary>
	IEnumerator initAnim(float delay, GameObject collectable) {
		yield return new WaitForSeconds (delay);
		collectable.GetChildByName("Collectable_box").SetActive (true);
		collectable.GetChildByName("amount").gameObject.SetActive(false);
		collectable.GetChildByName("icon").gameObject.SetActive(false);
	}
	
	IEnumerator markAsCompleted(float delay) {
		// Set before the wait so a map press in between, which clears it in OnPress, cancels
		// centering on the next mission.
		MapCameraController.Instance.notPressed = true;		
		yield return new WaitForSeconds (delay);
		DynamicPanelsController.Instance.hideReceptorReward ();
		playTweensHide ();
		if (MapCameraController.Instance.notPressed) {
			MapCameraController.Instance.CenterOnMission (num + 1);
		}
		doingAnimRewards = false;
	}

	IEnumerator hideCompleted() {
		yield return new WaitForSeconds (3f);
		hidden ();
	}
	
	/// <summary>
	/// Waits 1 to 10 seconds, then shows only if the slot is still closed and the battle locked.
	/// The tooltip sits at y 0 over a parent above 0, otherwise at 70.
	/// </summary>
	IEnumerator showTooltip() {
		yield return new WaitForSeconds ( UnityEngine.Random.Range(1f,10f));
		if(currentStatus == Model.Campaign.Status.Hidden && Model.Campaign.isLocked(PlayerProfile.Instance.data, num)) {
			tooltip.SetActive (true);
			float posy;
			if (transform.parent.localPosition.y > 0) {
				posy = 0f;
			} else {
				posy = 70f;
			}					
			tooltip.transform.localPosition = new Vector3 (tooltip.transform.localPosition.x, posy, 0f);	
			showArrow(true);
			playTweensShow();
			yield return showTooltipCO = StartCoroutine(hideTooltip());
		}
	}
	
	IEnumerator hideTooltip() {
		yield return new WaitForSeconds (3f);
		// Cleared before playTweensHide so that call does not stop this coroutine while it is
		// still running.
		showTooltipCO = null;
		playTweensHide();
	}
}
