using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Common;
using Lanes;

/// <summary>
/// The clan inbox of the player as the lobby keeps it. Once the session and the profile are up it
/// asks for the whole inbox ("ClanInbox", answered with a count and the messages), and again when
/// the clan changes; then keeps it current from the lobby's notices: "ClanInboxNew" (one message),
/// "ClanInboxDelete" (a count and the messages taken away) and "ClanInboxMessageAnswer" (the
/// result of an answer: the answered message leaves the inbox). Enumerating the manager gives the
/// messages, newest first.
/// </summary>
public class InboxManager : MonoBehaviour, IEnumerable<ClanInboxMessage>
{
	/// <summary>
	/// The groups the inbox screens file the messages under; a screen filters with several at once.
	/// </summary>
	[Flags]
	public enum MessageType
	{
		None = 0,
		JoinRequest = 1,
		Invitation = 2,
		Collect = 4,
		DevMessages = 8,
		PlayerInfo = 16,
		ClanInfo = 32,
	}

	public class MessageList
	{
		public List<ClanInboxMessage> msgs = new List<ClanInboxMessage>();
	}

	public static InboxManager Instance { get; private set; }

	public MessageList Messages { get; private set; }

	[Comment("Put a delay to prevent a flood of inbox read messages")]
	public float markAsReadDelay = 1f;

	void Awake()
	{
		Instance = this;
		Messages = new MessageList();
	}

	void OnEnable()
	{
		StartCoroutine(OnEnableCoroutine());
		Messenger.AddListener(MessengerEventsEnum.CLAN_CHANGED, Reload);
	}

	void OnDisable()
	{
		if (ClientSession.instance)
		{
			ClientSession.instance.OnMessage -= OnMessage;
		}
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHANGED, Reload);
	}

	IEnumerator OnEnableCoroutine()
	{
		while (!ClientSession.instance || !PlayerProfile.Instance || PlayerProfile.Instance.data == null)
			yield return null;

		ClientSession.instance.OnMessage += OnMessage;
		ClientSession.instance.Send(Model.Clans.INBOX);
	}

	/// <summary>
	/// A new clan has a new inbox: the old messages go at once, the new ones come with the answer.
	/// </summary>
	public void Reload()
	{
		Messages = new MessageList();
		Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);
		if (enabled && ClientSession.instance)
		{
			ClientSession.instance.Send(Model.Clans.INBOX);
		}
	}

	void OnMessage(Message m)
	{
		switch (m.Type)
		{
			case Model.Clans.INBOX:
				Messages = new MessageList();
				Messages.msgs.AddRange(ParseList(m));
				Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);
				Messenger.Broadcast(MessengerEventsEnum.INBOX_RELOAD);
				break;

			case Model.Clans.NEW_INBOX_MESSAGE:
			{
				ClanInboxMessage msg = new ClanInboxMessage();
				msg.ParseFromMessage(m);
				Messages.msgs.Add(msg);
				Messenger<ClanInboxMessage>.Broadcast(MessengerEventsEnum.CLAN_INBOX_NEWMESSAGE, msg);
				Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);
				break;
			}

			case Model.Clans.DELETE_INBOX_MESSAGES:
			{
				List<ClanInboxMessage> deleted = ParseList(m);
				for (int i = 0; i < deleted.Count; i++)
				{
					Messages.msgs.Remove(deleted[i]);
					// The screens reposition their grids once, after the last one.
					Messenger<ClanInboxMessage, bool>.Broadcast(MessengerEventsEnum.CLAN_INBOX_DELETE_MESSAGE, deleted[i], i == deleted.Count - 1);
				}
				Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);
				break;
			}

			case Model.Clans.INBOX_MESSAGE_ANSWER:
			{
				// Whatever the result, the answered message is done with; the screen tells the
				// player about a failure.
				ClanInboxMessageAnswerResult answer = new ClanInboxMessageAnswerResult();
				answer.ParseFromMessage(m);
				Messages.msgs.RemoveAll(msg => msg.msg == answer.msg && msg.Key == answer.key);
				Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);
				break;
			}
		}
	}

	static List<ClanInboxMessage> ParseList(Message m)
	{
		uint offset = 0;
		int count = m.GetInt(offset++);
		List<ClanInboxMessage> list = new List<ClanInboxMessage>();
		for (int i = 0; i < count; i++)
		{
			ClanInboxMessage msg = new ClanInboxMessage();
			msg.ParseFromMessage(m, ref offset);
			list.Add(msg);
		}
		return list;
	}

	/// <summary>
	/// Marks as read every message of the filter's groups: the check time moves to the newest of
	/// them, at once here and, after the delay, at the lobby ("ClanInboxRead"). Returns false when
	/// nothing newer than the last check is there.
	/// </summary>
	public bool MarkAsRead(MessageType filter)
	{
		var read = Messages.msgs.Where(msg => (GetMessageType(msg.msg) & filter) != 0).ToList();
		if (read.Count == 0 || !PlayerProfile.IsLoaded)
			return false;

		DateTime newest = StringDate.DateTimeFromDBTimestamp(read.Max(msg => msg.timestamp));
		if (PlayerProfile.Instance.data.last_clan_inbox_check < newest)
		{
			StartCoroutine(MarkAsReadDelayed(newest));
			return true;
		}
		return false;
	}

	IEnumerator MarkAsReadDelayed(DateTime timestamp)
	{
		PlayerProfile.Instance.data.last_clan_inbox_check = timestamp;
		Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);

		yield return new WaitForSeconds(markAsReadDelay);
		// Only the newest of a burst of calls reaches the lobby.
		if (PlayerProfile.Instance.data.last_clan_inbox_check == timestamp)
		{
			ClientSession.instance.Send(Model.Clans.INBOX_READ, StringDate.String(timestamp));
		}
	}

	/// <summary>
	/// The group of a message kind (Model.Clans.INBOX_*): news about the clan, news about the
	/// player, join requests, invitations, gems and spoils to collect, and the developers' messages.
	/// </summary>
	public static MessageType GetMessageType(string msg)
	{
		switch (msg)
		{
			case Model.Clans.INBOX_REQUEST:
				return MessageType.JoinRequest;
			case Model.Clans.INBOX_INVITE:
				return MessageType.Invitation;
			case Model.Clans.INBOX_GEMS:
			case Model.Clans.INBOX_SPOILS:
				return MessageType.Collect;
			case Model.Clans.INBOX_DEV_GEMS:
			case Model.Clans.INBOX_DEV_TEXT:
				return MessageType.DevMessages;
			case Model.Clans.INBOX_PLAYER_KICKED:
			case Model.Clans.INBOX_PLAYER_LEFT:
			case Model.Clans.INBOX_CLAN_PLAYER_TERMINATED:
				return MessageType.PlayerInfo;
			default:
				return MessageType.ClanInfo;
		}
	}

	public IEnumerator<ClanInboxMessage> GetEnumerator()
	{
		return Messages.msgs.OrderByDescending(msg => msg.timestamp).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
