using System;
using UnityEngine;

/// <summary>
/// The lobby's clock (UTC). Each time a profile loads it asks the lobby for its time
/// ("QuestsNow") and keeps the difference from the device clock. now() is the device clock plus
/// that difference: the device clock alone until the first answer.
/// </summary>
public class CurrentServerTime
{
	static CurrentServerTime instance;

	public static CurrentServerTime Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new CurrentServerTime();
			}
			return instance;
		}
	}

	/// <summary>
	/// True once the lobby has answered with its time.
	/// </summary>
	public static bool serverTimeLoaded
	{
		get { return Instance.loaded; }
	}

	/// <summary>
	/// The server time, or null while it is not known yet.
	/// </summary>
	public static DateTime? GetCurrentServerTime()
	{
		return serverTimeLoaded ? Instance.now() : (DateTime?)null;
	}

	TimeSpan offset = TimeSpan.Zero;
	bool loaded;
	Lanes.ClientSession pending;

	CurrentServerTime()
	{
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, RequestServerTime);
		if (PlayerProfile.IsLoaded)
		{
			RequestServerTime();
		}
	}

	public DateTime now()
	{
		return DateTime.UtcNow + offset;
	}

	void RequestServerTime()
	{
		var session = Lanes.ClientSession.instance;
		// One question per session: a session that has not answered yet is not asked twice.
		if (session == null || session == pending)
		{
			return;
		}
		if (pending != null)
		{
			pending.OnMessage -= OnMessage;
		}
		pending = session;
		session.OnMessage += OnMessage;
		session.Send("QuestsNow");
	}

	void OnMessage(ServiceMessages.Message m)
	{
		if (m.Type == "QuestsNow")
		{
			pending.OnMessage -= OnMessage;
			pending = null;
			offset = Common.StringDate.DateTime(m.GetString(0)) - DateTime.UtcNow;
			loaded = true;
			Debug.Log("CurrentServerTime : server time " + now() + ", offset " + offset);
		}
	}
}
