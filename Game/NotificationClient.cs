using System;
using System.Collections.Generic;

/// <summary>
/// Local notifications that tell the player when something becomes ready (a box, a hero level,
/// a clan quest …). Each kind has one pending notification at most: scheduling it again moves it.
/// This player has no system notification centre, so the pending ones are only kept here, with
/// the time they are due.
/// </summary>
public static class NotificationClient
{
	public enum NotificationID
	{
		FreeBoxReady,
		VictoryBox,
		HeroLevelUp,
		ClanQuestStarted,
		ClanQuestFinished,
		ClanBoxStarted,
		ClanBoxFinished,
		NewMissionReady,
		CampaignGateTimer,
		GemsSubscriptionReady,
		Inactive7d,
	}

	/// <summary>
	/// Set by the debug panel: the next notification scheduled is marked to be shown even while
	/// the game is in front. Scheduling clears it.
	/// </summary>
	public static bool forceSend;

	static readonly Dictionary<NotificationID, DateTime> pending = new Dictionary<NotificationID, DateTime>();
	static readonly HashSet<NotificationID> forced = new HashSet<NotificationID>();

	public static void ScheduleNotification(NotificationID id, TimeSpan delay)
	{
		pending[id] = DateTime.UtcNow + delay;
		if (forceSend)
			forced.Add(id);
		else
			forced.Remove(id);
		forceSend = false;
	}

	public static void CancelNotification(NotificationID id)
	{
		pending.Remove(id);
		forced.Remove(id);
	}

	/// <summary>
	/// When the notification of this kind is due (UTC), or null when none is pending.
	/// </summary>
	public static DateTime? GetDueTime(NotificationID id)
	{
		DateTime due;
		return pending.TryGetValue(id, out due) ? due : (DateTime?)null;
	}
}
