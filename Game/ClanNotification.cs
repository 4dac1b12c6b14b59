using System.Linq;
using UnityEngine;

/// <summary>
/// Badge of the clan buttons: the unread clan inbox messages of filter plus, when chat is set,
/// the unread clan chat messages. A clan screen hides it while it shows what it counts.
/// </summary>
public class ClanNotification : InboxNotification
{
	public bool chat = false;

	bool isHidden = false;

	protected override void OnEnable()
	{
		base.OnEnable();
		// After the base badge's own refresh, so a hidden badge stays hidden.
		Messenger.AddListener(MessengerEventsEnum.INBOX_UPDATE, UpdateValue);
		Messenger.AddListener(MessengerEventsEnum.CHAT_UPDATE, UpdateValue);
		UpdateValue();
	}

	protected override void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.INBOX_UPDATE, UpdateValue);
		Messenger.RemoveListener(MessengerEventsEnum.CHAT_UPDATE, UpdateValue);
		base.OnDisable();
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
	/// Clan chat messages from other players newer than the player's last chat check; 0 before the
	/// chat manager or its log exist.
	/// </summary>
	public static int NewChatMsgCount()
	{
		if (ClanChatManager.Instance && ClanChatManager.Instance.Messages != null && PlayerProfile.IsLoaded)
		{
			return ClanChatManager.Instance.Messages.msgs.Count(
				msg => msg.userId != PlayerProfile.Instance.data.pub.id &&
					Common.StringDate.DateTime(msg.timestamp) > PlayerProfile.Instance.data.last_chat_check);
		}
		return 0;
	}

	public bool Hidden
	{
		get { return isHidden; }
		set { isHidden = value; UpdateValue(); }
	}
}
