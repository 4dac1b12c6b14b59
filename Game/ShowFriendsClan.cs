/*
 * Loads a clan by id when LOAD_FRIENDS_CLAN is broadcast and passes it to DynamicPanelsController
 * for display. A new id opens the friend clan panel and sends ClanLoad, and the ClanLoadAnswer
 * reply parses and shows the clan. Asking again for the id last requested shows the stored clan
 * without a new request. ClanLoadCancel closes the panel, hides loading and clears the remembered
 * id, so the next request loads again.
 */
using ServiceMessages;
using UnityEngine;

public class ShowFriendsClan : MonoBehaviour
{
    private Clan clan;
    /// <summary>
    /// Id of the clan last requested, set when the request is sent, not when the answer arrives.
    /// </summary>
    private string currentLoadedClan;

    void OnEnable()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.LOAD_FRIENDS_CLAN, loadFriendsClan);
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.LOAD_FRIENDS_CLAN, loadFriendsClan);
    }

    void loadFriendsClan(string clanID)
    {
        if (!string.IsNullOrEmpty(clanID))
        {
            // For example, requesting "a" sends a load, requesting "a" again shows the stored
            // clan, and then requesting "b" sends a new load. Null or empty ids are ignored.
            if (string.IsNullOrEmpty(currentLoadedClan) || currentLoadedClan != clanID)
            {
                currentLoadedClan = clanID;

                // Subscribed for each request and removed on either the answer or the cancel.
                Lanes.ClientSession.instance.OnMessage += OnMessage;
                DynamicPanelsController.Instance.panelFriendClan.SetActive(true);
                Lanes.ClientSession.instance.Send("ClanLoad", clanID);
            }
            else if (currentLoadedClan == clanID)
            {
                this.showClan(clan);
            }
        }
    }

    private void OnMessage(Message m)
    {
        if (m.Type == "ClanLoadAnswer")
        {
            Lanes.ClientSession.instance.OnMessage -= OnMessage;

            // The parsed clan is kept so a repeat request for the same id can be shown without a
            // reload.
            this.clan = new Clan();
            this.clan.ParseFromMessage(m);

            showClan(clan);

            Debug.Log("Loaded Clan name: " + clan.info.name +
            " Clan desc: " + clan.info.desc +
            " clan admin: " + clan.admin);
        }
        else if (m.Type == "ClanLoadCancel")
        {
            Lanes.ClientSession.instance.OnMessage -= OnMessage;
            Debug.LogWarning("ShowFriendsClan.OnMessage : " + m.Type + ", currentLoadedClan=" + currentLoadedClan);
            DynamicPanelsController.Instance.panelFriendClan.SetActive(false);
            DynamicPanelsController.Instance.hideLoading();
            // Clearing the id makes the next request for any clan, including this one, send a new
            // load.
            currentLoadedClan = string.Empty;
        }
    }

    private void showClan(Clan clan)
    {
        DynamicPanelsController.Instance.showClanProfile(clan);
    }
}
