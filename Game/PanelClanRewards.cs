/*
 * Claims the clan quest reward. Claim sends the request and subscribes to session messages. The
 * ClanClaimQuestReward reply unsubscribes, parses the reward bundle, applies it to the local
 * profile, tracks it, shows the panel and fills the reward grid. Closing the panel after a claim
 * broadcasts CLAN_QUEST_REWARDS_CLAIMED once.
 */
using Lanes;
using static Lanes.Content;
using ServiceMessages;
using System;
using InGame.Utils;
using UnityEngine;

public class PanelClanRewards : MonoBehaviour
{
    private ClanRewardsGrid grid;

    bool isOpen;

    void OnDisable()
    {
        if (isOpen)
        {
            isOpen = false;
            Messenger.Broadcast(MessengerEventsEnum.CLAN_QUEST_REWARDS_CLAIMED);
        }
    }

    public void OnTweenFinished()
    {
        gameObject.SetActive(false);
    }

    public void Claim()
    {
        // The grid is looked up before the request is sent because OnMessage fills it when the
        // reply arrives.
        grid = GetComponent<ClanRewardsGrid>();

        ClientSession.instance.Send("ClanClaimQuestReward");
        ClientSession.instance.OnMessage += OnMessage;

        // The last-check time is stamped when the claim is sent, not when the reply arrives.
        PlayerProfile.Instance.data.clanQuestLastCheck = CurrentServerTime.Instance.now();
    }

    private void OnMessage(ServiceMessages.Message m)
    {
        switch (m.Type)
        {
            case "ClanClaimQuestReward":
                // The handler removes itself, so each Claim handles a single reply.
                ClientSession.instance.OnMessage -= OnMessage;

                var clan = ClanManager.Instance.clan;
                var profile = PlayerProfile.Instance.data;

                var reward = new ServiceMessages.Bundle();
                reward.ParseFromMessage(m);

                // Builds the reward source tag from the quests the player was in the clan for. The
                // previous quest id plus "+" is added if the player joined before that quest
                // finished, and the current id if they joined before it started. With ids q1 and
                // q2: joining early gives "q1+q2", joining between the two gives "q2", and joining
                // during q2 gives "q1+".
                var questsStr = string.Empty;
                if (clan.prevClanQuest != null && profile.clanJoinDate < clan.prevClanQuest.finished)
                    questsStr += clan.prevClanQuest.id + "+";
                if (profile.clanJoinDate < clan.clanQuest.started)
                    questsStr += clan.clanQuest.id;

                gameObject.SetActive(true);
                Model.Profile.Reward(reward, profile, Lanes.Content.Parser, "Earn_ClanBoss_" + questsStr);
                TrackingClient.trackReward(reward, "clan_boss", string.Empty);

                grid.Init(reward);

                isOpen = true;
                break;
        }
    }

    /// <summary>
    /// Logs each clan coin entry as its value, an "x", then its type.
    /// </summary>
    void DisplayRewardBundle(Bundle reward)
    {
        Debug.LogFormat("[BOSS REWARD] Got clan coins: {0}",
            reward.clanCoins.FormatConvert(c => string.Format("{1}x{0}", c.type, c.value.ToString())));
    }
}
