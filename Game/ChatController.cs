/*
 * Keeps a UITable of chat rows in step with ClanChatManager's message list and with live messenger
 * events. On enable it registers for new, deleted, reload and clan-change events and starts
 * FillMessages. FillMessages waits for the manager's data and holds its Locked flag while it
 * destroys rows whose message left the inbox and adds rows for messages that lack one. It then
 * repositions, scrolls to unseen messages and marks the list filled. Sent text shows at once as a
 * pending row, confirmed when the same text comes back from the same user. Row visibility checks
 * run only once both the filled and visible flags are set.
 */
using System;
using Lanes;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InGame.Utils;
using Common;
using GameObject = UnityEngine.GameObject;

public class ChatController : MonoBehaviour
{
	/// <summary>
	/// Time limit of 33 ms handed to CreateOverManyFrames, which spreads row creation across
	/// frames.
	/// </summary>
	static readonly TimeSpan ELAPSED_THRESHOLD = TimeSpan.FromMilliseconds(33);

	public GameObject messagePrefab;
	public GameObject empty;
	public UITable table;
	internal static CompareChatMessage comparer = new CompareChatMessage();
	public bool cleanOnDisable;
	bool filled = false;
	/// <summary>
	/// The setter runs the row visibility pass only on a false-to-true change while already
	/// visible, so repeated sets do not recheck every row.
	/// </summary>
	bool Filled
	{
		get
		{
			return this.filled;
		}
		set
		{
			if (!this.filled)
			{
				if (value && this.visible)
				{
					this.OnBecameVisible();
				}
			}
			this.filled = value;
		}
	}

	bool visible = false;
	/// <summary>
	/// Reads true only when both flags are set, and mirrors Filled by checking rows when it turns
	/// on after the list is filled.
	/// </summary>
	public bool Visible
	{
		get
		{
			return this.visible && this.Filled;
		}
		set
		{
			if (!this.visible)
			{
				if (value && this.filled)
				{
					this.OnBecameVisible();
				}
			}
			this.visible = value;
		}
	}
	public UIInput input;
	ForceScroll forceScroll;
	UnityEngine.Camera mCameraUI;
	bool filling = false;
	/// <summary>
	/// Null when there is no scroll view yet.
	/// </summary>
	public UIPanel Panel
	{
		get
		{
			if (this.forceScroll == null || this.forceScroll.scroll == null)
			{
				return null;
			}
			return this.forceScroll.scroll.panel;
		}
	}
	/// <summary>
	/// Cached lookup of the camera drawing the "Ui menus" layer; Unity's bool test on the field
	/// repeats the search if the camera was destroyed.
	/// </summary>
	UnityEngine.Camera cameraUI
	{
		get
		{
			UnityEngine.Camera result;
			if (this.mCameraUI)
			{
				result = this.mCameraUI;
			}
			else
			{
				result = (this.mCameraUI = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus")));
			}
			return result;
		}
	}
	void Awake()
	{
		this.PrepareTable();
		this.forceScroll = NGUITools.AddMissingComponent<ForceScroll>(base.gameObject);
	}

	void OnEnable()
	{
		this.Load();
		Messenger<ServiceMessages.ChatMessage>.AddListener(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE, new System.Action<ServiceMessages.ChatMessage>(this.AddMessage));
		Messenger<ServiceMessages.ChatMessage>.AddListener(MessengerEventsEnum.CLAN_CHAT_DELETE_MESSAGE, new System.Action<ServiceMessages.ChatMessage>(this.DeleteMessage));
		Messenger.AddListener(MessengerEventsEnum.CLAN_CHANGED, new System.Action(this.Clean));
		Messenger.AddListener(MessengerEventsEnum.CHAT_RELOAD, new System.Action(this.Load));
	}

	/// <summary>
	/// Releases the manager lock taken by FillMessages so it is not left set when the component is
	/// disabled mid-fill.
	/// </summary>
	void OnDisable()
	{
		if (this.filling)
		{
			ClanChatManager.Instance.Locked = false;
			this.filling = false;
		}
		if (this.cleanOnDisable)
		{
			this.PrepareTable();
		}
		// New delegates to the same method and target compare equal, so these removals match the
		// ones added in OnEnable.
		Messenger<ServiceMessages.ChatMessage>.RemoveListener(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE, new System.Action<ServiceMessages.ChatMessage>(this.AddMessage));
		Messenger<ServiceMessages.ChatMessage>.RemoveListener(MessengerEventsEnum.CLAN_CHAT_DELETE_MESSAGE, new System.Action<ServiceMessages.ChatMessage>(this.DeleteMessage));
		Messenger.RemoveListener(MessengerEventsEnum.CHAT_RELOAD, new System.Action(this.Load));
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHANGED, new System.Action(this.Clean));
	}

	/// <summary>
	/// Destroys every row whose message equals msg; Destroy takes effect at frame end, so
	/// childCount stays stable during the loop.
	/// </summary>
	void DeleteMessage(ServiceMessages.ChatMessage msg)
	{
		bool repo = false;
		if (this.table != null)
		{
			for (int i = 0; i < this.table.transform.childCount; i++)
			{
				ChatMessageController controller = this.table.transform.GetChild(i).GetComponent<ChatMessageController>();
				if (controller && controller.msg.Equals(msg))
				{
					repo = true;
					UnityEngine.Object.Destroy(controller.gameObject);
				}
			}
		}
		if (repo)
		{
			base.StartCoroutine(this.RepositionOnDelete());
		}
	}

	IEnumerator RepositionOnDelete()
	{
		// After the one-frame reposition, rows may have moved into view, so visibility is
		// rechecked.
		yield return base.StartCoroutine(this.Reposition());
		this.OnBecameVisible();
		yield break;
	}

	void Load()
	{
		base.StartCoroutine(this.FillMessages());
	}

	public void Clean()
	{
		this.PrepareTable();
	}

	/// <summary>
	/// Destroys stale rows and adds missing ones, so reloading keeps existing rows instead of
	/// rebuilding the table.
	/// </summary>
	public IEnumerator FillMessages()
	{
		// wait for clanchatmanager to have file the data structure
		while (!ClanChatManager.Instance || ClanChatManager.Instance.Messages == null)
		{
			yield return null;
		}
		var inbox = ClanChatManager.Instance.Messages.msgs;
		// Lazy query, so each enumeration below reads the table's current children again.
		var displayed = Enumerable.Range(0, this.table.transform.childCount)
			.Select(i => this.table.transform.GetChild(i).GetComponent<ChatMessageController>())
			.Where(slot => slot != null && slot.msg != null);
		// Held for the whole fill and cleared after it, or in OnDisable if the fill is cut short.
		ClanChatManager.Instance.Locked = true;
		this.filling = true;
		// Arguments: an action that destroys rows whose message is no longer in the inbox, the
		// inbox messages that still have no row, a creator for each, and a reposition callback.
		yield return StartCoroutine(UnityUtils.CreateOverManyFrames(
			() =>
			{
				bool cond(ChatMessageController slot) => !inbox.Contains(slot.msg, comparer);
				foreach (ChatMessageController ctrl in displayed.Where(cond))
				{
					GameObject.Destroy(ctrl.gameObject);
				}
			}, () => inbox.Where(msg => !displayed.Select(slot => slot.msg).Contains(msg, comparer)),
			(msg) => { this.CreateMessage(msg); },
			(n) => { this.table.Reposition(); },
			(n) => { },
			ELAPSED_THRESHOLD));
		this.filling = false;
		ClanChatManager.Instance.Locked = false;
		if (this.empty)
		{
			// The placeholder shows only when the table ends with no rows.
			this.empty.SetActive(this.table != null && this.table.transform.childCount == 0);
		}
		yield return StartCoroutine(this.Reposition());

		//Scroll down to the last messages
		this.ScrollToNewMessages();
		yield return null;  // wait a frame for the UIPanel to update itself
		// Turning Filled on runs the row visibility pass if the controller is already visible.
		this.Filled = true;
		yield break;
	}

	/// <summary>
	/// The loop body runs once (i = 1 only), so this waits one frame for added or destroyed
	/// children to settle before table.Reposition.
	/// </summary>
	IEnumerator Reposition(bool newMessage = false)
	{
		if (this.table)
		{
			for (int i = 1; i < 2; ++i)
			{
				yield return null;
			}
			this.table.Reposition();
		}
	}

	[Comment("Not 100% precise. <0 => always")]
	public int nMessagesToForceScroll = 3;
	/// <summary>
	/// With few rows or a negative setting it always scrolls. Otherwise it scrolls only when the
	/// space left below the view is under nMessagesToForceScroll rows. Example: bounds height 1000,
	/// amountY 0.9, row height 50 gives 1000 × 0.1 − 50 = 50, under 3 × 50 = 150, so it scrolls.
	/// </summary>
	void ScrollOnNewMessage()
	{
		if (this.forceScroll.scroll && this.messagePrefab)
		{
			if (this.nMessagesToForceScroll < 0 || this.table.transform.childCount <= this.nMessagesToForceScroll)
			{
				this.forceScroll.Scroll(true);
			}
			else
			{
				var comp = this.messagePrefab.GetComponent<UIWidget>();
				if (comp)
				{
					float amountX, amountY;
					UnityUtils.GetDragAmount(this.forceScroll.scroll, out amountX, out amountY);
					float sizeY = 2 * comp.CalculateBounds().extents.y;
					float availableY = 2 * this.forceScroll.scroll.bounds.extents.y * (1 - amountY) - sizeY;
					if (availableY < sizeY * this.nMessagesToForceScroll)
					{
						this.forceScroll.Scroll();
					}
				}
			}
		}
	}

	/// <summary>
	/// Instantiates the prefab under the table, makes sure it carries a ChatMessageController and
	/// fills it with the message and the current clan.
	/// </summary>
	ChatMessageController CreateMessage(ServiceMessages.ChatMessage msg)
	{
		var msgCtrl = NGUITools.AddMissingComponent<ChatMessageController>(
						NGUITools.AddChild(this.table.gameObject, this.messagePrefab));
		msgCtrl.Setup(msg, this, ClanManager.Instance.clan);
		return msgCtrl;
	}

	/// <summary>
	/// For the player's own messages, the first pending row with the same text is confirmed instead
	/// of adding a duplicate. Two pending rows with equal text are matched in send order. Any other
	/// message gets a new row.
	/// </summary>
	public void AddMessage(ServiceMessages.ChatMessage msg)
	{
		bool repo = false;
		ChatMessageController newMsg = null;
		if (msg.userId == PlayerProfile.Instance.data.pub.id)
		{
			for (int i = 0; i < pendingMsgs.Count; i++)
			{
				var item = this.pendingMsgs[i];
				if (msg.text == item.msg.text)
				{
					newMsg = item;
					item.SetPendingConfirmed();
					repo = true;
					this.pendingMsgs.RemoveAt(i);
					break;
				}
			}
		}
		if (!repo)
		{
			newMsg = this.CreateMessage(msg);
			base.StartCoroutine(this.RepositionOnNewMessage());
		}

		if (newMsg) newMsg.CheckVisibility();
	}

	/// <summary>
	/// Waits for the reposition plus one more frame for layout, then auto-scrolls only while the
	/// controller counts as visible.
	/// </summary>
	IEnumerator RepositionOnNewMessage()
	{
		yield return StartCoroutine(Reposition(newMessage: true));
		yield return null;
		if (this.Visible)
		{
			this.ScrollOnNewMessage();
		}
	}
	/// <summary>
	/// Destroys every row and installs the date sort, so later Reposition calls keep rows ordered
	/// by timestamp.
	/// </summary>
	void PrepareTable()
	{
		NGUITools.DestroyChildren(this.table.transform);
		this.table.sorting = UITable.Sorting.Custom;
		this.table.onCustomSort = this.SortByDate;
		this.table.Reposition();
	}
	/// <summary>
	/// Children without a ChatMessageController sort after message rows; message rows sort by
	/// ascending timestamp, oldest first.
	/// </summary>
	int SortByDate(Transform tx, Transform ty)
	{
		ChatMessageController component = tx.GetComponent<ChatMessageController>();
		ChatMessageController component2 = ty.GetComponent<ChatMessageController>();
		if (component == null && component2 == null)
		{
			return 0;
		}
		if (component == null)
		{
			return 1;
		}
		if (component2 == null)
		{
			return -1;
		}
		DateTime d = Common.StringDate.DateTime(component.msg.timestamp);
		DateTime d2 = Common.StringDate.DateTime(component2.msg.timestamp);
		return d.CompareTo(d2);
	}

	/// <summary>
	/// Sends only when the input has something besides spaces, newlines and tabs. The input is then
	/// reset to clearOnEnter, localized when it starts with "TID".
	/// </summary>
	public void Speak()
	{
		if (this.input != null && !string.IsNullOrEmpty(TextUtils.RemoveChars(this.input.value, new char[]{' ', '\n', '\r', '\t'})))
		{
			this.SendChat(this.input.displayValue);
			this.input.value = (!this.clearOnEnter.StartsWith("TID")) ? this.clearOnEnter : LocUtils.Localize(this.clearOnEnter);
			TrackChatUsage();
		}
	}

	[Comment("What to clear the input with when sending a message. Can be a TID.")]
	public string clearOnEnter = string.Empty;

	public float newMessageOffset = 100;
	List<ChatMessageController> pendingMsgs = new List<ChatMessageController>();
	/// <summary>
	/// The row is built locally with a UTC timestamp and marked pending. It stays in pendingMsgs
	/// until AddMessage sees the server's copy with the same text, then the text goes out as
	/// "ClanChatSpeak".
	/// </summary>
	public void SendChat(string text)
	{
		ServiceMessages.ChatMessage m = new ServiceMessages.ChatMessage();
		m.userId = PlayerProfile.Instance.data.pub.id;
		m.text = text;
		m.type = Model.Clans.ChatMessageType.PlainText;
		m.timestamp = Common.StringDate.String(DateTime.UtcNow);
		var newMessage = CreateMessage(m);
		newMessage.SetPending();
		this.pendingMsgs.Add(newMessage);
		base.StartCoroutine(this.RepositionOnNewMessage());
		Lanes.ClientSession.instance.Send("ClanChatSpeak", new object[] { text });
	}

	/// <summary>
	/// Tracking session count last reported; TrackChatUsage sends its events only when this differs
	/// from the current count.
	/// </summary>
	private int sessionId;

	void OnBecameVisible()
	{
		foreach (var ctrl in this.table.transform.Children().Select(t => t.GetComponent<ChatMessageController>()).Where(o => o))
		{
			ctrl.CheckVisibility();
		}
	}

	/// <summary>
	/// Picks, via FirstInOrder on the timestamp, a row newer than the player's last chat check and
	/// scrolls so it sits newMessageOffset below the view top. Without such a row it falls back to
	/// a plain Scroll.
	/// </summary>
	public void ScrollToNewMessages()
	{
		if (this.forceScroll && this.forceScroll.scroll)
		{
			var first = this.table.transform.Children()
				.Select(t => t.GetComponent<ChatMessageController>())
				.Where(o => o)
				.Select(m => new KeyValuePair<DateTime, ChatMessageController>(Common.StringDate.DateTime(m.msg.timestamp), m))
				.Where(kv => kv.Key > PlayerProfile.Instance.data.last_chat_check)
				.FirstInOrder(kv => kv.Key, kv => kv.Value);
			if (first)
			{
				var scContainer = this.forceScroll.scroll;//scroll container
				var bounds = scContainer.bounds;
				float scaleY, tableY, scrollContainWidth, msgBorder, newMessageTargetPos;
				scaleY = scContainer.transform.lossyScale.y;
				tableY = scContainer.transform.position.y;
				// World-space y of the top of the scroll bounds.
				tableY = tableY + bounds.max.y * scaleY;
				scrollContainWidth = bounds.size.y * scaleY;
				msgBorder = this.forceScroll.scroll.panel.baseClipRegion.w * scaleY;//clip region.W is the y size of the scroll container
				// Distance from the top to the row, less the offset, over the scrollable range
				// (content height minus clip height). Example at scale 1: top 500, row at −300,
				// offset 100, content 2000, clip 600 gives (800 − 100) / 1400 = 0.5, clamped to
				// 0..1 below.
				newMessageTargetPos = ((tableY - first.transform.position.y) - this.newMessageOffset * scaleY) / (scrollContainWidth - msgBorder);
				Debug.LogFormat("First unseen: {0} @ {1}", first.msg.text, newMessageTargetPos);
				float amountX, amountY;
				UnityUtils.GetDragAmount(scContainer, out amountX, out amountY);
				UnityUtils.SetDragAmount(scContainer, amountX, Mathf.Clamp01(newMessageTargetPos));
			}
			else
			{
				this.forceScroll.Scroll();
			}
		}
	}


	private void TrackChatUsage()
	{
		if (sessionId != TrackingClient.instance.SessionCount)
		{
			sessionId = TrackingClient.instance.SessionCount;
			TrackingClient.trackCustomEvent("clan_chat", Tracking.Parameters(
				"clan_id", PlayerProfile.Instance.data.pub.clan.id,
				"current_members", ClanManager.Instance.clan.members.Count.ToString()
			));

			TrackingClient.trackEvent("clanChat", Tracking.Params(
				"clanID", PlayerProfile.Instance.data.pub.clan.id,
				"currentMembers", ClanManager.Instance.clan.members.Count
			));
		}
	}

	/// <summary>
	/// Defers to the message's own Equals and GetHashCode; used with LINQ Contains when comparing
	/// the inbox with displayed rows.
	/// </summary>
	internal class CompareChatMessage : IEqualityComparer<ServiceMessages.ChatMessage>
	{
		public bool Equals(ServiceMessages.ChatMessage a, ServiceMessages.ChatMessage b)
		{
			return a.Equals(b);
		}

		public int GetHashCode(ServiceMessages.ChatMessage obj)
		{
			return obj.GetHashCode();
		}
	}
}
