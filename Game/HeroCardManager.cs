/*
 * Drives one hero card in the deck and team grid. initialize reads the player profile and content
 * tables for the named hero, then sets the avatar atlas, level, token cost, progress bar, lock,
 * clan and campaign markers, rarity frame and sponsored background to match. While enabled, the
 * card listens for drag broadcasts and plays tweens that mark cards of the dragged card's tier. It
 * also listens for pointer positions and raises its widget depths while the pointer is over it. A
 * sponsored card runs a countdown that, at zero, requests a new sponsorship and re-initializes
 * every card once the profile reloads.
 */
using Common;
using GameObject = UnityEngine.GameObject;
using Token = ServiceMessages.Token;
using InGame.Utils;
using Lanes;
using Model;
using ServiceMessages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroCardManager : MonoBehaviour {

	public GameObject container_hero_data;
	public UISprite avatar;
	public UIAtlas atlasBW;
	public UIAtlas atlasColor;
	public UISprite unit_category_icon;
	public UILabel tks_quantity;
	public UISprite bar_fill;
	public UISprite token_icon;

	public UILabel levelValue;
	public GameObject maxLevelLabel;
	public GameObject containerBar;

	public GameObject new_Notification;
	public GameObject upgrade_Notification;
	public GameObject readyEffect;
	public GameObject locked;
	public GameObject clanExclusive;
	public GameObject campaign;
	public GameObject tooltip;
	public UILabel tooltip_text;
	public UILabel sponsoredTimer;
	public RankVisual rank;
	public GameObject unlocked_at_rank;
	public GameObject[] card_background;
	public GameObject[] frame_rarity;
	public GameObject[] sponsored_background;
	public string heroName;

	/// <summary>
	/// Values are used as indices into card_background, so the inspector order must be Unlocked at
	/// 0 and Locked at 1.
	/// </summary>
	private enum CardBackground {
		Unlocked,
		Locked
	}

	/// <summary>
	/// Indices into frame_rarity; setFrameRarity enables only the element whose index equals the
	/// chosen value.
	/// </summary>
	private enum FrameRarity {
		Common,
		Rare,
		Epic,
		Legend
	}

	/// <summary>
	/// Indices into sponsored_background: Watch 0, Available 1, Disabled 2.
	/// </summary>
	private enum SponsoredBackground {
		Watch,
		Available,
		Disabled
	}

	/// <summary>
	/// These flags are set by initialize and read later by setSponsored, showTooltip, the drag
	/// handlers and isDraggable, so they reflect the profile as of the last initialize call.
	/// </summary>
	private bool isSponsored;
	private bool isSponsoredAdAvailable;
	private bool isReadyToEquip;
	private bool isLocked;
	private bool isDragging;
	/// <summary>
	/// Set by the drag broadcasts; isCandidate only highlights a card whose isSameTier is true, so
	/// a card cannot highlight before a drag broadcast has marked it.
	/// </summary>
	private bool isSameTier;
	private ServiceMessages.Unit unit;
	private bool inTeam;
	private bool selected;
	/// <summary>
	/// Particle effect parented under the card; DeleteFx destroys it before a new one is added and
	/// when the card is disabled.
	/// </summary>
	private GameObject fx;

	//Necesario para saber si cambiar de profundidad o no
	private bool candidateHighlight = false;

	public bool isInTeam {
		get { return inTeam; }
		set { inTeam = value; }
	}
	public bool isSelected {
		get { return selected; }
		set { selected = value; }
	}


	/// <summary>
	/// -1 means not recorded yet; restoreSiblingIndex does nothing while either index is -1.
	/// </summary>
	private int _SessionSiblingIndex = -1;
	private int _DeckSiblingIndex = -1;

	public int DeckSiblingIndex {
		get { return _DeckSiblingIndex; }
		set { _DeckSiblingIndex = value; }
	}

	public int SessionSiblingIndex {
		get { return _SessionSiblingIndex; }
		set { _SessionSiblingIndex = value; }
	}

	/// <summary>
	/// Listeners are added here and removed in OnDisable, so a disabled card ignores drag and
	/// sponsor broadcasts; the tween reset is deferred to the end of the frame.
	/// </summary>
	void OnEnable() {
		Messenger<int>.AddListener(MessengerEventsEnum.DRAG_TEAM_TO_DECK, dragTeamToDeck);
		Messenger<int>.AddListener(MessengerEventsEnum.DRAG_DECK_TO_TEAM, dragDeckToTeam);
		Messenger.AddListener(MessengerEventsEnum.RESET_ALL_TWEENS, resetTweens);
		Messenger.AddListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
		Messenger<Vector2>.AddListener(MessengerEventsEnum.CARD_DRAGGING_POS, isCandidate);
		StartCoroutine(resetingTweens());
	}

	void OnDisable() {
		DeleteFx();
		Messenger<int>.RemoveListener(MessengerEventsEnum.DRAG_TEAM_TO_DECK, dragTeamToDeck);
		Messenger<int>.RemoveListener(MessengerEventsEnum.DRAG_DECK_TO_TEAM, dragDeckToTeam);
		Messenger.RemoveListener(MessengerEventsEnum.RESET_ALL_TWEENS, resetTweens);
		Messenger.RemoveListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
		Messenger<Vector2>.RemoveListener(MessengerEventsEnum.CARD_DRAGGING_POS, isCandidate);
		if (isInTeam) {
			Messenger<Vector2>.RemoveListener(MessengerEventsEnum.CARD_DRAGGING_POS, isCandidate);
		}
	}

	/// <summary>
	/// Must run before drag or click handling, because unit, isLocked and heroName are read there.
	/// It can run again on the same card through sponsoredChanged; the effect is then replaced, and
	/// the saved sibling index is kept because it is no longer -1.
	/// </summary>
	public void initialize(string heroName) {
		this.heroName = heroName;
		PlayerProfileData data = PlayerProfile.Instance.data;
		tooltip.SetActive(false);
		isSponsored = Sponsored.IsSponsored(data, Content.Parser, heroName);
		isSponsoredAdAvailable = AdsController.instance.isAdAvailable;
		isReadyToEquip = Sponsored.CanEquip(data, Content.Parser, heroName);
		unit = Model.Unit.FindUnit(heroName, data, false);
		// Sponsored heroes show the sponsorship level rather than the owned unit level, and a
		// level of 0 marks the card as locked.
		int xp = isSponsored ? Sponsored.GetLevel(data, heroName) : this.unit.level;
		isLocked = xp == 0;
		isDragging = false;

		levelValue.text = xp.ToString();
		avatar.atlas = (isLocked) ? atlasBW : atlasColor;
		avatar.spriteName = heroName + "_avatar_long";
		unit_category_icon.spriteName = UnitCategoryHeroProfileUtils.spriteName(heroName);
		bar_fill.fillAmount = FillBarRequeriments.fillBar(heroName, FillBarRequeriments.Type.Unit, false);
		// The cost text is blank for unowned (level 0) or max-level heroes; otherwise
		// setUpgradeCost builds an owned/needed string.
		tks_quantity.text = (this.unit.level == 0 || this.unit.level >= Model.Unit.MaxLevel(heroName, Content.Parser)) ? string.Empty : setUpgradeCost(this.unit.name);
		string tokenId = Content.UnitsData[heroName].id;
		token_icon.spriteName = tokenId + "_token2d";

		bool isMaxLevel = this.unit.level == Model.Unit.MaxLevel(heroName, Content.Parser);
		maxLevelLabel.SetActive(isMaxLevel);
		containerBar.SetActive(!isMaxLevel);

		// True when the hero's unlock rank value is lower than the player's current rank value.
		bool isLockedByRank = Content.UnitsData[heroName].rank < PlayerProfile.Instance.data.pub.rank;
		bool isAvailableInCampaign = Content.CampaignPVE.Values.Where(u => u.hero == heroName).Any();
		bool isClanExclusive = Content.UnitsData[heroName].clanExclusive;

		container_hero_data.SetActive(!isLocked);

		rank.init(Content.UnitsData[heroName].rank, false, "0", false);

		// The rank markers show only for a locked hero that is not clan exclusive, so the clan
		// marker takes precedence.
		unlocked_at_rank.SetActive(isLocked && !isClanExclusive && isLockedByRank);
		locked.SetActive(isLocked && !isClanExclusive && isLockedByRank);
		clanExclusive.SetActive(isClanExclusive && isLocked);
		campaign.SetActive(isAvailableInCampaign && isLocked);

		bar_fill.gameObject.SetActive(!isLocked && !isSponsored);

		// The badge shows when a unit upgrade is ready and data.unit_upgrade is not already
		// running for this same hero, or when a power upgrade is ready. A new hero hides the badge
		// and shows the new marker instead.
		bool isUpgradeReady = (Model.Unit.isUpgradeUnitReady(heroName, data, Content.Parser) && (data.unit_upgrade == null || data.unit_upgrade.unit != heroName)) ||
			Model.Unit.isUpgradePowerReady(heroName, data, Content.Parser);

		upgrade_Notification.SetActive(isUpgradeReady && !this.unit.isNew);
		readyEffect.gameObject.SetActive(Model.Unit.isUpgradeUnitReady(heroName, data, Content.Parser));
		bar_fill.color = Model.Unit.isUpgradeUnitReady(heroName, data, Content.Parser) ? new Color(181f / 255f, 1f, 49f / 255f, 1.0f) : new Color(4f / 255f, 206f / 255f, 1f, 1f);

		new_Notification.SetActive(this.unit.isNew);
		setBackground();
		setFrameRarity();
		setSponsored();
		setParticlesFX();

		// The sibling index is captured only on the first initialize, and it is read at the end of
		// the frame rather than immediately.
		if (_SessionSiblingIndex == -1) {
			StartCoroutine(saveSiblingIndex());
		}
	}

	/// <summary>
	/// Loads the prefab by unit name from Resources; a hero with no prefab, or at level 0, gets no
	/// effect.
	/// </summary>
	void setParticlesFX() {
		DeleteFx();
		GameObject prefab = Resources.Load("Avatars/fx/" + unit.name + "_fx") as GameObject;
		if (prefab != null && unit.level != 0) {
			fx = NGUITools.AddChild(this.gameObject, prefab);
		}
	}

	void DeleteFx() {
		if (fx != null) {
			Destroy(fx);
		}
	}

	public int getTier() {
		return UnitExtensions.GetTier(Model.Unit.FindUnit(heroName, PlayerProfile.Instance.data, false));
	}

	/// <summary>
	/// A sponsored hero that is ready to equip can be dragged even at level 0; otherwise only
	/// heroes above level 0 can be dragged.
	/// </summary>
	public bool isDraggable() {
		if (isReadyToEquip) {
			return true;
		}
		if (unit.level == 0) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Chooses between two tween groups depending on whether the drag starts or ends.
	/// </summary>
	public void startDragging(bool b) {
		isDragging = b;
		int animNum = (isDragging) ? 55 : 54;
		PlayTweens.ResetAndPlay(this.gameObject, animNum);
	}

	/// <summary>
	/// When a team card is dragged toward the deck, unlocked deck cards of the origin tier play one
	/// tween group and all other cards play the other. The card being dragged is skipped.
	/// </summary>
	private void dragTeamToDeck(int originTier) {
		if (this.isDragging) {
			return;
		}
		isSameTier = (!isInTeam && getTier() == originTier);
		int animNum = (isSameTier && !isLocked) ? 56 : 57;
		PlayTweens.ResetAndPlay(this.gameObject, animNum);
	}

	/// <summary>
	/// Mirror of dragTeamToDeck for team cards, except that the locked state is not checked here.
	/// </summary>
	private void dragDeckToTeam(int originTier) {
		if (this.isDragging) {
			return;
		}
		isSameTier = (isInTeam && getTier() == originTier);
		int animNum = (isSameTier) ? 56 : 57;
		PlayTweens.ResetAndPlay(this.gameObject, animNum);
	}

	private IEnumerator resetingTweens() {
		yield return new WaitForEndOfFrame();
		resetTweens();
	}

	/// <summary>
	/// Resets all five tween groups used by the card. If a highlight is still active, its +100
	/// depth is undone so that depths do not keep climbing across drags.
	/// </summary>
	private void resetTweens() {
		PlayTweens.ResetTweens(this.gameObject, 54);
		PlayTweens.ResetTweens(this.gameObject, 55);
		PlayTweens.ResetTweens(this.gameObject, 56);
		PlayTweens.ResetTweens(this.gameObject, 57);
		PlayTweens.ResetTweens(this.gameObject, 58);

		// añadimos las siguientes lineas por si acaso, para que no se quede con la prioridad alterada
		if (candidateHighlight) {
			candidateHighlight = false;

			//obtenemos el nuevo depth para todos los gameobjects
			UIWidget[] widgets = this.GetComponentsInChildren<UIWidget>(true);
			foreach (UIWidget w in widgets) {
				w.depth -= 100;
			}
		}
	}

	private void setBackground() {
		card_background[(int)CardBackground.Locked].SetActive(isLocked);
		card_background[(int)CardBackground.Unlocked].SetActive(!isLocked);
	}

	/// <summary>
	/// Rare maps to Rare and Epic maps to Epic; any other rarity falls to the Common frame. Every
	/// frame whose index differs from the chosen one is disabled.
	/// </summary>
	private void setFrameRarity() {
		Rarity heroRarity = Content.UnitsData[heroName].rarity;
		FrameRarity frame;
		switch (heroRarity) {
		case Rarity.Common:
			frame = FrameRarity.Common;
			break;
		case Rarity.Rare:
			frame = FrameRarity.Rare;
			break;
		case Rarity.Epic:
			frame = FrameRarity.Epic;
			break;
		default:
			frame = FrameRarity.Common;
			break;
		}
		for (int i = 0; i < frame_rarity.Count(); i++) {
			frame_rarity[i].SetActive(((int)frame == i));
		}
	}

	/// <summary>
	/// Non-sponsored cards hide every sponsored background. Otherwise the choice starts as
	/// Disabled, is replaced by Watch when an ad is available, and by Available when the hero can
	/// be equipped; only the equip case starts the countdown.
	/// </summary>
	private void setSponsored() {
		if (!isSponsored) {
			for (int i = 0; i < sponsored_background.Count(); i++) {
				sponsored_background[i].SetActive(false);
			}
		} else {
			SponsoredBackground background = SponsoredBackground.Disabled;
			if (isSponsoredAdAvailable) {
				background = SponsoredBackground.Watch;
			}
			if (isReadyToEquip) {
				background = SponsoredBackground.Available;
			}
			for (int i = 0; i < sponsored_background.Count(); i++) {
				sponsored_background[i].SetActive(((int)background == i));
			}
			if (isReadyToEquip) {
				countDownSponsored();
			}
		}
	}

	/// <summary>
	/// Each token entry with a nonzero quantity overwrites output, so only the last such entry is
	/// shown. For example, with 3 owned and 5 needed the result is the second color tag, then "3",
	/// then "/5" after the third tag. The result is empty when there is no upgrade or no nonzero
	/// entry.
	/// </summary>
	private string setUpgradeCost(string unitName) {
		string output = string.Empty;
		Upgrade upgrade = Model.Unit.FindUpgrade(unitName, PlayerProfile.Instance.data, Content.Parser);
		if (upgrade == null) {
			return string.Empty;
		}
		int ownedTokens = UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Content.Parser, unitName);
		foreach (Token token in upgrade.cost.tokens) {
			if (token.quantity != 0) {
				int neededTokens = token.quantity;
				string color = (ownedTokens >= neededTokens) ? "[B5FF49FF]" : "[D51D1DFF]";
				output = string.Concat(new string[] {
					color,
					ownedTokens.ToString(),
					"[FFFFFFFF]/",
					neededTokens.ToString()
				});
			}
		}
		return output;
	}

	/// <summary>
	/// Selected cards ignore clicks; otherwise the header manager opens the hero.
	/// </summary>
	public void OnClick() {
		if (isSelected) {
			return;
		}
		PanelHeaderManager.instance.HeroButtonClicked(heroName, true, false);
	}

	/// <summary>
	/// Team cards return to the index saved on the first initialize, and deck cards return to
	/// DeckSiblingIndex.
	/// </summary>
	public void restoreSiblingIndex() {
		if (_SessionSiblingIndex == -1 || DeckSiblingIndex == -1) {
			return;
		}
		this.gameObject.transform.SetSiblingIndex((!isInTeam) ? DeckSiblingIndex : this._SessionSiblingIndex);
	}

	private IEnumerator saveSiblingIndex() {
		yield return new WaitForEndOfFrame();
		_SessionSiblingIndex = this.gameObject.transform.GetSiblingIndex();
	}

	/// <summary>
	/// The text changes only for sponsored or locked cards; other cards keep the previous tooltip
	/// text.
	/// </summary>
	public void showTooltip(bool b) {
		tooltip.SetActive(b);
		if (isSponsored) {
			tooltip_text.text = LocUtils.Localize("TID_HEROCARD_TOOLTIP_SPONSORED");
		} else {
			if (isLocked) {
				tooltip_text.text = LocUtils.Localize("TID_HEROCARD_TOOLTIP_LOCKED");
			}
		}
	}

	private void countDownSponsored() {
		StartCoroutine(UpdateSponsoredTimer());

	}

	/// <summary>
	/// Re-schedules itself every half second while time remains. The remaining time is
	/// SPONSORED_DURATION minus the seconds elapsed on server time since sponsored.started; for
	/// example, 3600 with 3500 elapsed leaves 100. At zero or below, it resets the sponsorship
	/// locally, requests a new sponsored hero and the profile, and waits for the reply in
	/// changeSponsoredHero.
	/// </summary>
	private IEnumerator UpdateSponsoredTimer() {
		yield return new WaitForSeconds(0.5f);
		int timer = Content.Globals.GetInt("SPONSORED_DURATION");
		double elapsedTime = timer - (CurrentServerTime.Instance.now() - PlayerProfile.Instance.data.sponsored.started).TotalSeconds;
		sponsoredTimer.text = DateTimeTools.countDownHigherDigit(elapsedTime);
		if (elapsedTime > 0) {
			StartCoroutine(UpdateSponsoredTimer());
		} else {
			Sponsored.SponsoredHardReset(PlayerProfile.Instance.data);
			ClientSession.instance.Send("GetNewSponsored");
			ClientSession.instance.OnMessage += changeSponsoredHero;
			ClientSession.instance.Send("ProfileRequest");
			Messenger.Broadcast(MessengerEventsEnum.LOAD_HERO);
		}
	}

	/// <summary>
	/// Unsubscribes on the first ProfileLoaded message, so it runs once per expiry; the broadcast
	/// re-initializes every enabled card through sponsoredChanged.
	/// </summary>
	private void changeSponsoredHero(Message m) {
		if (m.Type == "ProfileLoaded") {
			ClientSession.instance.OnMessage -= changeSponsoredHero;
			Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
		}
	}

	private void sponsoredChanged() {
		initialize(heroName);
	}

	//Comprueba si esta tarjeta es sobre quien se esta soltando una tarjeta draggable
	private void isCandidate(Vector2 pos) {
		BoxCollider box = this.gameObject.GetComponent<BoxCollider>();
		// The screen position is converted at z 0 with the current NGUI camera and tested against
		// the world bounds of the card's BoxCollider.
		Vector3 posMouse = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0.0f));
		bool isCandidate = box.bounds.Contains(posMouse) && this.isSameTier;

		// Only changes between inside and outside alter state, so repeated positions inside the
		// card do not stack depth. Entering swaps the tweens and raises every child widget,
		// inactive ones included, by 100; leaving reverses both. For example, a widget at depth 5
		// goes to 105 and then back to 5.
		if (isCandidate && !candidateHighlight) {
			PlayTweens.ResetTweens(this.gameObject, 56);
			PlayTweens.ResetAndPlay(this.gameObject, 58);
			candidateHighlight = true;

			//obtenemos el nuevo depth para todos los gameobjects
			UIWidget[] widgets = this.GetComponentsInChildren<UIWidget>(true);
			foreach (UIWidget w in widgets) {
				w.depth += 100;
			}
		} else if (!isCandidate && candidateHighlight) {
			PlayTweens.ResetAndPlay(this.gameObject, 56);
			PlayTweens.ResetTweens(this.gameObject, 58);
			candidateHighlight = false;

			//obtenemos el nuevo depth para todos los gameobjects
			UIWidget[] widgets = this.GetComponentsInChildren<UIWidget>(true);
			foreach (UIWidget w in widgets) {
				w.depth -= 100;
			}
		}
	}
}
