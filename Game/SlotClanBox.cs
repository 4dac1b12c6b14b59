/*
 * Drives the clan box panel: a shared skull progress bar, the box reached so far, the next box, a
 * counter of boxes reached, countdown timers and the claim flow. OnEnable runs FillData, starts a
 * half-second timer loop and listens for CLAN_BOX_REFRESH, which reruns FillData. FillData either
 * sets the bar and boxes directly or, when the clan box changed since the player last looked, runs
 * ClanBoxTransition to animate the climb box by box and then records the new check.
 * OnUpdateBoxStarted picks the visible panel and title, and OnClaimBoxClick sends the claim and
 * waits in OnMessage for the reward.
 */
using System;
using System.Collections;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class SlotClanBox : MonoBehaviour
{
	// popup
	public GameObject popupInfo;

	public GameObject panelTimer;
	public GameObject panelStarted;
	public GameObject panelClaim;
	public GameObject panelClanJoined;

	/// <summary>
	/// One label for each place the start countdown appears; all of them get the same text.
	/// </summary>
	public UILabel[] labelTimeStarted;
	public UILabel[] labelTimeFinished;

	public UILabel labelInfoTitle;

	private const float SkullBarAnimationTimeSecs = 0.5f;
	private const float BoxLevelUpAnimationDelaySecs = 0.5f;
	private const float BoxStatsAnimationDelaySecs = 1.5f;

	// Current Box
	[Header("Current box")]
	public UIProgressBar barSkulls;
	public UILabel labelSkulls;
	public UISprite spriteCurrentBox;
	public UISprite spritePreviousBox;
	public GameObject[] animateOnLevelUp;

	public GameObject[] barBoxCounter;
	public UILabel labelBoxCounter;

	public UILabel labelBoxTokens;
	public UILabel labelBoxCoins;
	public UILabel labelBoxMaterials;

	public GameObject fxBoxTokens;
	public GameObject fxBoxCoins;
	public GameObject fxBoxMaterials;

	// Next Box
	[Header("Next box")]
	public UILabel labelNextBoxTokens;
	public UILabel labelNextBoxCoins;
	public UILabel labelNextBoxMaterials;

	// Panel Claim
	[Header("Panel Claim")]
	public UIButton buttonClaimBox;
	public GameObject BoxCollect;

	// Members headers
	[Header("Members headers")]
	public GameObject headersClanQuestActive;
	public GameObject headersClanBoxOpen;

	/// <summary>
	/// Set in OnEnable so that OnDisable only unregisters after a registration has happened.
	/// </summary>
	private bool isEnabled;
	private bool CLAN_BOSS_ENABLED;

	/// <summary>
	/// True while counting down to the box's finish and false while waiting for its start;
	/// UpdateRemainingTime flips it when either moment passes.
	/// </summary>
	private bool boxStarted = true;
	private bool canClaimBox;
	private bool justJoinedClan;

	/// <summary>
	/// Skull count of the box being claimed, kept from OnClaimBoxClick for the tracking call in
	/// OnMessage.
	/// </summary>
	private int clanBoxClaimSkulls = 0;

	private void OnEnable()
	{
		FillData();
		StartCoroutine(UpdateTime());
		Messenger.AddListener(MessengerEventsEnum.CLAN_BOX_REFRESH, FillData);
		this.isEnabled = true;
	}

	private void OnDisable()
	{
		if (this.isEnabled)
		{
			this.isEnabled = false;
            Lanes.ClientSession.instance.OnMessage -= this.OnMessage;
			Messenger.RemoveListener(MessengerEventsEnum.CLAN_BOX_REFRESH, FillData);
		}
	}

	private void FillData()
	{
		// A missing CLAN_BOSS_FEATURE global reads as 0, which means off, and then the box-open
		// header is the one shown.
		CLAN_BOSS_ENABLED = Content.Globals.GetInt("CLAN_BOSS_FEATURE", 0) == 1;

		if (CLAN_BOSS_ENABLED)
		{
			bool cbOpen = false;

			if (ClanManager.Instance.clan != null)
			{
				cbOpen = Model.Clans.IsClanBoxOpen(ClanManager.Instance.clan.clanBox, CurrentServerTime.Instance.now());
			}

			if (headersClanQuestActive)
				headersClanQuestActive.SetActive(!cbOpen);

			if (headersClanBoxOpen)
				headersClanBoxOpen.SetActive(cbOpen);
		}
		else
		{
			if (headersClanQuestActive)
				headersClanQuestActive.SetActive(false);

			if (headersClanBoxOpen)
				headersClanBoxOpen.SetActive(true);
		}

		MetaContentParser content = Lanes.Content.Parser;
		Clan clan = ClanManager.Instance.clan;
		ClanBox clanBox = (clan == null ? null : clan.clanBox);
		if (clanBox != null)
		{
			// Turns the level-up effects off here so that they only play during a transition.
			playLevelUpEffects (false);

			// The clan box changed after the player's last recorded check, so the bar animates
			// from the old state instead of jumping to the new one.
			if (clanBox.lastUpdated > PlayerProfile.Instance.data.clanBoxLastCheck) 
			{
				StartCoroutine (this.ClanBoxTransition ());
				StartCoroutine (this.ClanBoxUpdateLastCheck (clanBox));
			} 
			else 
			{
				// minSkulls and maxSkulls come back as the skull range of the current box, and the
				// bar fills between them.
				int minSkulls = 0, maxSkulls = 0;
				int boxIndex = Model.Clans.FindCurrentBoxIndex(content, clanBox.skulls, ref minSkulls, ref maxSkulls);
				SetBarSkulls(clanBox.skulls, minSkulls, maxSkulls);
                setBoxCounter(boxIndex, false);
				SetNextBox (boxIndex);
				SetCurrentBox (boxIndex);
			}
		} 

		ClanBox prevClanBox = null;
		// When an earlier box can still be claimed, its reward box image goes to the previous-box
		// sprite; the reward is looked up from that box's final skull count.
		if (clan != null && Model.Clans.CanClaimClanBox(clan, PlayerProfile.Instance.data, CurrentServerTime.Instance.now(), Lanes.Content.Parser, ref prevClanBox) && prevClanBox != null) 
		{
			int boxRewardIndex = Model.Clans.FindClanBoxRewardIndex(Lanes.Content.Parser, prevClanBox.skulls);
			Bundle reward = Model.Clans.GetClanBoxReward (Lanes.Content.Parser, boxRewardIndex);

			// Only the first gacha in the bundle decides which box image is shown.
			if (reward.gachas.Count > 0) 
			{
				Lanes.Box _box = Lanes.Content.Parser.boxes [reward.gachas [0].type];
				if (spritePreviousBox) 
				{
					spritePreviousBox.spriteName = _box.image;
				}
			}
		}

		OnUpdateBoxStarted();
    }

	/// <summary>
	/// Waits a second, then sends the shown skull count to the server and stamps it with the
	/// current server time into the profile; later runs of FillData and ClanBoxTransition compare
	/// against that stamp.
	/// </summary>
	private IEnumerator ClanBoxUpdateLastCheck(ClanBox clanBox)
	{
		yield return new WaitForSeconds(1f);
        Lanes.ClientSession.instance.Send("ClanUpdateCheckBox", clanBox.skulls);
		Model.Clans.UpdateBoxCheck(PlayerProfile.Instance.data, clanBox.skulls, CurrentServerTime.Instance.now());
	}

	private IEnumerator ClanBoxTransition ()
	{
		MetaContentParser content = Lanes.Content.Parser;
		Clan clan = ClanManager.Instance.clan;
		ServiceMessages.PlayerProfileData profile = PlayerProfile.Instance.data;

		// If the last check came before this box started, it belongs to an earlier box, so the
		// animation starts from 0 skulls; otherwise it starts from the skulls last seen.
		int fromSkulls = (profile.clanBoxLastCheck > clan.clanBox.started) ? profile.clanBoxLastSkulls : 0;

		int fromMaxSkulls = 0;
		int minSkulls = 0;
		// minSkulls and fromMaxSkulls return the range of the starting box; minSkulls then serves
		// as the lower bar bound for the first animated box.
		int fromBoxIndex = Model.Clans.FindCurrentBoxIndex(content, fromSkulls, ref minSkulls, ref fromMaxSkulls);

		int curSkulls = clan.clanBox.skulls;
		int curBoxIndex = Model.Clans.FindCurrentBoxIndex(content, curSkulls);

		int boxIndex = fromBoxIndex;
        setBoxCounter(fromBoxIndex, false);
        SetCurrentBox(fromBoxIndex);
		SetNextBox(fromBoxIndex);
		// Each pass fills the bar for one box, from fromSkulls (first box) or 0 up to the box's
		// skull cap, or up to curSkulls on the last box. E.g. going from box 0 at 30 skulls to box
		// 2 at 150 animates box 0 from 30 to its cap, box 1 from 0 to its cap and box 2 from 0 to
		// 150.
		while (boxIndex <= curBoxIndex) 
		{
			int maxSkulls = Model.Clans.GetClanBoxSkulls(content, boxIndex);
			float skulls0 = (boxIndex == fromBoxIndex) ? fromSkulls : 0;
			float skulls1 = (boxIndex == curBoxIndex) ? curSkulls : maxSkulls;
			float time = 0;

			// time grows by deltaTime / 0.5, so each box fills in about half a second, eased by
			// SmoothStep.
			while (time <= 1f) 
			{
				time += Time.deltaTime / SkullBarAnimationTimeSecs;
				float step = Mathf.SmoothStep(0, 1f, time);
				float value = Mathf.Lerp(skulls0, skulls1, step);
				SetBarSkulls(Mathf.FloorToInt(value), minSkulls, maxSkulls);
				yield return null;
			}

			// Sets the exact end value once the eased loop is done.
			SetBarSkulls(Mathf.FloorToInt(skulls1), minSkulls, maxSkulls);

			// The cap just reached becomes the lower bound of the next box's bar.
			minSkulls = maxSkulls;

			++boxIndex;
			// After the final box there is no next box to level up to, so the loop ends without
			// playing the level-up sequence.
			if (boxIndex > curBoxIndex)
				break;

			// Level-up sequence: swap to the new current box, wait, play the effects, wait again,
			// then light the counter segment and show the next box.
			SetCurrentBox(boxIndex);

			yield return new WaitForSeconds(BoxLevelUpAnimationDelaySecs);

            playLevelUpEffects(true);

			yield return new WaitForSeconds(BoxStatsAnimationDelaySecs);

            setBoxCounter(boxIndex, true);

			SetNextBox (boxIndex);
		}
	}

    /// <summary>
    /// The label shows the 1-based box number out of ClanBoxRewardCount; segments below boxIndex
    /// are lit, and only the newest lit one animates. E.g. boxIndex 2 lights segments 0 and 1,
    /// animates segment 1 when animated is true, and reads 3/N.
    /// </summary>
    private void setBoxCounter(int boxIndex, bool animated = false)
	{
		if (labelBoxCounter)
        	labelBoxCounter.text = (boxIndex + 1).ToString() + "/" + Model.Clans.ClanBoxRewardCount.ToString();
		
        for (int i = 0; i < barBoxCounter.Length; ++i)
        {
            barBoxCounter[i].SetActive(i < boxIndex);
            enableTweensAndParticles(barBoxCounter[i], animated && i == boxIndex - 1);
        }
    }

	private void setBoxSprite(Lanes.Box box)
	{
		if (spriteCurrentBox)
			spriteCurrentBox.spriteName = box.image;
    }

    private void playLevelUpEffects(bool value)
	{
		if (fxBoxTokens)
			fxBoxTokens.SetActive(value);
		if (fxBoxCoins)
			fxBoxCoins.SetActive(value);
		if (fxBoxMaterials)
			fxBoxMaterials.SetActive(value);

		// Restarting each tweener from its beginning replays the animation on every level-up; with
		// false the tweeners are only disabled.
		foreach (var go in animateOnLevelUp)
        {
            var a = go.GetComponent<UITweener>();
            if (a)
            {
                a.enabled = value;
                if (value)
                {
                    a.ResetToBeginning();
                    a.PlayForward();
                }
            }
        }
    }

    private void initialBoxStats()
	{
		if (labelBoxTokens)
			labelBoxTokens.text = "0";
		if (labelBoxMaterials)
			labelBoxMaterials.text = "0";
		if (labelBoxCoins)
			labelBoxCoins.text = "0";
    }

    /// <summary>
    /// The current box is the reward already reached, one index below boxIndex; at index 0 nothing
    /// has been reached, so the stats stay at zero.
    /// </summary>
    private void SetCurrentBox (int boxIndex)
	{
        initialBoxStats();

		MetaContentParser content = Lanes.Content.Parser;
		if (boxIndex > 0) 
		{
			Bundle rewardBoxPrev = Model.Clans.GetClanBoxReward (content, boxIndex - 1);
			if (rewardBoxPrev.gachas.Count > 0) {
				Lanes.Box _boxPrevReward = content.boxes [rewardBoxPrev.gachas [0].type];
                currentBoxStats(_boxPrevReward);
			}
		} 
	}

	/// <summary>
	/// Shows the reward box at boxIndex: its image goes to the current-box sprite and its stats to
	/// the next-box labels.
	/// </summary>
	private void SetNextBox (int boxIndex)
	{
		MetaContentParser content = Lanes.Content.Parser;
        Bundle rewardBox = Model.Clans.GetClanBoxReward(content, boxIndex);

        if (rewardBox.gachas.Count > 0)
        {
			Lanes.Box _box = content.boxes[rewardBox.gachas[0].type];
            setBoxSprite(_box);
            nextBoxStats(_box);
		} 
		else 
		{
			Debug.LogWarning("SlotClanBox.FillData : no boxes in reward bundle id=" + rewardBox.id);
		}
	}

	/// <summary>
	/// Returns -1 when str holds only digits or is empty.
	/// </summary>
	private static int FirstIndexOfNonDigit(string str)
	{
		for (int i = 0; i < str.Length; ++i)
		{
			char ch = str[i];
			if (!Char.IsDigit(ch))
				return i;
		}
		return -1;
	}

	private static int LastIndexOfNonDigit(string str)
	{
		for (int i = str.Length - 1; i >= 0; --i)
		{
			char ch = str[i];
			if (!Char.IsDigit(ch))
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Scales the numbers in a token text by the tokens multiplier, rounded to whole numbers. A
	/// plain number such as "10" with multiplier 1.5 gives "15". Otherwise the leading digits and
	/// the part from the last non-digit onward are scaled separately and the text in between is
	/// kept; "10-20" with multiplier 2 gives prefix 20, an empty middle, and "-20" parsed as -20
	/// giving -40, so the result is "20-40".
	/// </summary>
	public static string GetAdjustedTokens(string tokens)
	{
		float mult = CurrencyInfo.GetTokensMultiplier();

		int firstNonDigit = FirstIndexOfNonDigit(tokens);

		if (firstNonDigit < 0)
		{
			int _tokens = Mathf.RoundToInt(float.Parse(tokens) * mult);
			return _tokens.ToString();
		}
		else
		{
			int lastNonDigit = LastIndexOfNonDigit(tokens);

			int prefix = Mathf.RoundToInt(float.Parse(tokens.Substring(0, firstNonDigit)) * mult);
            int postfix = Mathf.RoundToInt(float.Parse(tokens.Substring(lastNonDigit)) * mult);

			return prefix.ToString() + tokens.Substring(firstNonDigit, lastNonDigit - firstNonDigit) + postfix.ToString();
		}
	}

    private void currentBoxStats (Lanes.Box box)
	{
		if (labelBoxTokens)
			labelBoxTokens.text = GetAdjustedTokens(box.box_info.tokens);
		if (labelBoxMaterials)
			labelBoxMaterials.text = box.box_info.materials;
		if (labelBoxCoins)
			labelBoxCoins.text = box.box_info.coinEpic;
	}

	private void nextBoxStats (Lanes.Box box)
	{
		if (labelNextBoxTokens)
			labelNextBoxTokens.text = GetAdjustedTokens(box.box_info.nextTokens);
		if (labelNextBoxMaterials)
			labelNextBoxMaterials.text = box.box_info.nextMaterials;
		if (labelNextBoxCoins)
			labelNextBoxCoins.text = box.box_info.nextEpic;
	}

	/// <summary>
	/// The label shows absolute skulls against the box cap, while the bar shows progress within the
	/// box's range. E.g. 150 skulls in a 100 to 200 box reads 150/200 and fills half the bar.
	/// </summary>
	private void SetBarSkulls(int skulls, int minSkulls, int maxSkulls)
	{
		if (labelSkulls)
			labelSkulls.text = skulls + "/" + maxSkulls;

		if (barSkulls)
			barSkulls.value = 1f * (skulls - minSkulls) / (maxSkulls - minSkulls);
	}

	/// <summary>
	/// The UIPlayTween follows enabled, child UITweeners are turned off in every case, and child
	/// particle objects follow enabled.
	/// </summary>
	private void enableTweensAndParticles(GameObject target, bool enabled)
	{
		var tweener = target.GetComponent<UIPlayTween>();
		if (tweener)
			tweener.enabled = enabled;

		var tweens = target.GetComponentsInChildren<UITweener>();
		foreach (var tween in tweens)
			tween.enabled = false;

		var particles = target.GetComponentsInChildren<ParticleSystem>();
		foreach (var particle in particles)
			particle.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Refreshes the countdown labels every half second for as long as the coroutine runs.
	/// </summary>
	private IEnumerator UpdateTime()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.5f);
			UpdateRemainingTime();
		}
	}

	/// <summary>
	/// Works out three states from the clan box and profile: the box has not started, the player
	/// joined the clan after it started, and a finished box can be claimed. The panels, claim
	/// button and title all follow from these.
	/// </summary>
	private void OnUpdateBoxStarted()
	{
		if(ClanManager.Instance.clan == null || ClanManager.Instance.clan.clanBox == null)
			return;

		Clan clan = ClanManager.Instance.clan;
		ClanBox box = clan.clanBox;
		PlayerProfileData profile = PlayerProfile.Instance.data;

		boxStarted = true;
		canClaimBox = false;
		justJoinedClan = false;

		DateTime now = CurrentServerTime.Instance.now();
		if (now < box.started)
		{
			boxStarted = false;
		}
		else if (PlayerProfile.Instance.data.clanJoinDate > box.started)
		{
			justJoinedClan = true;
		}

		ClanBox prevBox = null;
		canClaimBox = Model.Clans.CanClaimClanBox(clan, profile, now, Lanes.Content.Parser, ref prevBox);
		bool boxFull = Model.Clans.IsClanBoxFull(clan.clanBox, now, Lanes.Content.Parser);
		bool joined  = (!canClaimBox) && boxFull;
		bool contributed = Model.Clans.UserContributedToClanBox(prevBox, profile);

		// panelClaim shows whenever a claim is possible; the timer only before the start, the
		// started panel only while the box is running and not full for this player, and the joined
		// panel after the start when the player joined late or the box is full with nothing to
		// claim.
		panelTimer.SetActive(!boxStarted && !canClaimBox);
		panelStarted.SetActive(boxStarted && !justJoinedClan && !canClaimBox && !boxFull);
		panelClanJoined.SetActive(boxStarted && (justJoinedClan || joined || boxFull && !canClaimBox));
		panelClaim.SetActive(canClaimBox);

		buttonClaimBox.isEnabled = canClaimBox;
		buttonClaimBox.gameObject.SetActive(canClaimBox);

        PlayTweens.ResetTweens(BoxCollect);

		if (boxStarted)
		{
			LocalizeLabel label = labelInfoTitle.GetComponent<LocalizeLabel> ();
			// For a full box the title says new member, no contribution to the previous box, or
			// already claimed; any other started box reads as in progress.
			if (boxFull)
			{
				if (justJoinedClan)
					label.SetText("TID_CLAN_BOX_NEW_USER");
				else if (!contributed)
					label.SetText("TID_CLAN_BOX_NO_CONTRIBUTION");
				else
					label.SetText("TID_CLAN_BOX_CLAIMED");
			}
			else
				label.SetText("TID_CLAN_BOX_IN_PROGRESS");
		}
	}

	/// <summary>
	/// Before the start it counts down to box.started; once that passes it asks the server to
	/// reload the clan player data and switches to counting down to box.finished, and reaching that
	/// triggers another reload.
	/// </summary>
	private void UpdateRemainingTime()
	{
		if (ClanManager.Instance.clan != null)
		{
			Clan clan = ClanManager.Instance.clan;
			ClanBox box = clan.clanBox;

			if (!boxStarted)
			{
				if (CurrentServerTime.Instance.now() < box.started)
				{
					string remaining = UtilsTimeString.GetRemainingTimeString(box.started);
					if (labelTimeStarted != null)
					{
						foreach (var label in labelTimeStarted)
						{
							// AddMissingComponent attaches a LocalizeLabel on the first tick, and
							// later ticks reuse it.
							LocalizeLabel llabel = label.gameObject.AddMissingComponent<LocalizeLabel>();
							llabel.SetText("TID_CLAN_BOX_STARTING_IN", remaining);
						}
					}
				} 
				else
				{
					Lanes.ClientSession.instance.Send("ClanLoadPlayer", clan.info.id);
					boxStarted = true;
				}
			}
			else
			{
				bool finished;
				string remaining = UtilsTimeString.GetRemainingTimeString(box.finished, out finished);

				foreach (var label in labelTimeFinished)
				{
					if (label != null)
					{
						LocalizeLabel llabel = label.gameObject.AddMissingComponent<LocalizeLabel>();
						llabel.SetText("TID_CLAN_BOX_ENDS", remaining);
					}
				}

				if (finished)
				{
					boxStarted = false;
					Lanes.ClientSession.instance.Send("ClanLoadPlayer", clan.info.id);
				}
			}
		}
	}

	/// <summary>
	/// Handles the server reply to ClanClaimBoxReward: grants the bundle to the profile, tracks it,
	/// stamps the claim time and refreshes the panels two seconds later.
	/// </summary>
	private void OnMessage(Message m)
	{
        if (m.Type == "ClanClaimBoxReward")
        {
            PlayerProfileData profile = PlayerProfile.Instance.data;
            Bundle bundle = new Bundle();
            bundle.ParseFromMessage(m);

            Model.Profile.Reward(bundle, profile, Lanes.Content.Parser, "Earn_ClanBox");
            TrackingClient.trackReward(bundle, "clan_box", bundle.id);
            TrackingClient.trackTransaction(bundle.id, "clan_box", "TRADE", Tracking.ProductFromBundle(bundle), Tracking.ProductFromCurrency("skulls", clanBoxClaimSkulls), null);

            profile.clanBoxLastClaim = CurrentServerTime.Instance.now();
            // Invoke finds the method by its name, so renaming OnUpdateBoxStarted breaks this call
            // without a compile error.
            Invoke ("OnUpdateBoxStarted", 2f);
        }
	}

	/// <summary>
	/// Checks the claim rule again before sending; the claim time is stamped locally right away and
	/// the button disabled, while the reward itself only arrives through OnMessage.
	/// </summary>
	public void OnClaimBoxClick()
	{
		if (ClanManager.Instance.clan != null)
		{
			Clan clan = ClanManager.Instance.clan;
			PlayerProfileData profile = PlayerProfile.Instance.data;

			ClanBox prevBox = null;
			if (Model.Clans.CanClaimClanBox(clan, profile, CurrentServerTime.Instance.now(), Lanes.Content.Parser, ref prevBox))
			{
				PlayerProfile.Instance.data.clanBoxLastClaim = CurrentServerTime.Instance.now();

                Lanes.ClientSession.instance.Send("ClanClaimBoxReward");
                // The OnMessage handler added here is removed in OnDisable.
                Lanes.ClientSession.instance.OnMessage += this.OnMessage;

				if (buttonClaimBox)
					buttonClaimBox.isEnabled = false;

				if (BoxCollect)
					PlayTweens.ResetAndPlay(BoxCollect);

				// Kept for the skulls side of the tracked trade in OnMessage.
				clanBoxClaimSkulls = prevBox.skulls;
			}
		}
	}
}
