/*
 * Drives a slide-out tournament chat drawer. Opening and closing swap the toggle icons, enable or
 * disable the Android back button and the PanelStack, play the OPEN_CHAT or CLOSE_CHAT tween
 * group, and set the chat's visibility. The IsContainerOpen setter keeps the drawer knob threshold
 * and the "hide when open" notifications in step with the open state. Each enable resets the panel
 * to closed and reactivates the chat. While enabled, the panel listens for the
 * TOURNAMENT_CHAT_CLOSE message, which calls SetClosed.
 */
using InGame.Utils;
using System.Collections;
using System.Linq;
using UnityEngine;

public class PanelTournamentChat : MonoBehaviour {
    public GameObject tweens;
    public UIInput input;
    public TournamentChatController chat;
    public GameObject buttonOpenClose;
    public GameObject iconOpen;  
    public GameObject iconClose; 
    public UIWidget containerInput;
    const int OPEN_CHAT = 55;
    const int CLOSE_CHAT = 56;
    public DrawerKnob invertDrawerKnowThreshold;
    public bool cleanOnDisable;

    [Lanes.Comment("Hidden when the chat/log panel is open")]
    public TournamentChatNotification[] notificationsToHideWhenOpen;

    [Lanes.Comment("Hidden when the chat panel is selected")]
    public TournamentChatNotification[] notificationsToHideWhenSelected;

	public GameObject[] autoOpenBlockers;

    bool isContainerOpen = false;
    bool isEnabled = false;
	public Transform popupParent;

    /// <summary>
    /// The knob threshold is mirrored only when the state actually changes. With a threshold of
    /// 0.3, opening makes it 0.7 and closing makes it 0.3 again, and a second SetClosed leaves it
    /// alone.
    /// </summary>
    bool IsContainerOpen
    {
        get { return isContainerOpen; }
        set
        {
            if (invertDrawerKnowThreshold && isContainerOpen != value)
            {
                invertDrawerKnowThreshold.threshold = 1.0f - invertDrawerKnowThreshold.threshold;
            }

            
            isContainerOpen = value;
            foreach (TournamentChatNotification notif in notificationsToHideWhenOpen)
            {
                notif.Hidden = isContainerOpen;
            }
        }
    }

    /// <summary>
    /// The chat starts inactive and is switched on by SetChatTab each time the panel is enabled.
    /// </summary>
    void Awake()
    {
        if (chat)
        {
            chat.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The chat is shown only when its tab is selected and the container is open, so selecting the
    /// tab while the drawer is closed leaves it hidden.
    /// </summary>
    public void OnSetChatOpen(bool active)
    {
        foreach (TournamentChatNotification notif in notificationsToHideWhenSelected)
        {
            notif.Hidden = active;
        }

        if (chat)
        {
            chat.Visible = active && isContainerOpen;
        }
    }

    /// <summary>
    /// Hiding the input and resetting the tweens to the start of the open animation makes every
    /// enable begin from a closed drawer.
    /// </summary>
    private void OnEnable() {
        containerInput.alpha = 0.0f;

        PlayTweens.ResetTweens(tweens, OPEN_CHAT);
        IsContainerOpen = false;
        StartCoroutine(SetChatTab());

        isEnabled = true;
        Messenger.AddListener(MessengerEventsEnum.TOURNAMENT_CHAT_CLOSE, SetClosed);
    }

    /// <summary>
    /// The chat is activated first, then its visibility is applied with the container still closed.
    /// This hides the chat and shows the "hide when selected" notifications.
    /// </summary>
    IEnumerator SetChatTab()
    {
        if (chat)
        {
            chat.gameObject.SetActive(true);
        }

        OnSetChatOpen(isContainerOpen);
        yield return null;
    }

    void OnDisable()
    {
        if (chat)
        {
            if (cleanOnDisable)
            {
                chat.Clean();
            }
            chat.gameObject.SetActive(false);
        }

        // The listener is removed only if OnEnable registered it. isEnabled then clears so a
        // repeated disable does nothing.
        if (isEnabled)
        {
            Messenger.RemoveListener(MessengerEventsEnum.TOURNAMENT_CHAT_CLOSE, SetClosed);
        }
        isEnabled = false;
    }


    /// <summary>
    /// Shows the chat and hides every child under popupParent so no popup stays above the open
    /// drawer.
    /// </summary>
    public void SetOpen()
    {
        IsContainerOpen = true;
        buttonOpenClose.GetComponent<ButtonBackAndroid>().enabled = true;
        GetComponent<PanelStack>().enabled = true;

        iconOpen.gameObject.SetActive(false);
        iconClose.gameObject.SetActive(true);
        
        if (chat)
        {
            chat.Visible = true;
        }

		if(popupParent) {
			foreach(var child in popupParent.Children()) {
				child.gameObject.SetActive(false);
			}
		}
    }

    public void SetClosed()
    {
        IsContainerOpen = false;
        buttonOpenClose.GetComponent<ButtonBackAndroid>().enabled = false;
        GetComponent<PanelStack>().enabled = false;

        iconOpen.gameObject.SetActive(true);
        iconClose.gameObject.SetActive(false);

        if (chat)
        {
            chat.Visible = false;
        }
    }

    /// <summary>
    /// Despite its name, this toggles: it closes the drawer when it is already open.
    /// </summary>
    public void openContainerChat()
    {
        if (!IsContainerOpen)
        {
            PlayTweens.ResetAndPlay(tweens, OPEN_CHAT);
            SetOpen();
        }
        else
        {
            PlayTweens.ResetAndPlay(tweens, CLOSE_CHAT);
            SetClosed();
        }
    }

    /// <summary>
    /// Unlike the toggle, this does nothing when the drawer is already closed.
    /// </summary>
    public void CloseContainerChat()
    {
        if (IsContainerOpen)
        {
            PlayTweens.ResetAndPlay(tweens, CLOSE_CHAT);
            SetClosed();
        }
    }

    public void openDevicePad()
    {
        input.isSelected = true;
    }

    /// <summary>
    /// Returns early when there are no new chat messages or when any non-null blocker is active in
    /// the hierarchy.
    /// </summary>
    private void OpenChatContainerAutomatically()
    {
		if(TournamentChatNotification.NewChatMsgCount() == 0)
			return;

		if (autoOpenBlockers.Any(a => a && a.activeInHierarchy))
			return;

        openContainerChat();
    }

}
