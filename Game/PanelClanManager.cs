/*
 * Coordinates the clan screen: it chooses between the no-clan and clan panels and decides which
 * clan boss quest popups to show. It also schedules or cancels local notifications for quest and
 * clan box start and end times. On enable it hides every sub-panel, listens for clan events that
 * re-run init, and hides clan notification markers until disable. checkQuestRewards compares the
 * quest times with the profile's last check time to set three pending flags, then updates that
 * time. openPanelLevelUp shows one pending popup per call, and closing a quest popup or claiming
 * rewards calls it again, so the popups appear one after another.
 */
using UnityEngine;
using ServiceMessages;
using Model;
using System;
using Lanes;
using InGame.Utils;

public class PanelClanManager : MonoBehaviour {

    public GameObject panelNoClan;
    public GameObject panelClan;
    public GameObject panelInviteFriendsToClan;
    public GameObject panelRewards;
    public GameObject panelLevelUp;
    public GameObject panelQuestInfo;
    public GameObject panelQuestStarted;
    public GameObject panelQuestFinished;
    public GameObject panelClanShop;

    public ClanNotification[] hideClanNotifications;

    public UILabel LabelQuestStartedDescription;

    private bool showPanelLevelUp = false;
    private bool showPanelQuestStarted = false;
    private bool showPanelQuestFinished = false;

    void OnEnable()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_CREATE_NAME, createClan);
        Messenger.AddListener(MessengerEventsEnum.CLAN_EDIT_INFO, editClan);
        Messenger.AddListener(MessengerEventsEnum.CLAN_INFO_UPDATED, init);
        Messenger.AddListener(MessengerEventsEnum.CLAN_YOU_LEFT, init);
        Messenger.AddListener(MessengerEventsEnum.CLAN_JOINED, init);
        Messenger.AddListener(MessengerEventsEnum.CLAN_CREATED, init);
        Messenger.AddListener(MessengerEventsEnum.SHOW_LIST_TO_INVITE_CLAN, showFriendsInviteClan);
        Messenger.AddListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, checkQuestRewards);
        Messenger.AddListener(MessengerEventsEnum.CLAN_QUEST_FINISHED_CLOSED, openPanelLevelUp);
        Messenger.AddListener(MessengerEventsEnum.CLAN_QUEST_REWARDS_CLAIMED, openPanelLevelUp);
        Messenger.AddListener(MessengerEventsEnum.CLAN_BOX_REFRESH, checkClanBox);

        // panelQuestInfo and panelClanShop are not reset here, so they keep whatever state they
        // had.
        panelNoClan.SetActive(false);
        panelClan.SetActive(false);
        panelInviteFriendsToClan.SetActive(false);
        panelRewards.SetActive(false);
        panelLevelUp.SetActive(false);
        panelQuestStarted.SetActive(false);
        panelQuestFinished.SetActive(false);

        init();

        // Hide clan white points in buttons
        foreach (var notif in hideClanNotifications)
        {
            notif.Hidden = true;
        }
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_CREATE_NAME, createClan);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_EDIT_INFO, editClan);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_INFO_UPDATED, init);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_YOU_LEFT, init);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_JOINED, init);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_CREATED, init);
        Messenger.RemoveListener(MessengerEventsEnum.SHOW_LIST_TO_INVITE_CLAN, showFriendsInviteClan);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_QUEST_REFRESH, checkQuestRewards);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_QUEST_FINISHED_CLOSED, openPanelLevelUp);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_QUEST_REWARDS_CLAIMED, openPanelLevelUp);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_BOX_REFRESH, checkClanBox);

        // Show again clan white points in buttons
        foreach (var notif in hideClanNotifications)
        {
            notif.Hidden = false;
        }
    }

    private void init ()
    {
        // When the player has a clan that has not loaded yet, neither branch runs and both main
        // panels stay hidden, as OnEnable left them, until a later clan event calls init again.
        if (Clans.hasClan(PlayerProfile.Instance.data.pub) && ClanManager.Instance.clan_loaded)
        {
            panelNoClan.SetActive(false);
            panelClan.SetActive(true);
        }

        // Only show the no-clan panel when the player really has no clan membership
        else if (!Clans.hasClan(PlayerProfile.Instance.data.pub))
        {
            panelClan.SetActive(false);
            panelNoClan.SetActive(true);
        }

        checkQuestRewards();
        checkClanBox();
    }

    private void checkQuestRewards ()
    {
        // With no clan or the boss feature turned off, pending quest notifications are cancelled
        // and the pending popup flags stay as they were.
        if (ClanManager.Instance.clan == null || Content.Globals.GetInt("CLAN_BOSS_FEATURE", 0) == 0)
        {
            NotificationClient.CancelNotification(NotificationClient.NotificationID.ClanQuestStarted);
            NotificationClient.CancelNotification(NotificationClient.NotificationID.ClanQuestFinished);
            return;
        }

        showPanelQuestStarted = false;
        showPanelQuestFinished = false;
        showPanelLevelUp = false;

        Bundle bundle = new Bundle();

        DateTime lastCheck = PlayerProfile.Instance.data.clanQuestLastCheck;
        ClanQuestProgress clanQuestFinished = ClanManager.Instance.clan.prevClanQuest;
        // A finished quest popup is pending only if the quest ended after the last check and the
        // player joined before it began. For example, a player who joins mid-quest does not get
        // the finished popup for that quest.
        if (clanQuestFinished != null &&
            lastCheck < clanQuestFinished.finished &&
            PlayerProfile.Instance.data.clanJoinDate < clanQuestFinished.started)
        {
            showPanelQuestFinished = true;
        }

        DateTime now = CurrentServerTime.Instance.now();
        ClanQuestProgress clanQuestStarted = ClanManager.Instance.clan.clanQuest;
        // A start popup is pending only if the quest started since the last check and has already
        // begun by server time.
        if (clanQuestStarted != null &&
            lastCheck < clanQuestStarted.started &&
            now > clanQuestStarted.started)
        {
            showPanelQuestStarted = true;

            var boss = Content.BossFights[clanQuestStarted.id];
            LabelQuestStartedDescription.text = LocUtils.Localize("TID_CLAN_BOSSFIGHT_OPENING_DESC",
                LocUtils.Localize(boss.tidName));

            // The end notification is scheduled for the time remaining, e.g. a quest ending in 3
            // hours schedules a notification 3 hours from now.
            NotificationClient.ScheduleNotification(
                NotificationClient.NotificationID.ClanQuestFinished,
                clanQuestStarted.finished - now);
        }
        else if (clanQuestStarted != null && now < clanQuestStarted.started)
        {
            NotificationClient.ScheduleNotification(
                NotificationClient.NotificationID.ClanQuestStarted,
                clanQuestStarted.started - now);
        }

        // When there is a reward to claim, the rewards panel is given the claim and the level-up
        // flag is set; the else branch runs in every other case.
        if (panelRewards != null && Clans.CheckQuestReward(PlayerProfile.Instance.data, ClanManager.Instance.clan,
            Content.Parser, ref bundle) && Content.Parser.Globals.GetInt("CLAN_BOSS_FEATURE", 0) == 1)
        {
            showPanelLevelUp = Clans.CheckQuestLevelUp(
                PlayerProfile.Instance.data.clanQuestLastCheck, ClanManager.Instance.clan);

            panelRewards.GetComponent<PanelClanRewards>().Claim();
        }
        else
        {
            // This branch sends a ClanClaimQuestReward request and shows any pending popup at
            // once.
            ClientSession.instance.Send("ClanClaimQuestReward");
            openPanelLevelUp();
        }

        // Runs after any claim or popup decision and before the last-check time moves forward.
        Clans.CheckClanQuestUpdated(clanQuestStarted, PlayerProfile.Instance.data);

        // Moving the last check to the current server time means the next call reports only quests
        // that start or end after this point.
        PlayerProfile.Instance.data.clanQuestLastCheck = CurrentServerTime.Instance.now();

        Messenger.Broadcast(MessengerEventsEnum.CLAN_QUEST_STATUS_CHANGED);
    }

    private void openPanelLevelUp ()
    {
        // Priority is finished quest first, then started quest, then level-up. A started popup
        // also cancels a pending level-up.
        if (showPanelQuestFinished)
        {
            showPanelQuestFinished = false;
            panelQuestFinished.SetActive(true);
        }
        else if (showPanelQuestStarted)
        {
            showPanelQuestStarted = false;
            showPanelLevelUp = false;
            panelQuestInfo.SetActive(true);
            panelQuestStarted.SetActive(true);
        }
        else if (showPanelLevelUp)
        {
            showPanelLevelUp = false;
            panelLevelUp.SetActive(true);
        }

        // Always broadcast, even when no popup opens; PanelClanChat listens and closes its drawer.
        Messenger.Broadcast(MessengerEventsEnum.CLOSE_CLAN_CHAT);
    }

    private void checkClanBox()
    {
        if (ClanManager.Instance.clan == null || Content.Globals.GetInt("CLAN_BOX_FEATURE", 0) == 0)
        {
            NotificationClient.CancelNotification(NotificationClient.NotificationID.ClanBoxStarted);
            NotificationClient.CancelNotification(NotificationClient.NotificationID.ClanBoxFinished);
            return;
        }

        DateTime now = CurrentServerTime.Instance.now();
        DateTime lastCheck = PlayerProfile.Instance.data.clanBoxLastCheck;
        ClanQuestProgress clanQuestStarted = ClanManager.Instance.clan == null ? null
            : ClanManager.Instance.clan.clanQuest;
        // Uses the same quest start and end times as checkQuestRewards but compares them with the
        // separate clan box last-check time, and changes no profile data.
        if (clanQuestStarted != null && lastCheck < clanQuestStarted.started && now > clanQuestStarted.started)
        {
            NotificationClient.ScheduleNotification(
                NotificationClient.NotificationID.ClanBoxFinished,
                clanQuestStarted.finished - now);
        }
        else if (clanQuestStarted != null && now < clanQuestStarted.started)
        {
            NotificationClient.ScheduleNotification(
                NotificationClient.NotificationID.ClanBoxStarted,
                clanQuestStarted.started - now);
        }
    }

    private void createClan(string clan_name)
    {
        DynamicPanelsController.Instance.showClanCreate(clan_name);
    }

    private void editClan()
    {
        DynamicPanelsController.Instance.showClanEdit(ClanManager.Instance.clan);
    }

    private void showFriendsInviteClan ()
    {
        // With no friends the invite panel is not opened at all.
        if (FriendsManager.Instance.Friends.Count > 0)
        {
            panelInviteFriendsToClan.SetActive(true);
            panelInviteFriendsToClan.GetComponent<PanelInviteFriendsToClan>().init();
        }
    }

    public void searchClan()
    {
        DynamicPanelsController.Instance.showClanSearch();
    }

    public void OnButtonOpenShop ()
    {
        panelClanShop.SetActive(true);
    }

}
