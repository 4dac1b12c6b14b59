/*
 * Drives a co-op lobby panel. Buttons start or cancel the team-mate search through
 * TeamMateFinderClient and switch the waiting labels. PlayerJoin, PlayerLeft, PlayerReady,
 * TeamSelected and ChatMsgReceived are entry points that update the view. Joining parses the
 * partner's public profile into a name, an avatar and ready texts, and the stored name labels the
 * partner's chat lines. A small lobby chat appends color-coded lines to a UITextList from local
 * input or received text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lanes;
using ServiceMessages;

public class CoopManager : MonoBehaviour
{
    public UILabel label_waiting_friends;
    public UILabel label_waiting_random;
    public UILabel label_friend_joined;
    public GameObject grid_other_team;
    public UILabel label_team_mate_username;
    public UI2DSprite sprite_team_mate;
    public UILabel label_ready;
    public UILabel label_not_ready;
    public GameObject button_ready;

    public UITextList textList;
    public UIInput uiInput;

    /// <summary>
    /// Set by PlayerJoin; ChatMsgReceived uses it as the speaker name, so it stays null until a
    /// partner joins.
    /// </summary>
    string friend_user_name;


    /// <summary>
    /// Starts in the not-ready state with the ready button shown.
    /// </summary>
    void Start()
    {
        label_ready.gameObject.SetActive(false);
        label_not_ready.gameObject.SetActive(true);
        button_ready.SetActive(true);
    }

    public void OnButtonCoopRandom()
    {
        label_waiting_random.gameObject.SetActive(true);
        label_waiting_friends.gameObject.SetActive(false);
        // start looking for partner
        WarLobby.TeamMateFinderClient.instance.Connect();
    }

    public void OnButtonCoopFriend()
    {
        label_waiting_random.gameObject.SetActive(false);
        label_waiting_friends.gameObject.SetActive(true);
    }

    public void OnButtonReady()
    {
        button_ready.SetActive(false);
    }

    /// <summary>
    /// Cancels the search and returns to the waiting-random label; OnButtonCancel does exactly the
    /// same.
    /// </summary>
    public void OnButtonClose()
    {
        WarLobby.TeamMateFinderClient.instance.Cancel();
        label_waiting_random.gameObject.SetActive(true);
        label_friend_joined.gameObject.SetActive(false);
    }

    public void OnButtonCancel()
    {
        WarLobby.TeamMateFinderClient.instance.Cancel();
        label_waiting_random.gameObject.SetActive(true);
        label_friend_joined.gameObject.SetActive(false);
    }

    public void OnNextTeamPressed()
    {
        StartCoroutine(SendTeam());
    }

    public void OnPrevTeamPressed()
    {
        StartCoroutine(SendTeam());
    }

    public void PlayerLeft()
    {
        label_waiting_random.gameObject.SetActive(true);
        label_friend_joined.gameObject.SetActive(false);
    }

    public void PlayerJoin(Message m)
    {
        label_waiting_random.gameObject.SetActive(false);
        label_waiting_friends.gameObject.SetActive(false);
        label_friend_joined.gameObject.SetActive(true);
        StartCoroutine(SendTeam());//send current team 

        PublicProfile profile = new PublicProfile();
        profile.ParseFromMessage(m);
        FillTeamMateData(profile);
    }

    void FillTeamMateData(PublicProfile profile)
    {
        friend_user_name = profile.username;
        label_team_mate_username.text = friend_user_name;

        // Looks the avatar up against the local player's data; when no unit is found, the previous
        // sprite stays.
        Unit avatar = Model.Unit.FindUnit(profile.avatar, PlayerProfile.Instance.data, false);
        if (avatar != null) sprite_team_mate.sprite2D = avatar.GetAvatarS(Lanes.Avatar.Circle);

        // Both ready texts are localized with the partner's name up front, so PlayerReady only
        // toggles which label shows.
        label_not_ready.text = InGame.Utils.LocUtils.Localize("TID_PARTNER_NOT_READY", friend_user_name);
        label_ready.text = InGame.Utils.LocUtils.Localize("TID_PARTNER_READY", friend_user_name);
    }


    public void PlayerReady()
    {
        label_ready.gameObject.SetActive(true);
        label_not_ready.gameObject.SetActive(false);
    }


    /// <summary>
    /// Waits for the end of the frame, then builds a TeamLobbyTeamSelected message holding the hero
    /// ids of the player's current army, in order.
    /// </summary>
    IEnumerator SendTeam()
    {
        yield return new WaitForEndOfFrame();
        Message msg = Message.Create("TeamLobbyTeamSelected");
        List<string> army = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes;
        foreach (string hero in army)
            msg.Add(hero);
    }

    public void TeamSelected(List<string> heroes)
    {
        WarLobbySlotController[] slots = grid_other_team.GetComponentsInChildren<WarLobbySlotController>();
        // Expects at least five slots under grid_other_team and five heroes; fewer of either
        // throws an index exception.
        for (int i = 0; i < 5; i++)
        {
            slots[i].SetHeroIconWarLobby(heroes[i], 0, 0);
        }
    }

    // lobby chat //
    public void OnSubmit()
    {
        AddEntryToChat(uiInput.value, PlayerProfile.Instance.data.pub.username);
    }

    public void ChatMsgReceived(string text)
    {
        AddEntryToChat(text, friend_user_name);
    }

    void AddEntryToChat(string input_text, string user_name)
    {
        if (textList != null)
        {
            // Strips NGUI symbol markup first so typed markup can't change the colors added below.
            // Text that ends up empty is dropped and leaves the input untouched.
            string text = NGUIText.StripSymbols(input_text);

            if (!string.IsNullOrEmpty(text))
            {
                // Name in light cyan and message in white, using NGUI color tags.
                text = "[AAFFFF]" + user_name + ": [FFFFFF]" + text;
                textList.Add(text);
                // The input box is cleared and deselected even when the line came from the
                // partner.
                uiInput.value = string.Empty;
                uiInput.isSelected = false;
            }
        }
    }
}
