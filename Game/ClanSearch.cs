/*
 * Lets the player search clans by name and lists the results through a GridSearchSuggest.
 * searchClan sends a ClanSearch request with the typed name, and OnMessage fills the grid when a
 * reply of that type arrives. Both listeners exist only while the object is enabled, and joining a
 * clan hides the search panel.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;

public class ClanSearch : MonoBehaviour {

    public UILabel clan_name;
    public UIButton search_button;
    public GridSearchSuggest grid;

    void OnEnable()
    {
        // Subscribed on every enable and removed on disable, so replies that arrive while the
        // panel is hidden are ignored.
        ClientSession.instance.OnMessage += OnMessage;
        Messenger.AddListener(MessengerEventsEnum.CLAN_JOINED, ClanJoined);
    }

    void OnDisable()
    {
        ClientSession.instance.OnMessage -= OnMessage;
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_JOINED, ClanJoined);
    }

    void ClanJoined()
    {
        gameObject.SetActive(false);
    }

    void OnMessage(Message m)
    {
        // The session delivers every message type here, so anything other than a ClanSearch reply
        // is ignored.
        if (m.Type == "ClanSearch")
        {
            Debug.Log("searched clans receieved....");
            ClanInfoList list_clans = new ClanInfoList();
            list_clans.ParseFromMessage(m);
            grid.init(list_clans);
        }
    }

    public void nameChanged()
    {
        // Keeps the search button in step with the input, disabled while the name is empty.
        search_button.isEnabled = !string.IsNullOrEmpty(clan_name.text);
    }

    public void searchClan()
    {
        // Repeats the empty check, so an empty name never sends a request even if the button is
        // triggered.
        if (!string.IsNullOrEmpty(clan_name.text))
        {
            Debug.Log("**** you are searching for the clan name " + clan_name.text);

            ClientSession.instance.Send("ClanSearch", clan_name.text);
        }
    }

}
