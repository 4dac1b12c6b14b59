using System.Linq;
using Common;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

/// <summary>
/// Badge with the number of unread inbox messages whose type is in filter. A message is unread when
/// it was posted after the player's last clan inbox check (which InboxManager.MarkAsRead moves).
/// </summary>
public class InboxNotification : MonoBehaviour
{
	public InboxManager.MessageType filter = InboxManager.MessageType.None;

	public GameObject notification;
	public UILabel notification_value;

	protected virtual void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.INBOX_UPDATE, Refresh);
		Refresh();
	}

	protected virtual void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.INBOX_UPDATE, Refresh);
	}

	void Refresh()
	{
		SetNumber(GetCount(), false);
	}

	protected virtual int GetCount()
	{
		if (!InboxManager.Instance || !PlayerProfile.IsLoaded)
		{
			return 0;
		}
		var lastCheck = PlayerProfile.Instance.data.last_clan_inbox_check;
		return InboxManager.Instance.Count(msg => (InboxManager.GetMessageType(msg.msg) & filter) != 0 && StringDate.DateTimeFromDBTimestamp(msg.timestamp) > lastCheck);
	}

	/// <summary>
	/// Shows count on the badge; the badge is off when count is 0 or hidden is set.
	/// </summary>
	public void SetNumber(int count, bool hidden)
	{
		if (notification_value)
		{
			notification_value.text = count.ToString();
		}
		if (notification)
		{
			notification.SetActive(count > 0 && !hidden);
		}
	}
}
