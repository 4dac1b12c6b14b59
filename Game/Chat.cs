/*
 * Renders tournament chat entries and counts unread ones for notification badges. Setup fills a
 * TournamentChatMessageView with one broadcast message and a controller. The view's Update
 * refreshes relative timestamps every frame. Once the entry is visible in the controller's panel
 * and not pending, it reports the message as read to TournamentChatManager, only once.
 * TournamentChatNotification adds new chat messages from other users to the inherited inbox count,
 * and refreshes when a chat-update event arrives.
 */
using System;
using System.Linq;
using Common;
using GameObject = UnityEngine.GameObject;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class TournamentChatMessageView : MonoBehaviour
{
    public ServiceMessages.TournamentChatMessageBroadcast msg { get; private set; }
    private TweenAlpha pendingTween;

    private static readonly string TID_NOW = "TID_GEN_CLAN_CHAT_STAMP_NOW";
    private static readonly string TID_MINUTES = "TID_GEN_CLAN_CHAT_STAMP_MINUTES";
    private static readonly string TID_HOURS = "TID_GEN_CLAN_CHAT_STAMP_HOURS";
    private static readonly string TID_DAYS = "TID_GEN_CLAN_CHAT_STAMP_DAYS";
    private static readonly string TID_LONG = "TID_GEN_CLAN_CHAT_STAMP_LONG";

    public GameObject playerBubble;
    public GameObject othersBubble;
    public UILabel[] usernames;
    public PlayerAvatarDisplay[] avatars;
    public UILabel[] credentials;
    public UILabel[] texts;
    public UILabel[] timestamps;

    public GameObject unread_notification;
    public int unreadHideTweenGroup = 87;

    private TournamentChatController controller;

    [Comment("Display on deleted users. Can be a TID")]
    public string deletedUserName = "---";

    internal UIWidget widget;
    /// <summary>
    /// Lets Visible run Awake early, before Unity does, without repeating the widget lookup later.
    /// </summary>
    private bool awoken = false;

    private void Awake()
    {
        if (awoken) return;
        awoken = true;
        // Falls back to a child widget, inactive ones included, when this object has none.
        widget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(true);
    }

    public void Setup(ServiceMessages.TournamentChatMessageBroadcast msg, TournamentChatController controller)
    {
        this.msg = msg;
        this.controller = controller;

        // Compares the sender id with the local profile id to choose the player's own bubble or
        // the others' bubble.
        var isPlayer = PlayerProfile.Instance.data.pub.id == msg.from_user_id;
        playerBubble.SetActive(isPlayer);
        othersBubble.SetActive(!isPlayer);

        foreach (var username in usernames.WhereActive())
        {
            username.text = msg.from_user_name;
        }

        foreach (var text in texts.WhereActive())
        {
            text.text = msg.chat_message;
        }

        foreach (var stamp in timestamps.WhereActive())
        {
            stamp.text = TimestampText(msg);
        }

        if (unread_notification)
        {
            // A message newer than the last chat check shows the unread marker and rewinds its
            // hide tweens, so OnBecameVisible can play them later.
            if (msg.timestamp.DateTime() > PlayerProfile.Instance.data.last_tournament_chat_check)
            {
                unread_notification.SetActive(true);
                PlayTweens.ResetTweens(unread_notification, unreadHideTweenGroup);
            }
            else
            {
                unread_notification.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Picks the first bucket that fits and passes only that component of the span. For example, 90
    /// minutes has TotalMinutes 90 &gt; 60 and TotalHours 1.5 ≤ 24, so the hours text gets Hours =
    /// 1. Three days and five hours gives the days text with 3, and anything past seven days gets
    /// the fixed long text.
    /// </summary>
    private static string TimestampText(ServiceMessages.TournamentChatMessageBroadcast msg)
    {
        var timespan = CurrentServerTime.Instance.now() - msg.timestamp.DateTime();
        return timespan.TotalSeconds <= 60 ? LocUtils.Localize(TID_NOW) :
            timespan.TotalMinutes <= 60 ? LocUtils.Localize(TID_MINUTES, timespan.Minutes.ToString()) :
            timespan.TotalHours <= 24 ? LocUtils.Localize(TID_HOURS, timespan.Hours.ToString()) :
            timespan.TotalDays <= 7 ? LocUtils.Localize(TID_DAYS, timespan.Days.ToString()) :
            LocUtils.Localize(TID_LONG);
    }

    public void DisableUnreadNotification()
    {
        unread_notification.SetActive(false);
    }

    public bool IsPending { get; private set; }

    /// <summary>
    /// Adds one TweenAlpha on the first call and reuses it afterwards; it is left rewound and
    /// disabled until SetPendingConfirmed plays it toward full alpha. While IsPending is true,
    /// CheckVisibility won't mark the message read.
    /// </summary>
    public void SetPending()
    {
        var tween = this.pendingTween ?? gameObject.AddComponent<TweenAlpha>();
        if (tween)
        {
            tween.from = 0.7f;
            tween.to = 1f;
            tween.duration = 0.5f;
            this.pendingTween = tween;
            pendingTween.enabled = false;
            pendingTween.ResetToBeginning();
        }
        IsPending = true;
    }

    public void SetPendingConfirmed()
    {
        if (pendingTween)
        {
            pendingTween.PlayForward();
        }
        IsPending = false;
    }

    /// <summary>
    /// Timestamps are rebuilt every frame so relative ages stay current while the entry is shown.
    /// </summary>
    void Update()
    {
        if (msg != null)
        {
            foreach (var stamp in timestamps.WhereActive())
            {
                stamp.text = TimestampText(msg);
            }
            CheckVisibility();
        }
    }

    /// <summary>
    /// The read flag stops repeats, so OnBecameVisible runs only once. It also needs this entry's
    /// widget to be visible in the controller's panel and the controller itself to report Visible.
    /// </summary>
    public void CheckVisibility()
    {
        var visible = Visible && !IsPending;
        if (!read)
        {
            if (visible && controller && controller.Visible)
            {
                OnBecameVisible();
            }
        }
    }

    bool read = false;
    /// <summary>
    /// Reports this message's timestamp to the manager as read, and plays the unread marker's hide
    /// tweens if the marker is showing.
    /// </summary>
    void OnBecameVisible()
    {
        read = true;
        if (msg != null)
        {
            TournamentChatManager.Instance.MarkAsRead(msg.timestamp.DateTime());
        }
        if (unread_notification && unread_notification.activeInHierarchy)
        {
            PlayTweens.ResetAndPlay(unread_notification, unreadHideTweenGroup);
        }
    }

    /// <summary>
    /// Runs Awake itself when needed so widget is set before the panel check; returns false without
    /// a controller.
    /// </summary>
    internal bool Visible
    {
        get
        {
            if (!awoken) Awake();
            return controller != null && controller.Panel.IsVisible(widget);
        }
    }
}

/// <summary>
/// Badge that adds the inherited inbox count when filter isn't None and the unread chat count when
/// chat is set.
/// </summary>
public class TournamentChatNotification : InboxNotification {
    public bool chat = false;

    bool isHidden = false;

    public void Reset()
    {
        // Clearing the filter leaves only the chat part of the count.
        filter = InboxManager.MessageType.None;
    }

    /// <summary>
    /// Subscribes to chat updates and refreshes the number at once; OnDisable removes the same
    /// listener.
    /// </summary>
    protected override void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.TOURNAMENT_CHAT_UPDATE, UpdateChatValue);
        UpdateValue();
    }

    void UpdateChatValue()
    {
        if (chat) UpdateValue();
    }

    void UpdateInboxValue()
    {
        if (filter != InboxManager.MessageType.None) UpdateValue();
    }

    protected override void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.TOURNAMENT_CHAT_UPDATE, UpdateChatValue);
    }

    public void UpdateValue()
    {
        SetNumber(GetCount(), Hidden);
    }

    protected override int GetCount()
    {
        var result = 0;
        if (filter != InboxManager.MessageType.None) result += base.GetCount();
        if (chat) result += NewChatMsgCount();
        return result;
    }

    /// <summary>
    /// Counts messages from other users stamped after the profile's last chat check. Returns 0 when
    /// the manager or its message list is missing.
    /// </summary>
    public static int NewChatMsgCount()
    {
        if (TournamentChatManager.Instance && TournamentChatManager.Instance.Messages != null)
        {
            return TournamentChatManager.Instance.Messages.messages.Count(
                msg => msg.from_user_id != PlayerProfile.Instance.data.pub.id &&
                    msg.timestamp.DateTime() > PlayerProfile.Instance.data.last_tournament_chat_check
                );
        }
        return 0;
    }

    /// <summary>
    /// Every set refreshes the number, passing the new hidden flag to SetNumber.
    /// </summary>
    public bool Hidden
    {
        get { return isHidden; }
        set { isHidden = value; UpdateValue(); }
    }

}
