/*
 * Coordinates the header, members and chat panels for the player's own clan. Each enable waits for
 * the connection, the profile and the loaded clan data. It then initialises the header and members
 * panels if that has not yet been done, and shows all three panels. A CLAN_DATA_LOADED event
 * clears the initialised flag and, if the panel is enabled, runs the set-up again at once.
 */
using Lanes;
using System.Collections;
using UnityEngine;

public class PanelMyClanManager2 : MonoBehaviour
{
    public SlotHeaderClanInfo panelHeaderClan;
    public PanelClanChat panelChat;
    public PanelClanMembers panelClanMembers;

    private bool isInitialized = false;
    private bool isStarted = false;
    private bool isEnabled = false;

    void Awake()
    {
        isInitialized = false;
        if (panelChat)
        {
            // prevent early awake on chat inited before this panel init and review reset states
            panelChat.gameObject.SetActive(false);
        }

        // The listener is added in Awake, and this flag lets OnDestroy remove it.
        isStarted = true;
        Messenger.AddListener(MessengerEventsEnum.CLAN_DATA_LOADED, refreshPanels);
    }

    void OnEnable()
    {
        isEnabled = true;
        StartCoroutine(init());
    }

    void OnDisable()
    {
        isEnabled = false;
        if (panelChat)
        {
            // Hiding chat here means chat is next shown only by initPanels, once the data wait has
            // finished.
            panelChat.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (isStarted)
        {
            Messenger.RemoveListener(MessengerEventsEnum.CLAN_DATA_LOADED, refreshPanels);
        }
    }

    /// <summary>
    /// Polls once per frame until connection, profile and clan data are all available.
    /// </summary>
    IEnumerator init()
    {
        while (!ClientSession.IsConnected ||
            PlayerProfile.Instance.data == null ||
            !ClanManager.Instance.clan_loaded)
        {
            yield return null;
        }

        initPanels();
    }

    void initPanels()
    { 
        ServiceMessages.Clan clan = ClanManager.Instance.clan;

        // The header and members panels are initialised once per data load; the chat panel is only
        // activated.
        if (!isInitialized)
        {
            if (panelHeaderClan)
            {
                panelHeaderClan.init(clan);
            }

            if (panelClanMembers)
            {
                panelClanMembers.init(clan);
            }

            isInitialized = true;
        }

        if (panelHeaderClan)
        {
            panelHeaderClan.gameObject.SetActive(true);
        }

        if (panelClanMembers)
        {
            panelClanMembers.gameObject.SetActive(true);
        }

        if (panelChat)
        {
            panelChat.gameObject.SetActive(true);
        }
    }

    private void refreshPanels()
    {
        // When the panel is disabled, the cleared flag makes the next enable re-initialise the
        // panels.
        isInitialized = false;
        if (isEnabled)
        {
            initPanels();
        }
    }
}
