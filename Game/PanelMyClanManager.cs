/*
 * On enable, hides the chat, no-chat and label containers and shows the members container. It then
 * waits frame by frame until the session is connected, the profile exists and the clan data has
 * loaded. After that it shows the chat container when the clan has more than one member, or the
 * no-chat container otherwise, and passes the clan to the members panel.
 */
using UnityEngine;
using System.Collections;
using Lanes;
using ServiceMessages;

public class PanelMyClanManager : MonoBehaviour
{
    public UIScrollView scroll;
    public UIGrid grid;
    public GameObject containerChat;
    public GameObject containerNoChat;
    public GameObject containerClanMembers;
    public GameObject labelContainerNoChat;
    public GameObject labelContainerChat;

    void OnEnable()
    {
        if (containerNoChat)
        {
            containerNoChat.SetActive(false);
        }

        if (containerChat)
        {
            containerChat.SetActive(false);
        }

        if (containerClanMembers)
        {
            containerClanMembers.SetActive(true);
        }

        if (labelContainerNoChat)
        {
            labelContainerNoChat.SetActive(false);
        }

        if (labelContainerChat)
        {
            labelContainerChat.SetActive(false);
        }

        StartCoroutine(init());
    }

    IEnumerator init()
    {
        // Polls once per frame. Unity stops the coroutine if the object is deactivated before the
        // data is ready, and the next enable starts a new one.
        while (!ClientSession.IsConnected ||
            PlayerProfile.Instance.data == null ||
            !ClanManager.Instance.clan_loaded)
        {
            yield return null;
        }

        Clan clan = ClanManager.Instance.clan;

        if (containerChat && clan.members.Count > 1)
        {
            containerChat.SetActive(true);

            if (labelContainerChat)
            {
                labelContainerChat.SetActive(true);
            }
        }
        else
        {
            // Logs when the clan qualifies for chat but no chat container is assigned; the no-chat
            // container is shown instead.
            if (!containerChat && clan.members.Count > 1)
            {
                Debug.Log("clan has members, but containerChat is null");
            }

            if (containerNoChat)
            {
                containerNoChat.SetActive(true);

                if (labelContainerNoChat)
                {
                    labelContainerNoChat.SetActive(true);
                }
            }
        }

        if (containerClanMembers)
        {
            // The members container must carry a PanelClanMembers component.
            containerClanMembers.GetComponent<PanelClanMembers>().init(clan);
        }

        if (grid != null)
        {
            grid.repositionNow = true;
        }
    }
}
