using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

/// <summary>
/// Tournament chat panel: keeps one TournamentChatMessageView row per message of
/// TournamentChatManager under the table, oldest first, and sends what the player types
/// ("Tournament.ChatMessageCreate"). A sent line shows at once as pending and is confirmed when
/// the lobby broadcasts it back.
/// </summary>
public class TournamentChatController : MonoBehaviour
{
	public GameObject messagePrefab;
	public GameObject empty;
	public UITable table;
	public UIScrollView scroll;
	public UIInput input;

	[Comment("What to clear the input with when sending a message. Can be a TID.")]
	public string clearOnEnter = string.Empty;

	List<TournamentChatMessageView> pendingMsgs = new List<TournamentChatMessageView>();

	bool visible = false;
	/// <summary>
	/// Setting it true checks every row at once, so rows already on screen are marked read.
	/// </summary>
	public bool Visible
	{
		get { return visible; }
		set
		{
			bool becameVisible = !visible && value;
			visible = value;
			if (becameVisible)
			{
				CheckRowsVisibility();
			}
		}
	}

	/// <summary>
	/// The panel the rows are clipped by, for the rows' on-screen test.
	/// </summary>
	public UIPanel Panel
	{
		get
		{
			if (scroll != null && scroll.panel != null)
			{
				return scroll.panel;
			}
			return NGUITools.FindInParents<UIPanel>(gameObject);
		}
	}

	void Awake()
	{
		PrepareTable();
	}

	void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.TOURNAMENT_CHAT_UPDATE, Fill);
		Fill();
	}

	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.TOURNAMENT_CHAT_UPDATE, Fill);
	}

	public void Clean()
	{
		pendingMsgs.Clear();
		PrepareTable();
	}

	IEnumerable<TournamentChatMessageView> Rows
	{
		get
		{
			return table.transform.Children()
				.Select(t => t.GetComponent<TournamentChatMessageView>())
				.Where(row => row != null && row.msg != null);
		}
	}

	/// <summary>
	/// Brings the rows in line with the manager's history: rows whose message left the history go,
	/// messages without a row get one. The player's own echo confirms the oldest pending row of the
	/// same text instead of adding a second row.
	/// </summary>
	void Fill()
	{
		if (!TournamentChatManager.Instance || TournamentChatManager.Instance.Messages == null)
		{
			return;
		}
		var history = TournamentChatManager.Instance.Messages.messages;

		foreach (var row in Rows.ToList())
		{
			if (!row.IsPending && !history.Contains(row.msg))
			{
				row.transform.parent = null;
				Destroy(row.gameObject);
			}
		}

		var shown = Rows.Select(row => row.msg).ToList();
		foreach (var msg in history.Where(msg => !shown.Contains(msg)))
		{
			var pending = pendingMsgs.FirstOrDefault(row => row.msg.chat_message == msg.chat_message && msg.from_user_id == PlayerProfile.Instance.data.pub.id);
			if (pending)
			{
				pending.Setup(msg, this);
				pending.SetPendingConfirmed();
				pendingMsgs.Remove(pending);
			}
			else
			{
				CreateMessage(msg);
			}
		}

		if (empty)
		{
			empty.SetActive(table.transform.childCount == 0);
		}
		table.Reposition();
		if (scroll)
		{
			scroll.ResetPosition();
		}
		CheckRowsVisibility();
	}

	void CheckRowsVisibility()
	{
		foreach (var row in Rows)
		{
			row.CheckVisibility();
		}
	}

	TournamentChatMessageView CreateMessage(TournamentChatMessageBroadcast msg)
	{
		var row = NGUITools.AddMissingComponent<TournamentChatMessageView>(NGUITools.AddChild(table.gameObject, messagePrefab));
		row.Setup(msg, this);
		return row;
	}

	void PrepareTable()
	{
		if (table == null)
		{
			return;
		}
		NGUITools.DestroyChildren(table.transform);
		table.sorting = UITable.Sorting.Custom;
		table.onCustomSort = SortByDate;
		table.Reposition();
	}

	int SortByDate(Transform tx, Transform ty)
	{
		var x = tx.GetComponent<TournamentChatMessageView>();
		var y = ty.GetComponent<TournamentChatMessageView>();
		if (x == null && y == null) return 0;
		if (x == null) return 1;
		if (y == null) return -1;
		return x.msg.timestamp.DateTime().CompareTo(y.msg.timestamp.DateTime());
	}

	/// <summary>
	/// Sends the input's text unless it is only whitespace.
	/// </summary>
	public void Speak()
	{
		if (input != null && !string.IsNullOrEmpty(input.value.Trim()))
		{
			SendChat(input.value);
			input.value = clearOnEnter.StartsWith("TID") ? LocUtils.Localize(clearOnEnter) : clearOnEnter;
		}
	}

	public void SendChat(string text)
	{
		var msg = new TournamentChatMessageBroadcast();
		msg.from_user_id = PlayerProfile.Instance.data.pub.id;
		msg.from_user_name = PlayerProfile.Instance.data.pub.username;
		msg.chat_message = text;
		// Server time stands in until the echo brings the lobby's own stamp.
		msg.timestamp = Common.StringDate.String(CurrentServerTime.Instance.now());
		var row = CreateMessage(msg);
		row.SetPending();
		pendingMsgs.Add(row);
		table.Reposition();
		ClientSession.instance.Send(Model.Tournament.CHAT_MESSAGE_CREATE, text);
	}
}
