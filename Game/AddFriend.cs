/*
 * Shows an add-friend button for one player and sends a friend request when it is pressed.
 * SetFriend stores the target id and a tracking source, then OnValueChanged decides which of the
 * button, the 'sent' label and the 'locked' label is visible. Add sends both a request and a
 * profile query, and subscribes to the session so the profile answer can be passed to friendship
 * tracking with the stored source. isRequestSent tells OnDestroy to remove that subscription.
 */
using System.Collections;
using UnityEngine;
using Lanes;

public class AddFriend : MonoBehaviour
{
	public string public_id;
	public GameObject content;
	public GameObject labelSent;
	public GameObject labelLocked;

	private bool isRequestSent;
	/// <summary>
	/// Tracking source passed to FriendsController; it stays "battle" unless SetFriend supplies
	/// another.
	/// </summary>
	private string source = "battle";

	[Comment("Show button for bots")]
	public bool pretendBotsAreReal = false;

	private IEnumerator Start()
	{
		// Waiting until the end of the first frame means a public_id assigned by SetFriend during
		// that frame is already in place when the visibility pass runs.
		yield return new WaitForEndOfFrame();
		labelSent.SetActive(false);
		content.SetActive(false);
		OnValueChanged();
	}

	private void OnDestroy()
	{
		if (isRequestSent)
		{
			ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	private void OnValueChanged()
	{
		bool isMe = public_id == PlayerProfile.Instance.data.pub.id;

		// A real player other than the local one gets the button only if they are neither a friend
		// nor blocked. If FriendsManager is absent, the else branch decides instead, and it shows
		// the button for any non-empty id.
		if (!string.IsNullOrEmpty(public_id) && !isMe && FriendsManager.Instance)
		{
			bool isFriend = FriendsManager.Instance.IsFriend(public_id);
			bool isBlocked = FriendsManager.Instance.IsBlocked(public_id);

			if (labelLocked)
			{
				labelLocked.SetActive(isBlocked);
			}

			if (labelSent)
			{
				labelSent.SetActive(false);
			}
			
			content.SetActive(!isFriend && !isBlocked);
		}
		else 
		{
			if (labelLocked)
			{
				labelLocked.SetActive(false);
			}
			
			if (labelSent)
			{
				labelSent.SetActive(false);
			}
			// An empty id is treated as a bot. The button appears for it only when
			// pretendBotsAreReal is set and the next mode is Ranked; in that case Add just
			// switches to the 'sent' label without sending anything.
			bool shouldShowBots = pretendBotsAreReal && GameManager.NextGameMode == Common.EGameMode.Ranked;
			content.SetActive(!isMe && (shouldShowBots || !string.IsNullOrEmpty(public_id)));
		}
	}

	public void SetFriend( string publicId, string source)
	{
		public_id = publicId;
		this.source = source;
		OnValueChanged();

		// From the friend profile panel, the whole object is shown only for clan mates, and it is
		// hidden when the local player has no clan.
		if( source == "panelFriendProfile" )
		{
			bool isClanMate = false;
			if(ClanManager.Instance.clan != null)
			{
				isClanMate = Model.Clans.isClanMate (ClanManager.Instance.clan, publicId);
			}

			this.gameObject.SetActive( isClanMate );
		}
	}

	public void Add()
	{
		if(string.IsNullOrEmpty(public_id))
		{
			Debug.Log("No public_id, it was a bot");
		} else 
		{
			// request a friendship
			ClientSession.instance.Send("FriendsRequest", public_id);
			// request profile public to get data to track the friendship
			ClientSession.instance.Send("FriendsProfile", public_id);
			// The handler stays subscribed until OnDestroy, which removes it only because
			// isRequestSent is set here.
			ClientSession.instance.OnMessage += OnMessage;
			isRequestSent = true;
		}
		
		labelSent.SetActive(true);
		content.SetActive(false);
	}

	private void OnMessage(ServiceMessages.Message m)
	{
		if (m.Type == "FriendsProfileAnswer")
		{
			ServiceMessages.PublicProfile targetPublicProfile = new ServiceMessages.PublicProfile ();
			targetPublicProfile.ParseFromMessage( m );
			FriendsController.TrackRequestFriend(targetPublicProfile, source);
		}
	}
}
