/*
 * Renders one chat row. Setup chooses the player's or others' bubble, fills name, avatar, role,
 * text and relative time from the message and clan, and shows an unread marker for messages newer
 * than the last chat check. Each frame Update refreshes the times and checks visibility. The first
 * time the row is inside the panel, not pending, and its controller is visible, it marks the
 * message read in ClanChatManager and plays the marker's hide tweens.
 */
using System;
using UnityEngine;
using Lanes;
using InGame.Utils;
using Common;
using GameObject = UnityEngine.GameObject;
using System.Linq;
using ServiceMessages;

public class ChatMessageController : MonoBehaviour
{
	public ChatMessage msg { get; private set; }
	TweenAlpha pendingTween;
	public GameObject playerBubble;
	public GameObject othersBubble;
	public UILabel[] usernames;
	public PlayerAvatarDisplay[] avatars;
	public UILabel[] credentials;
	public UILabel[] texts;
	public UILabel[] timestamps;
	[Comment("Display on deleted users. Can be a TID")]
	public string deletedUserName = "---";
	public GameObject unread_notification;
	public int unreadHideTweenGroup = 87;

	ChatController controller;
	internal UIWidget widget;
	bool awoken = false;

	/// <summary>
	/// Visible can call this before Unity does; the flag keeps the widget lookup to one run.
	/// </summary>
	void Awake()
	{
		if (awoken) return;
		awoken = true;
		this.widget = this.GetComponent<UIWidget>() ?? this.GetComponentInChildren<UIWidget>(includeInactive: true);
	}

	static readonly string TID_NOW = "TID_GEN_CLAN_CHAT_STAMP_NOW";
	static readonly string TID_MINUTES = "TID_GEN_CLAN_CHAT_STAMP_MINUTES";
	static readonly string TID_HOURS = "TID_GEN_CLAN_CHAT_STAMP_HOURS";
	static readonly string TID_DAYS = "TID_GEN_CLAN_CHAT_STAMP_DAYS";
	static readonly string TID_LONG = "TID_GEN_CLAN_CHAT_STAMP_LONG";

	/// <summary>
	/// Names, avatars and roles are set only when a clan is given. A name falls back from the clan
	/// member to the message's username, then to deletedUserName, localized when it is a TID;
	/// non-members get role 0.
	/// </summary>
	public void Setup(ServiceMessages.ChatMessage msg, ChatController controller, Clan clan = null)
	{
		this.msg = msg;
		this.controller = controller;
		bool isPlayerMsg = PlayerProfile.Instance.data.pub.id == msg.userId;
		this.playerBubble.SetActive(isPlayerMsg);
		this.othersBubble.SetActive(!isPlayerMsg);
		if (clan != null)
		{
			var user = clan.members.FirstOrDefault(u => u.id == msg.userId);
			foreach (var item in this.usernames.WhereActive())
			{
				item.text = (user != null) ? user.username : !string.IsNullOrEmpty(msg.username) ? msg.username :
				!deletedUserName.StartsWith("TID") ? deletedUserName : LocUtils.Localize(deletedUserName);
			}
			foreach (var item in this.avatars.WhereActive())
			{
				item.SetAvatarName(user != null ? user.avatar : string.Empty, false);
			}
			foreach (var item in this.credentials.WhereActive())
			{
				item.text = PlayerClanDisplayer.GetLocalizedRole((user != null) ? Model.Clans.CredentialsOf(clan, msg.userId) : 0);
			}
		}
		foreach (var item in this.texts.WhereActive())
		{
			item.text = msg.text;
		}
		foreach (var item in this.timestamps.WhereActive())
		{
			item.text = TimestampText(msg);
		}
		if (this.unread_notification)
		{
			if (Common.StringDate.DateTime(msg.timestamp) > PlayerProfile.Instance.data.last_chat_check)
			{
				this.unread_notification.SetActive(value: true);
				PlayTweens.ResetTweens(this.unread_notification, this.unreadHideTweenGroup);
			}
			else
			{
				this.unread_notification.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Picks the coarsest unit under its limit. Example: 90 minutes is over 60 minutes but under 24
	/// hours, so the hours text with Hours = 1; 45 minutes gives the minutes text with 45; over 7
	/// days gives the long text.
	/// </summary>
	static string TimestampText(ChatMessage msg)
	{
		TimeSpan timeSpan = CurrentServerTime.Instance.now() - Common.StringDate.DateTime(msg.timestamp);
		return (timeSpan.TotalSeconds <= 60.0) ? LocUtils.Localize(TID_NOW) : ((timeSpan.TotalMinutes <= 60.0) ? LocUtils.Localize(TID_MINUTES, timeSpan.Minutes.ToString()) : ((timeSpan.TotalHours <= 24.0) ? LocUtils.Localize(TID_HOURS, timeSpan.Hours.ToString()) : ((timeSpan.TotalDays <= 7.0) ? LocUtils.Localize(TID_DAYS, timeSpan.Days.ToString()) : LocUtils.Localize(TID_LONG))));
	}

	public void DisableUnreadNotification()
	{
		this.unread_notification.SetActive(value: false);
	}

	public bool IsPending { get; private set; }
	/// <summary>
	/// Reuses an existing tween or adds one, set from 0.7 to 1 over 0.5 s. It is left disabled at
	/// its start until SetPendingConfirmed plays it.
	/// </summary>
	public void SetPending()
	{
		var tw = pendingTween ?? this.gameObject.AddComponent<TweenAlpha>();
		if (tw)
		{
			tw.from = 0.7f;
			tw.to = 1.0f;
			tw.duration = 0.5f;
			this.pendingTween = tw;
			this.pendingTween.enabled = false;
			this.pendingTween.ResetToBeginning();
		}
		IsPending = true;
	}

	public void SetPendingConfirmed()
	{
		if (this.pendingTween)
		{
			this.pendingTween.PlayForward();
		}
		IsPending = false;
	}

	void Update()
	{
		if (this.msg != null)
		{
			foreach (var item in this.timestamps.WhereActive())
			{
				item.text = TimestampText(this.msg);
			}
			CheckVisibility();
		}
	}

	bool read = false;
	/// <summary>
	/// Once read, a row stays read. Marking needs the row inside the panel, not pending, and the
	/// controller reporting visible.
	/// </summary>
	public void CheckVisibility()
	{
		bool wasReallyDisplayed = this.Visible && !IsPending;
		if (!read)
		{
			if (wasReallyDisplayed && this.controller && this.controller.Visible)
			{
				OnBecameVisible();
			}
		}
	}

	/// <summary>
	/// Reports this message's time to ClanChatManager.MarkAsRead and plays the marker's hide tweens
	/// if it is showing.
	/// </summary>
	void OnBecameVisible()
	{
		read = true;
		if (msg != null)
		{
			ClanChatManager.Instance.MarkAsRead(Common.StringDate.DateTime(msg.timestamp));
		}
		if (this.unread_notification && this.unread_notification.activeInHierarchy)
		{
			PlayTweens.ResetAndPlay(this.unread_notification, this.unreadHideTweenGroup);
		}
	}

	/// <summary>
	/// Runs Awake first if needed, so widget is assigned before the panel test.
	/// </summary>
	internal bool Visible
	{
		get
		{
			if (!awoken) Awake();
			return this.controller != null && this.controller.Panel.IsVisible(widget);
		}
	}
}
