/*
 * Runs friend challenges over the client session, from the outgoing request to the launch of the
 * shared battle. It subscribes to session messages once a profile and a session both exist. After
 * that, public calls from the UI send requests and incoming messages update the same state:
 * broadcast flags, the challenged-friend count, the pending request id, the accepted partner and
 * two ready flags. A challenge starts once the accepted partner is set and both sides are ready.
 * The requesting side then asks for a room, and the room assignment saves reconnect data and
 * launches the fight.
 */
using UnityEngine;
using System.Collections.Generic;

using Lanes;
using ServiceMessages;

public class ChallengeClient : MonoBehaviour
{
	public GameObject PanelNotification;
	public GameObject PanelWarLobby;
	public GameObject PanelFriendsController;
	public GameObject PanelFriendsChallenge;
	public GameObject PanelChallengeNoFriends;
	
	bool isInitialized = false;
	/// <summary>
	/// Ids of friends who rejected the current broadcast, so a repeated rejection from the same
	/// friend lowers the count only once.
	/// </summary>
	List<string> ChallengeRejectedIds = new List<string>();
	
    public static ChallengeClient Instance
    {
        get; private set;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
		// ProfileLoaded is called at once in case the profile is already loaded, and the listener
		// covers the case where it loads later; the isInitialized guard keeps the message handler
		// from being attached twice.
		ProfileLoaded();
		
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
    }

    private void OnDestroy()
    {
        Instance = null;
        // The handler is removed only if ProfileLoaded attached it.
        if (isInitialized)
        {
            ClientSession.instance.OnMessage -= this.OnMessage;
        }

		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
    }
    
	void ProfileLoaded()
	{
		PlayerProfile p = PlayerProfile.Instance;
        if (ClientSession.instance != null && p.data != null && !isInitialized)
        {
			isInitialized = true;
			
			FriendsManager.Instance.SetAvailable();
			
            ClientSession.instance.OnMessage += new ClientSession.Callback(this.OnMessage);
        }
	}
	
	/// <summary>
	/// Unity calls this on pause and resume, so the player is shown as busy while the app is in the
	/// background.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause)
			FriendsManager.Instance.SetBusy();
		else
			FriendsManager.Instance.SetAvailable();
	}
	
	public void ChallengeFriends()
	{
		// resetChallenge leaves the broadcast flags alone, so they are set after it; the count
		// becomes real when ChallengeBroadcastAnswer arrives.
		resetChallenge();
		IsSendingBroadcastChallenge = true;
		IsBroadcastChallenge = true;
		ChallengedFriends = 0;
		ChallengeRejectedIds.Clear();
	    GameManager.NextGameMode = Common.EGameMode.Challenge;
		ClientSession.instance.Send("ChallengeBroadcast");
	}
	
	public void ChallengeFriend(string publicId)
	{
		NotificationController n = PanelNotification.GetComponent<NotificationController>();
		// If this returns true, no new request is sent and the UI is not switched.
		if (n.OnAcceptPendingRequest(publicId)) return;
		
		PanelHeaderManager.instance.SetButtonSelected("Button War Lobby");
		PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().Activate();
        DynamicPanelsController.Instance.panelFriendProfile.SetActive(false);

		resetChallenge();
	    GameManager.NextGameMode = Common.EGameMode.Challenge;
		ClientSession.instance.Send("ChallengeRequest", publicId);
		ChallengeRequestId = publicId;
	}
	
	public void ChallengeNotification(string publicId)
	{
		ChallengeNotificationId = publicId;
		ClientSession.instance.Send("ChallengeRequestNotification", publicId);
	}
	
	/// <summary>
	/// Undoes whichever challenge is active, checked in order: a broadcast, then a direct request
	/// this side sent, then a challenge this side accepted, and tells the server which one is being
	/// cancelled.
	/// </summary>
	public void CancelChallengeFriends()
	{
		if (IsBroadcastChallenge)
		{
			IsBroadcastChallenge = false;
			ClientSession.instance.Send("ChallengeBroadcastCancel");
		}
		else if (!string.IsNullOrEmpty(ChallengeRequestId))
		{
			ClientSession.instance.Send("ChallengeRequestCancel", ChallengeRequestId);
		}
		else if (!string.IsNullOrEmpty(ChallengeAcceptedId))
		{
			ClientSession.instance.Send("ChallengeRequestRejected", ChallengeAcceptedId);
		}
		resetChallenge();
	}
	
	/// <summary>
	/// Clears the per-challenge state but leaves IsBroadcastChallenge, IsSendingBroadcastChallenge
	/// and ChallengeAcceptedAvatar as they are; callers that need those cleared set them
	/// themselves.
	/// </summary>
	void resetChallenge()
	{
		ChallengeReady = false;
		ChallengeReadyReceived = false;
		ChallengedFriends = 0;
		ChallengeRequestId = string.Empty;
		ChallengeAcceptedId = string.Empty;
		ChallengeAcceptedName = string.Empty;
		ChallengeRejectedIds.Clear();
		ChallengeNotificationId = string.Empty;
	}
	
	public bool IsBroadcastChallenge { get; private set; }
	public bool IsSendingBroadcastChallenge  { get; private set; }
	public int ChallengedFriends { get; private set; }
	
	public bool ChallengeReady { get; private set; }
	public bool ChallengeReadyReceived { get; private set; }
	public string ChallengeRequestId { get; private set; }
	public string ChallengeAcceptedId { get; private set; }
	public string ChallengeAcceptedName { get; private set; }
	public string ChallengeAcceptedAvatar { get; private set; }
	public string ChallengeNotificationId { get; private set; }
	
	private void OnMessage(ServiceMessages.Message m)
    {
		switch (m.Type)
		{
		case "FriendsRequestReceived":
		{
			NotificationController n = PanelNotification.GetComponent<NotificationController>();
			n.OnFriendRequest(m.GetString(0), m.GetString(1));
			break;
		}
		case "ChallengeBroadcastAnswer":
		{
			// Replies are ignored unless a broadcast is still waiting for its count. A count of
			// zero ends the broadcast and shows the no-friends panel in place of the challenge
			// panel.
			if (IsSendingBroadcastChallenge)
			{
				IsSendingBroadcastChallenge = false;
				ChallengedFriends = m.GetInt(0);
				if (ChallengedFriends > 0)
				{
					PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeBroadcast();
				}
				else
				{
					IsBroadcastChallenge = false;
					PanelFriendsChallenge.SetActive(false);
					PanelChallengeNoFriends.SetActive(true);
				}
			}
			break;
		}
		case "ChallengeRequestNotificationAnswer":
		{
			// The friend is flagged as challenged only if the server confirms and a notification
			// id is pending; the pending id is cleared in every case.
			if (m.GetBoolean(0) && !string.IsNullOrEmpty(ChallengeNotificationId))
			{
				FriendsManager.Instance.SetFriendChallenged(ChallengeNotificationId, true);
			}
			ChallengeNotificationId = string.Empty;
			break;
		}
		case "ChallengeRequest":
		{
			NotificationController n = PanelNotification.GetComponent<NotificationController>();
			n.OnChallengeRequest(m.GetString(0), m.GetString(1), m.GetString(2));
			break;
		}
		case "ChallengeRequestCancel":
		{
			// With no accepted partner, this is an incoming request being withdrawn. If the id
			// matches the accepted partner, the current challenge has failed. Any other id is
			// ignored.
			if (string.IsNullOrEmpty(ChallengeAcceptedId))
			{
				NotificationController n = PanelNotification.GetComponent<NotificationController>();
				n.OnChallengeRequestCancel(m.GetString(0));
				resetChallenge();
			}
			else if (ChallengeAcceptedId == m.GetString(0))
			{
				PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeResponse(false, string.Empty, string.Empty);
				resetChallenge();
			}
			break;
		}
		case "ChallengeRequestAccepted":
		{
			// The first friend to accept becomes the partner, and the same friend may accept
			// again. A later acceptance from anyone else gets a cancel sent back, so only one
			// opponent is kept.
			if (string.IsNullOrEmpty(ChallengeAcceptedId) || ChallengeAcceptedId == m.GetString(0))
			{
				ChallengeAcceptedId = m.GetString(0);
				ChallengeAcceptedName = m.GetString(1);
				ChallengeAcceptedAvatar = m.GetString(2);
				FriendsChallengeManager f = PanelFriendsChallenge.GetComponent<FriendsChallengeManager>();
				f.OnChallengeResponse(true, ChallengeAcceptedName, ChallengeAcceptedAvatar);
            }
			else
			{
				ClientSession.instance.Send("ChallengeRequestCancel", m.GetString(0));
			}
			break;
		}
		case "ChallengeRequestRejected":
		{
			bool setBecameAvailable = false;
			// In a broadcast, each distinct rejection lowers the count. For example, 3 challenged
			// friends who reject once each bring it to 0, and the whole broadcast is then
			// cancelled. For a direct request, only a rejection from the requested friend counts.
			if (IsBroadcastChallenge)
			{
				string id = m.GetString(0);
				if (!ChallengeRejectedIds.Contains(id))
				{
					ChallengeRejectedIds.Add(id);
					ChallengedFriends--;
					if (ChallengedFriends == 0)
					{
						setBecameAvailable = true;
					}
				}
			}
			else if (ChallengeRequestId == m.GetString(0))
			{
				setBecameAvailable = true;
			}
			if (setBecameAvailable)
			{
				// CancelChallengeFriends runs while IsBroadcastChallenge is still true, so a
				// broadcast sends ChallengeBroadcastCancel before the state is reset.
				CancelChallengeFriends();
				PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeResponse(false, string.Empty, string.Empty);
			}
			break;
		}
		case "ChallengeRequestReady":
		{
			ChallengeReadyReceived = true;
			CheckStartChallenge();
			PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeReadyReceived();
			break;
		}
		case "ChallengeAssignRoom":
		{
			BattleConfig b = new BattleConfig();
			// The message fields are room id, team id, serialized battle config and server
			// address, in that order.
			b.DeserializeFromString(m.GetString(2));
			
			OnAssignRoom(m.GetString(0), m.GetString(1), b, m.GetString(3));
			break;
		}
		case "ChallengeAvailable":
		{
			string friendId = m.GetString(0);
			// While a broadcast has no partner yet, each friend who becomes available gets a
			// direct request. Otherwise a friend flagged by an earlier notification gets an
			// availability notice, and the flag is cleared so the notice appears once.
			if (IsBroadcastChallenge && string.IsNullOrEmpty(ChallengeAcceptedId))
			{
				ClientSession.instance.Send("ChallengeRequest", friendId);
			}
			else
			{
				if (FriendsManager.Instance.IsFriendChallenged(friendId))
				{
					string username = m.GetString(1);
					string avatar = m.GetString(2);
					
					NotificationController n = PanelNotification.GetComponent<NotificationController>();
					n.OnChallengeOfflineAvailable(friendId, username, avatar);
					
					FriendsManager.Instance.SetFriendChallenged(friendId, false);
				}
			}
			break;
		}
		case "FriendsOnlineStatus":
		{
			string friendId = m.GetString(0);
			if (ChallengeRequestId == friendId ||
				ChallengeAcceptedId == friendId)
			{
				// A status message without a second field is treated as active. Only the friend
				// this challenge involves can cancel it by going inactive.
				bool isActive = (m.Count > 1) ? m.GetBoolean(1) : true;
				if (!isActive)
				{
					CancelChallengeFriends();
					PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeResponse(false, string.Empty, string.Empty);
				}
			}
			break;
		}
		}
    }
	
	void CheckStartChallenge()
	{
		// The accepting side has an empty ChallengeRequestId after its reset, so only the side
		// that sent the request, or ran a broadcast, asks for the room. Both ready flags must be
		// set, whichever of the two arrives last.
		if (!IsBroadcastChallenge && string.IsNullOrEmpty(ChallengeRequestId))
			return;
		
		if (ChallengeReady && ChallengeReadyReceived)
			ClientSession.instance.Send("ChallengeAssignRoom", ChallengeAcceptedId);
	}
	
	public void OnAcceptChallenge(string friendId, string username, string avatar)
	{
		// The reset comes first so that the accepted partner set here is the only challenge state.
		// The accepting side then waits for ChallengeRequestReady and never sends the room request
		// itself.
		resetChallenge();
		ChallengeAcceptedId = friendId;
		ChallengeAcceptedName = username;
		ChallengeAcceptedAvatar = avatar;
		ClientSession.instance.Send("ChallengeRequestAccepted", friendId);

        if (PanelHeaderManager.instance.backButton.activeSelf)
        {
            PanelHeaderManager.instance.OnBackButtonPressed();
        }

		PanelHeaderManager.instance.SetButtonSelected("Button War Lobby");
		PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().Activate();
        DynamicPanelsController.Instance.panelFriendProfile.SetActive(false);
	}
	
    public void OnRejectChallenge(string friendId)
    {
        ClientSession.instance.Send("ChallengeRequestRejected", friendId);
    }

    public void OnChallengeReady()
    {
		ChallengeReady = true;
        // The ready signal goes to the accepted partner; CheckStartChallenge then decides whether
        // this side requests the room.
        ClientSession.instance.Send("ChallengeRequestReady", ChallengeAcceptedId);
		CheckStartChallenge();
    }
	
	public void OnAssignRoom(string roomId, string teamId, BattleConfig battleConfig, string serverUrl)
	{
		// Clears all challenge state, including the broadcast flag, before launching. The room
		// data is saved with the profile before the fight starts, and the server address from the
		// message becomes the alternate master address for the connection.
		resetChallenge();
		IsBroadcastChallenge = false;
		GameManager.NextGameMode = Common.EGameMode.Challenge;
		
		PhotonGameClient.AltMasterAddress = serverUrl;
		
		var roomResp = new Messages.MatchMakingResponse();
		roomResp.roomId = roomId;
		roomResp.teamId = teamId;
		roomResp.config = battleConfig;
		Model.Reconnect.Save(roomResp, PlayerProfile.Instance.data);
		FightLauncher.LaunchOnRoom(roomId, teamId, battleConfig, false);
	}
}
