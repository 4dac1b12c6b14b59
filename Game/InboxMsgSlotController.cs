using UnityEngine;
using ServiceMessages;
using InGame.Utils;
using Lanes;

/// <summary>
/// One clan inbox message in an inbox screen: its text (the kind's text id "TID_CLAN_INBOX_" +
/// kind, with the sender's name and the message's number), the sender's avatar and when it came.
/// Messages that want an answer (requests, invitations, gems to collect) send it to the lobby as
/// "ClanInboxMessageAnswer" and wait for the result through the inbox screen, which removes the
/// slot when the result comes.
/// </summary>
public class InboxMsgSlotController : MonoBehaviour
{
	public UILabel text;
	public UILabel date;
	public GameObject avatar;
	public UIButton[] answerButtons;

	public ClanInboxMessage msg { get; private set; }

	/// <summary>
	/// Set by the screen that made the slot.
	/// </summary>
	public InboxController inbox { get; set; }

	public void Setup(ClanInboxMessage msg)
	{
		this.msg = msg;

		string sender = msg.sender != null ? msg.sender.username : string.Empty;
		if (text)
		{
			text.text = LocUtils.Localize("TID_CLAN_INBOX_" + msg.msg.ToUpperInvariant(), sender, msg.paramInt.ToString());
		}
		if (date)
		{
			date.text = Common.StringDate.DateTimeFromDBTimestamp(msg.timestamp).ToLocalTime().ToString("g");
		}
		if (avatar && msg.sender != null && AvatarManager.Instance)
		{
			AvatarManager.Instance.Show(avatar, msg.sender.avatar);
		}
		SetButtonsEnabled(true);
	}

	public void OnAccept()
	{
		Answer(true);
	}

	public void OnDecline()
	{
		Answer(false);
	}

	void Answer(bool accept)
	{
		// The buttons stay off until the result comes, so one message is answered once.
		SetButtonsEnabled(false);

		ClanInboxMessageAnswer answer = new ClanInboxMessageAnswer();
		answer.msg = msg;
		answer.accept = accept;
		ClientSession.instance.Send(Message.Build(Model.Clans.INBOX_MESSAGE_ANSWER, answer));

		if (inbox)
		{
			inbox.WaitForServerResponse(this, accept);
		}
	}

	void SetButtonsEnabled(bool on)
	{
		if (answerButtons == null)
			return;
		foreach (UIButton button in answerButtons)
		{
			if (button)
			{
				button.isEnabled = on;
			}
		}
	}
}
