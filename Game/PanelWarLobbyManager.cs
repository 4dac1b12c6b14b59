/*
 * Hosts the lobby buttons for ranked, casual and friend-challenge play. Each button does nothing
 * until the profile and both content sets are loaded. Ranked and casual set
 * GameManager.NextGameMode before launching, which MatchMakingClient reads to choose its lobby. On
 * enable the panel waits for loading and, if XP was gained, opens the XP panel with its particle
 * effect.
 */
using System.Collections;
using UnityEngine;

public class PanelWarLobbyManager : MonoBehaviour
{

    public GameObject waitingOpponentPanel;
    public GameObject friendsController;
    public GameObject popupSlotBoxesFull;

    private void OnEnable()
    {
        if (popupSlotBoxesFull) {
            popupSlotBoxesFull.SetActive(false);
        }      

        StartCoroutine(Initialize());
    }

    IEnumerator Initialize()
    {
        while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null ||
               !Lanes.ClientSession.IsConnected || !Lanes.Content.Downloaded){
            yield return null;
        }

        // isNewXP is true whenever delta_xp is non-zero.
        if (XPController.Instance.isNewXP()) {
            XPController.Instance.showPanel(true);
        }

    }

    /// <summary>
    /// Checks CoreContent as well, which Initialize does not wait for.
    /// </summary>
    bool CheckProfileAndContentLoaded()
    {
        if (PlayerProfile.Instance.data == null)
            return false;

        if (!Lanes.CoreContent.Downloaded || !Lanes.Content.Downloaded) {
            return false;
        }

        return true;
    }

    public void OnButtonRankedPressed()
    {
        if (!CheckProfileAndContentLoaded())
            return;

        // When the slot boxes are full, this press only shows the popup and records that it was
        // seen; no fight is launched.
        if (popupSlotBoxesFull && SlotBoxesController.Instance.ShowPopupFullSlots()) {
            popupSlotBoxesFull.SetActive(true);
            SlotBoxesController.Instance.PopupFullSlotsSeen();
        } else {
            LaunchFight();
        }
    }

    /// <summary>
    /// Sets the mode before activating the waiting panel, so the launch reads Ranked.
    /// </summary>
    void LaunchFight()
    {
        GameManager.NextGameMode = Common.EGameMode.Ranked;
        waitingOpponentPanel.SetActive(true);
        waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
    }


    public void OnButtonCasualPressed()
    {
        if (!CheckProfileAndContentLoaded()) {
            return;         // No access to content; can't play
        }

        GameManager.NextGameMode = Common.EGameMode.Casual;
        waitingOpponentPanel.SetActive(true);
        waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
    }

    public void OnButtonFriendsChallengePressed()
    {
        if (!CheckProfileAndContentLoaded()) {
            return;   
        }

        // Refreshes the friends list, broadcasts the challenge, and tracks the player's level and
        // elo.
        FriendsManager.Instance.ListRefresh();
        ChallengeClient.Instance.ChallengeFriends();
        TrackingClient.trackCustomEvent("challenge_friend_broadcast",
                                        Tracking.Parameters("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString(),
                                                            "user_elo", PlayerProfile.Instance.data.pub.elo.ToString()), null);


    }
}
