using System;
using System.Collections;
using System.Linq;
using Common;
using Lanes;
using ServiceMessages;
using UnityEngine;

/// <summary>
/// Holds the chat history of the player's tournament: asks the lobby for the log
/// ("Tournament.ChatLogRequest" → "Tournament.ChatLog"), appends each broadcast line, and tells
/// listeners with TOURNAMENT_CHAT_UPDATE. Marking as read moves the profile's
/// last_tournament_chat_check and reports it with "Tournament.ChatRead".
/// </summary>
public class TournamentChatManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last woken instance replaces any earlier one.
	/// </summary>
	public static TournamentChatManager Instance;

	[Comment("0 => infinite")]
	public int maxMessages = 60;

	public TournamentChatLog Messages { get; private set; }

	[Comment("Put a delay to prevent a flood of chat read messages")]
	public float markAsReadDelay = 1f;

	bool listening = false;

	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		StartCoroutine(OnEnableCoroutine());
	}

	void OnDisable()
	{
		if (listening && ClientSession.instance)
		{
			ClientSession.instance.OnMessage -= OnMessage;
		}
		listening = false;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	IEnumerator OnEnableCoroutine()
	{
		// OnMessage and MarkAsRead read the session and the profile.
		while (!ClientSession.instance || !PlayerProfile.IsLoaded)
			yield return null;

		ClientSession.instance.OnMessage += OnMessage;
		listening = true;
		Reload();
	}

	/// <summary>
	/// Drops the history and asks for it again; readers see null until the reply arrives.
	/// </summary>
	public void Reload()
	{
		Messages = null;
		ClientSession.instance.Send(Model.Tournament.CHAT_LOG_REQUEST);
	}

	void OnMessage(Message m)
	{
		switch (m.Type)
		{
			case Model.Tournament.CHAT_LOG:
			{
				var log = new TournamentChatLog();
				log.ParseFromMessage(m);
				Messages = log;
				Trim();
				Messenger.Broadcast(MessengerEventsEnum.TOURNAMENT_CHAT_UPDATE);
				break;
			}
			case Model.Tournament.CHAT_MESSAGE_BROADCAST:
			{
				var msg = new TournamentChatMessageBroadcast();
				msg.ParseFromMessage(m);
				if (Messages == null)
					Messages = new TournamentChatLog();
				Messages.messages.Add(msg);
				Trim();
				Messenger.Broadcast(MessengerEventsEnum.TOURNAMENT_CHAT_UPDATE);
				break;
			}
		}
	}

	/// <summary>
	/// Keeps at most maxMessages lines, dropping the oldest by timestamp.
	/// </summary>
	void Trim()
	{
		while (maxMessages > 0 && Messages.messages.Count > maxMessages)
		{
			var oldest = Messages.messages.OrderBy(msg => msg.timestamp.DateTime()).First();
			Messages.messages.Remove(oldest);
		}
	}

	/// <summary>
	/// Returns true only when timestamp is newer than the stored last check; older or equal
	/// timestamps never reach the server.
	/// </summary>
	public bool MarkAsRead(DateTime timestamp)
	{
		if (PlayerProfile.Instance.data.last_tournament_chat_check < timestamp)
		{
			StartCoroutine(MarkAsReadDelayed(timestamp));
			return true;
		}
		return false;
	}

	IEnumerator MarkAsReadDelayed(DateTime timestamp)
	{
		// The local value changes at once, so badges clear immediately.
		PlayerProfile.Instance.data.last_tournament_chat_check = timestamp;
		Messenger.Broadcast(MessengerEventsEnum.TOURNAMENT_CHAT_UPDATE);

		yield return new WaitForSeconds(markAsReadDelay);
		// Only the newest of a burst of calls is sent.
		if (PlayerProfile.Instance.data.last_tournament_chat_check == timestamp)
		{
			ClientSession.instance.Send(Model.Tournament.CHAT_READ, StringDate.String(timestamp));
		}
	}
}
