/*
 * Fills a clan-quest boss panel from the current clan's quest progress: name, levels, two
 * description lines, avatar, header sprite, optional header particles and a health bar. FillFields
 * runs on enable and again on each CLAN_QUEST_REFRESH message until the listener is removed on
 * disable. The particle instance is kept in a field across refreshes and reused when the boss's
 * particle name matches. OnActivePanelChanged shows it only while this object's PanelStack is
 * top-most.
 */
using UnityEngine;

using Lanes;
using ServiceMessages;

public class ClanChallengeData : MonoBehaviour {

	/*
	 * Controls the clan number clan challenge UI button
	 */

	public Lanes.Avatar spriteType = Lanes.Avatar.Hud;
	public UILabel labelName;
	public UILabel labelLevel;
	public UILabel labelPrevLevel;
	public UILabel labelDescription1;
	public UILabel labelDescription2;
	public UI2DSprite spriteUnit;
	public UISprite spriteHeader;
	public UISprite barHealth;
	public ClanBanner clanBanner;
	public GameObject containerParticles;
	/// <summary>
	/// When true, the panel shows prevClanQuest instead of the current clanQuest.
	/// </summary>
	public bool finishedClanQuest;

	PanelStack panelStack;
	/// <summary>
	/// Instantiated header effect; its name is set to the resource name so a later refresh can tell
	/// whether it still matches the boss.
	/// </summary>
	GameObject particles;

	void OnEnable() {
		FillFields();
		Messenger.AddListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, FillFields);
		panelStack = GetComponent<PanelStack>();
		// OnStackChanged is a static event, so the handler has to be removed in OnDisable or this
		// instance would go on being called while disabled.
		PanelStack.OnStackChanged += OnActivePanelChanged;
	}

	void OnDisable() {
		PanelStack.OnStackChanged -= OnActivePanelChanged;
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, FillFields);
	}

	void OnActivePanelChanged() {
		if(particles && panelStack) {
			particles.SetActive(panelStack.IsTopMost());
		}
	}

	void FillFields() {
		// Particles are hidden first so that a stale effect is not left showing when the clan,
		// quest, boss or unit lookup fails; they are shown again below only when the name matches.
		if(particles != null) {
			particles.SetActive(false);
		}
		if(ClanManager.Instance && ClanManager.Instance.clan != null) {
			Clan clan = ClanManager.Instance.clan;

			if(clanBanner) {
				clanBanner.init(clan.info.banner);
			}

			ClanQuestProgress cqprog = (!finishedClanQuest) ? clan.clanQuest : clan.prevClanQuest;
			if(cqprog != null) {
				if(Content.BossFights.ContainsKey(cqprog.id)) {
					MetaContentParser.BossFight boss = Content.BossFights[cqprog.id];
					if(Content.UnitsData.ContainsKey(boss.boss)) {
						UnitData unit = Content.UnitsData[boss.boss];
						if(labelName) {
							labelName.text = InGame.Utils.LocUtils.Localize(boss.tidName);
						}
						if(labelLevel) {
							// The level label shows level+1 and the previous label shows level;
							// e.g. boss.level 4 shows 5 and 4.
							labelLevel.text = (boss.level+1).ToString();
						}
						if(labelPrevLevel) {
							labelPrevLevel.text = (boss.level).ToString();
						}
						if(labelDescription1) {
							// Description keys are built by appending "1" and "2" to the boss's
							// base key.
							labelDescription1.text = InGame.Utils.LocUtils.Localize(boss.tidDescription + "1", true);
						}
						if(labelDescription2) {
							labelDescription2.text = InGame.Utils.LocUtils.Localize(boss.tidDescription + "2", true);
						}
						if(spriteUnit) {
							spriteUnit.sprite2D = UnitExtensions.GetBossAvatar(boss.image, spriteType);
						}
						if(spriteHeader) {
							spriteHeader.spriteName = boss.headerImage;
						}
						if(containerParticles && !string.IsNullOrEmpty(boss.headerParticles)) {
							if(particles != null) {
								// A matching effect is reused; a different one is destroyed and
								// nulled so the next block loads the new prefab from Resources
								// under "Particles/".
								if(particles.name == boss.headerParticles) {
									particles.SetActive(true);
								}
								else {
									Destroy(particles);
									particles = null;
								}
							}
							if(particles == null) {
								GameObject go = Resources.Load<GameObject>("Particles/"+boss.headerParticles);
								if(go != null) {
									particles = NGUITools.AddChild(containerParticles, go);
									particles.name = boss.headerParticles;
								}
							}
						}
						if(barHealth) {
							// Max health prefers the progress value, then the boss base HP, then
							// the unit's core stats hp when base HP is zero or less. A negative
							// bossHealth means full: with bossHealthMax 0, bossBaseHp 2000 and
							// bossHealth -1 the bar is full, and with bossHealth 500 it is 0.25.
							float hpMax = (cqprog.bossHealthMax > 0) ? cqprog.bossHealthMax : (boss.bossBaseHp <= 0) ? CoreContent.Units[unit.id].stats.hp : boss.bossBaseHp;
							float hp = (cqprog.bossHealth < 0) ? hpMax : cqprog.bossHealth;
							barHealth.fillAmount = hp / hpMax;
						}
					}
				}
			}
		}
	}

}
