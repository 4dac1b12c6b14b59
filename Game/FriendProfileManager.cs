/*
 * Runs the profile panel for another player. InitWithProfile stores the profile, fills its fields,
 * chooses which action buttons show, totals collectibles and computes online status. Messenger
 * events keyed by public id refresh the clan, the whole profile or the in-battle state, and act
 * only when the id matches the shown profile. OnStatusRefresh recomputes isOffline, isBusy and
 * isChallenged, and the challenge click handler reads those flags. An offline challenge becomes a
 * notification, and the server's answer shows a tooltip.
 */
using System;
using UnityEngine;
using Lanes;
using ServiceMessages;

public class FriendProfileManager : MonoBehaviour
{
	public GameObject ButtonCoop;
	public GameObject ButtonWatchLive;
	public GameObject ButtonUnfriend;
	public GameObject ButtonBlock;
	public GameObject ButtonChallenge;
	public GameObject LabelChallenge;
	public GameObject ButtonChallengeDisabled;
	public GameObject ButtonChallengeSent;
	public GameObject ButtonAddFriend;
	public UIGrid buttons_grid;
	public GameObject ConnectionObject;
	public GameObject ImageOnline;
	public GameObject ImageOffline;
	public GameObject ImageBusy;
	public GameObject Tooltip;
	public GameObject LabelOffline;
	public GameObject LabelBusy;
	public GameObject LabelNotificationSent;
    public UILabel textCollectiblesTotalAmount;

	private PublicProfile profile;
	private bool isFriend;
	private bool addFriend;
	private bool isBusy;
	private bool isOffline;
	private bool isChallenged;
	/// <summary>
	/// Set in Start so OnDestroy removes listeners only if they were actually added.
	/// </summary>
	private bool isInitialized = false;
	
	/// <summary>
	/// These listeners last from Start to OnDestroy, so they stay active while the panel is hidden.
	/// The profile-specific ones in OnEnable follow enable and disable.
	/// </summary>
	void Start()
	{
		isInitialized = true;
		Messenger.AddListener (MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, OnStatusRefresh);
		ClientSession.instance.OnMessage += OnMessage;
	}
	
	void OnDestroy()
	{
        if(isInitialized)
		{
            isInitialized = false;
            Messenger.RemoveListener (MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, OnStatusRefresh);
			ClientSession.instance.OnMessage -= OnMessage;
		}		
	}


	void OnEnable()
	{
		Messenger<string>.AddListener (MessengerEventsEnum.FRIEND_CLAN_REFRESH, FriendClanRefresh);
		Messenger<string>.AddListener (MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
		Messenger<string>.AddListener (MessengerEventsEnum.FRIEND_IN_BATTLE_CHANGED, FriendInBattleChanged);
	}

	void OnDisable()
	{
		Messenger<string>.RemoveListener (MessengerEventsEnum.FRIEND_CLAN_REFRESH, FriendClanRefresh);
		Messenger<string>.RemoveListener (MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
		Messenger<string>.RemoveListener (MessengerEventsEnum.FRIEND_IN_BATTLE_CHANGED, FriendInBattleChanged);
	}

	/// <summary>
	/// Every handler dereferences profile, so this has to run before the panel is shown or clicked.
	/// It also sets the shared PanelCollectibleManager.data.
	/// </summary>
	public void InitWithProfile(PublicProfile profile, bool isFriend)
	{
        PanelCollectibleManager.data = profile.collectibles;

		this.profile = profile;
		this.isFriend = isFriend;

		OnProfileRefresh();

		if (ConnectionObject)
		{
			ConnectionObject.SetActive(isFriend);
		}

		// Add Friend is offered by default. For a rank 0 profile it shows only when the content
		// global ADDFRIEND_LEADERBOARD_BUTTON exists and equals 1; if it is missing or has any
		// other value, the button is hidden.
		addFriend = true;
		if (profile.rank == 0)
		{
			bool hasRule = Lanes.Content.Parser.Globals.ContainsKey("ADDFRIEND_LEADERBOARD_BUTTON");
			addFriend = hasRule && Lanes.Content.Parser.Globals.GetInt("ADDFRIEND_LEADERBOARD_BUTTON") == 1;
		}

		ButtonBlock.SetActive(isFriend);
		ButtonUnfriend.SetActive(isFriend);
		ButtonAddFriend.SetActive(!isFriend && addFriend);
        ButtonChallenge.SetActive(isFriend);
        LabelChallenge.SetActive(isFriend);
        // Toggling buttons changes the grid's visible children, so the grid lays them out again.
        buttons_grid.repositionNow = true;

		ButtonAddFriend.GetComponent<AddFriend>().SetFriend(profile.id, "panelFriendProfile");
		Tooltip.SetActive(false);

		base.gameObject.GetComponent<ClanInfoPlayerProfile>().init (profile);
		base.gameObject.GetComponent<ListUnlockedHeroes>().init (profile.unlocked_heroes);

        // Sums amounts over all entries. For example, entries of 3 and 5 show 8, and an empty list
        // shows 0.
        int collectiblesTotalAmount = 0;
        foreach (ServiceMessages.Collectible item in profile.collectibles)
        {
            collectiblesTotalAmount += item.amount;
        }
        textCollectiblesTotalAmount.text = collectiblesTotalAmount.ToString();

		OnStatusRefresh();
	}

	void FriendClanRefresh(string publicId)
	{
		if (publicId == profile.id)
		{
			profile.clan = FriendsManager.Instance.UpdatedClan;
			OnProfileRefresh();
		}
	}

	void FriendProfileRefresh(string publicId)
	{
		if (publicId == profile.id)
		{
			profile = FriendsManager.Instance.UpdatedProfile;
			OnProfileRefresh();
		}
	}

	void FriendInBattleChanged(string publicId)
	{
		if (publicId == profile.id)
		{
			OnStatusRefresh();
		}
	}
	
	void OnProfileRefresh()
	{
		FillProfileFields fields = GetComponent<FillProfileFields>();

		if (fields)
		{
			fields.UpdateProfile(profile);
		}
	}

	void OnStatusRefresh()
	{
		isOffline = !profile.is_online;
      isBusy = FriendsManager.Instance.IsFriendBusy(profile.id);
      isChallenged = FriendsManager.Instance.IsFriendChallenged(profile.id);

      bool friendInBattle = FriendsManager.Instance.IsFriendInBattle(profile.id);

		// Offline and not busy shows only ImageOffline, and online and busy shows only ImageBusy.
		// Offline and busy shows no image at all.
		if (ImageOnline)
		{
			ImageOnline.SetActive(!isOffline && !isBusy);
		}
		
		if (ImageOffline)
		{
			ImageOffline.SetActive(isOffline && !isBusy);
		}
		
		if (ImageBusy)
		{
			ImageBusy.SetActive(!isOffline && isBusy);
		}

        if (ButtonWatchLive)
        {
			bool watchLive = !isOffline && friendInBattle && isFriend;
            ButtonWatchLive.SetActive(watchLive);
        }

        // The challenge button is disabled and its label hidden only for an offline friend with a
        // pending notification. Otherwise the button keeps the state earlier calls left it in.
        if (isOffline)
        {
            ButtonChallenge.GetComponent<UIButton>().isEnabled = !isChallenged;
            LabelChallenge.SetActive(!isChallenged);
        }

        // Challenge is hidden while the friend is in battle. The Disabled and Sent overlays split
        // the offline-or-busy case on whether a notification is already pending.
        ButtonChallenge.SetActive(isFriend && !friendInBattle);
		ButtonChallengeDisabled.SetActive((isOffline || isBusy) && !isChallenged);
       	ButtonChallengeSent.SetActive((isOffline || isBusy) && isChallenged);
	}

    /// <summary>
    /// A true answer shows the notification-sent tooltip. A false answer re-enables the button and
    /// shows the offline tooltip. In both cases status is recomputed so the overlays match.
    /// </summary>
    void OnMessage(Message m)
    {
		if (m.Type == "ChallengeRequestNotificationAnswer")
		{
			if (m.GetBoolean(0))
			{
				ShowNotificationTooltip();
			}
			else
			{
				ButtonChallenge.GetComponent<UIButton>().isEnabled = true;
				LabelChallenge.SetActive(true);
				ShowOfflineTooltip();
			}

			OnStatusRefresh();
		}
    }

	/// <summary>
	/// Does nothing unless the player is a friend or a clanmate. If the friend is busy, shows a
	/// tooltip. If offline, sends a notification and disables the button until the answer arrives.
	/// Otherwise sends a live challenge and closes the panel.
	/// </summary>
	public void OnButtonChallengeClick()
	{

        if (!FriendsManager.Instance.IsFriend(profile.id) && !Model.Clans.isClanMate(ClanManager.Instance.clan, profile) )
        {
            return;
        }

        if (isBusy)
        {
            ShowBusyTooltip();
        }
        else if (isOffline)
        {
            ChallengeClient.Instance.ChallengeNotification(profile.id);

            ButtonChallenge.GetComponent<UIButton>().isEnabled = false;
            LabelChallenge.SetActive(false);

            FriendsController.Instance.TrackChallengeFriend(profile, false);
        }
        else
        {
            ChallengeClient.Instance.ChallengeFriend(profile.id);
            gameObject.SetActive(false);

            FriendsController.Instance.TrackChallengeFriend(profile, true);
        }
	}

	public void OnButtonUnfriendClick()
	{
		FriendsController.Instance.Unfriend(profile.id);
		FriendsController.TrackUnfriend(profile);
	}
	
	public void OnButtonBlockClick()
	{
		FriendsController.Instance.SetBlocked(profile.id, true);
		FriendsController.Instance.TrackBlock(profile);
	}
	
	public void OnButtonClickBattleLog()
	{
        DynamicPanelsController.Instance.showPlayerBattleLog(profile.id);
	}

	public void OnButtonWatchLiveClick()
	{
		ButtonWatchLive.SetActive(false);
		SpectatorGameClient.StartSpectateUser(profile.id);
	}

	/// <summary>
	/// The three tooltips share one object and swap which label is visible. Each one hides itself 2
	/// seconds later through Invoke by method name, so renaming HideTooltip stops the hide.
	/// </summary>
	private void ShowOfflineTooltip()
	{
		Tooltip.SetActive(true);
		LabelBusy.SetActive(false);
		LabelOffline.SetActive(true);
		LabelNotificationSent.SetActive(false);
		
		Invoke("HideTooltip", 2);
	}

	private void ShowBusyTooltip()
	{
		Tooltip.SetActive(true);
		LabelBusy.SetActive(true);
		LabelOffline.SetActive(false);
		LabelNotificationSent.SetActive(false);
		
		Invoke("HideTooltip", 2);
	}

	private void ShowNotificationTooltip()
	{
		Tooltip.SetActive(true);
		LabelBusy.SetActive(false);
		LabelOffline.SetActive(false);
		LabelNotificationSent.SetActive(true);
		
		Invoke("HideTooltip", 2);
	}

	private void HideTooltip()
	{
		Tooltip.SetActive(false);
	}
}
