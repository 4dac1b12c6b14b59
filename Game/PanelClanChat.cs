/*
 * Drives a clan chat drawer that holds a chat tab and an inbox/log tab. It tracks whether the
 * drawer container is open and whether the chat tab is selected, and the chat is Visible only when
 * both are true. The IsContainerOpen setter keeps a drawer knob threshold, notification markers
 * and the inbox's mark-as-read flag in step with the open state. On enable the drawer is closed
 * and the chat tab selected, and after a short wait it opens by itself when new chat messages
 * exist and no blocker object is active. A CLOSE_CLAN_CHAT broadcast closes it from outside.
 */
using UnityEngine;
using System.Collections;
using ServiceMessages;
using Lanes;
using System.Linq;
using InGame.Utils;

public class PanelClanChat : MonoBehaviour
{
    /// <summary>
    /// Tween group ids passed to PlayTweens for the opening and closing animations.
    /// </summary>
    private const int OPEN_CHAT = 55;
    private const int CLOSE_CHAT = 56;

    public GameObject tweens;
    public UIInput input;
    public UIToggle chatButton;
    public UIToggle logButton;
    public ChatController chat;
    public InboxController inbox;
    public GameObject buttonOpenClose; //the button clickeable
    public GameObject iconOpen;
    public GameObject iconClose;
    public UIWidget containerInput; // the container that contains the input and clapp buttons
    public DrawerKnob invertDrawerKnowThreshold; // when more than one panel chat exists in the scene
    public bool cleanOnDisable = false; // if you want to clean the data in the scene for every panelClanChat

    [Lanes.Comment("Hidden when the chat/log panel is open")]
    public ClanNotification[] hideClanNotifications;

    [Lanes.Comment("Hidden when the chat panel is selected")]
    public ClanNotification[] hideChatNotifications;

    public GameObject[] autoOpenBlockers;

    private bool isContainerOpen = false;
    private bool isChatActive = false;
    private bool isEnabled = false;

    bool IsContainerOpen
    {
        get
        {
            return isContainerOpen;
        }
        set
        {
            // The threshold is flipped only when the state actually changes, so setting the same
            // value twice does not undo the inversion; e.g. 0.3 becomes 0.7 on open and 0.3 again
            // on close.
            if (invertDrawerKnowThreshold != null && isContainerOpen != value)
            {
                invertDrawerKnowThreshold.threshold = 1 - invertDrawerKnowThreshold.threshold;
            }

            isContainerOpen = value;

            foreach (var notif in hideClanNotifications)
            {
                notif.Hidden = isContainerOpen;
            }

            if (inbox != null)
            {
                // While the drawer is open, new inbox items are marked read as they arrive.
                inbox.markAsReadOnNew = isContainerOpen;
            }
        }
    }

    /// <summary>
    /// Both tabs start inactive, and SetChatTab later activates the chat tab when the panel is
    /// enabled.
    /// </summary>
    void Awake()
    {
        if (chat != null)
        {
            chat.gameObject.SetActive(false);
        }

        if (inbox != null)
        {
            inbox.gameObject.SetActive(false);
        }
    }

    public void OnSetChatOpen(bool active)
    {
        isChatActive = active;

        foreach (var notif in hideChatNotifications)
        {
            notif.Hidden = active;
        }

        if (chat != null)
        {
            // Selecting the chat tab alone does not show the chat; the container must also be
            // open.
            chat.Visible = active && isContainerOpen;
        }
    }

    void OnEnable()
    {
        // The input container starts invisible and the open tweens are rewound, so every enable
        // begins from the closed state.
        containerInput.alpha = 0f;

        // reset tweens
        PlayTweens.ResetTweens(this.tweens, OPEN_CHAT);

        IsContainerOpen = false;

        StartCoroutine(SetChatTab());

        isEnabled = true;
        Messenger.AddListener(MessengerEventsEnum.CLOSE_CLAN_CHAT, SetClosed);
    }

    IEnumerator SetChatTab()
    {
        if (chat != null)
        {
            chat.gameObject.SetActive(true);
        }

        if (inbox != null)
        {
            inbox.gameObject.SetActive(false);
            inbox.markAsReadOnNew = false;
        }
        // isContainerOpen is false at this point, so this hides the chat-tab notifications'
        // counterpart state and keeps the chat not visible.
        OnSetChatOpen(isContainerOpen);

        // The toggles are set one frame later. Turning chatButton off and then on again forces it
        // through a value change even when it was already selected.
        yield return null;
        if (chatButton != null)
        {
            logButton.value = true;
            chatButton.value = false;
            chatButton.value = true;
        }

        // The auto-open check runs only after the tab setup above has finished.
        StartCoroutine(OpenChatContainerAutomatically());
    }

    void OnDisable()
    {
        if (chat != null)
        {
            // Only panels flagged with cleanOnDisable wipe their chat and inbox data; others keep
            // it for the next enable.
            if (cleanOnDisable == true)
                chat.Clean();

            chat.gameObject.SetActive(false);
        }

        if (inbox != null)
        {
            if (cleanOnDisable == true)
                inbox.Clean();

            inbox.gameObject.SetActive(false);
            inbox.markAsReadOnNew = false;
        }

        // isEnabled ensures the listener is removed only if OnEnable added it.
        if (isEnabled)
        {
            Messenger.RemoveListener(MessengerEventsEnum.CLOSE_CLAN_CHAT, SetClosed);
        }
        isEnabled = false;
    }

    public void SetOpen()
    {
        IsContainerOpen = true;
        buttonOpenClose.GetComponent<ButtonBackAndroid>().enabled = true;
        GetComponent<PanelStack>().enabled = true;
        iconOpen.gameObject.SetActive(false);
        iconClose.gameObject.SetActive(true);
        // When the drawer opens on the inbox tab, the inbox's current filter is marked read at
        // once.
        if (inbox != null && inbox.gameObject.activeInHierarchy)
        {
            InboxManager.Instance.MarkAsRead(inbox.filter);
        }

        if (chat != null)
        {
            chat.Visible = isChatActive;
        }
    }

    public void SetClosed()
    {
        IsContainerOpen = false;
        buttonOpenClose.GetComponent<ButtonBackAndroid>().enabled = false;
        GetComponent<PanelStack>().enabled = false;
        iconOpen.gameObject.SetActive(true);
        iconClose.gameObject.SetActive(false);

        if (chat != null)
        {
            chat.Visible = false;
        }
    }

    /// <summary>
    /// Toggles the drawer, playing the matching tween group before updating the state.
    /// </summary>
    public void openContainerChat()
    {
        if (!IsContainerOpen)
        {
            PlayTweens.ResetAndPlay(this.tweens, OPEN_CHAT);
            SetOpen();
        }
        else
        {
            PlayTweens.ResetAndPlay(this.tweens, CLOSE_CHAT);
            SetClosed();
        }
    }

    /// <summary>
    /// Unlike openContainerChat, this never opens the drawer; it does nothing if the drawer is
    /// already closed.
    /// </summary>
    public void CloseContainerChat()
    {
        if (IsContainerOpen)
        {
            PlayTweens.ResetAndPlay(this.tweens, CLOSE_CHAT);
            SetClosed();
        }
    }

    public void openDevicePad()
    {
        input.isSelected = true;
    }

    /// <summary>
    /// The 0.1 s wait comes after the one-frame wait in SetChatTab, so other panels have a moment
    /// to become active before the blockers are checked.
    /// </summary>
    IEnumerator OpenChatContainerAutomatically()
    {
        yield return new WaitForSeconds(0.1f);

        if (ClanNotification.NewChatMsgCount() != 0)
        {
            // Null entries in autoOpenBlockers are ignored; any active one keeps the drawer
            // closed.
            if (!autoOpenBlockers.Any(a =>
                a != null && a.activeInHierarchy))
            {
                openContainerChat();
            }
        }
    }
}
