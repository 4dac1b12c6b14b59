using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServiceMessages;

/// <summary>
/// The player's contacts as the lobby keeps them: friends, friend requests received and blocked
/// players, with who is online and who is busy (in a battle). Once the session is up it asks
/// for the three lists ("FriendsList", "FriendsListRequests", "FriendsListBlocked", each answered
/// with a FriendProfileList), and keeps them current from the lobby's notices:
/// "FriendsRequestReceived" (id, name), "FriendsOnlineStatus" (id, available[, online]),
/// "FriendsProfileChanged" (a PublicProfile) and "FriendsRefresh" (ask for the lists again).
/// The player's own availability goes to the lobby as "FriendsOnlineStatus" (available).
/// </summary>
public class FriendsManager : MonoBehaviour
{
	public enum ProfileType
	{
		Friend,
		Request,
		Blocked,
	}

	public static FriendsManager Instance { get; private set; }

	public List<FriendProfile> Friends { get; private set; }
	public List<FriendProfile> Requests { get; private set; }
	public List<FriendProfile> Blocked { get; private set; }

	/// <summary>
	/// True once all three lists have come at least once.
	/// </summary>
	public bool FriendsLoaded { get; private set; }

	/// <summary>
	/// The last profile a "FriendsProfileChanged" notice brought, and its clan.
	/// </summary>
	public PublicProfile UpdatedProfile { get; private set; }
	public PlayerClan UpdatedClan { get; private set; }

	public int FriendsOnline
	{
		get { return Friends.Count(f => f.is_online); }
	}

	HashSet<string> busy = new HashSet<string>();
	HashSet<string> challenged = new HashSet<string>();
	HashSet<string> pendingLists = new HashSet<string>();

	void Awake()
	{
		Instance = this;
		Friends = new List<FriendProfile>();
		Requests = new List<FriendProfile>();
		Blocked = new List<FriendProfile>();
	}

	IEnumerator Start()
	{
		while (!Lanes.ClientSession.IsConnected || !PlayerProfile.IsLoaded)
		{
			yield return null;
		}
		Lanes.ClientSession.instance.OnMessage += OnMessage;
		ListRefresh();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (Lanes.ClientSession.instance != null)
		{
			Lanes.ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	/// <summary>
	/// Asks the lobby for the three lists again. The current ones stay until the answers come.
	/// </summary>
	public void ListRefresh()
	{
		pendingLists = new HashSet<string>() { "FriendsListAnswer", "FriendsListRequestsAnswer", "FriendsListBlockedAnswer" };
		Lanes.ClientSession.instance.Send("FriendsList");
		Lanes.ClientSession.instance.Send("FriendsListRequests");
		Lanes.ClientSession.instance.Send("FriendsListBlocked");
	}

	/// <summary>
	/// Tells the listeners the lists changed.
	/// </summary>
	public void NotifyRefresh()
	{
		Messenger.Broadcast(MessengerEventsEnum.FRIENDS_REFRESH, MessengerMode.DONT_REQUIRE_LISTENER);
	}

	public FriendProfile FindContact(string id)
	{
		return Friends.Concat(Requests).Concat(Blocked).FirstOrDefault(p => p.id == id);
	}

	public bool IsFriend(string id)
	{
		return Friends.Any(p => p.id == id);
	}

	public bool IsBlocked(string id)
	{
		return Blocked.Any(p => p.id == id);
	}

	public bool IsFriendOnline(string id)
	{
		return Friends.Any(p => p.id == id && p.is_online);
	}

	/// <summary>
	/// A busy friend is in a battle and cannot take a challenge.
	/// </summary>
	public bool IsFriendBusy(string id)
	{
		return busy.Contains(id);
	}

	public bool IsFriendInBattle(string id)
	{
		return busy.Contains(id) && IsFriendOnline(id);
	}

	public bool IsFriendChallenged(string id)
	{
		return challenged.Contains(id);
	}

	/// <summary>
	/// Marks a friend the player challenged while the friend was busy, to be told when the
	/// friend is free again.
	/// </summary>
	public void SetFriendChallenged(string id, bool isChallenged)
	{
		if (isChallenged)
		{
			challenged.Add(id);
		}
		else
		{
			challenged.Remove(id);
		}
	}

	/// <summary>
	/// The player goes into a battle or a challenge: friends see them busy.
	/// </summary>
	public void SetBusy()
	{
		if (Lanes.ClientSession.instance != null)
		{
			Lanes.ClientSession.instance.Send("FriendsOnlineStatus", false);
		}
	}

	public void SetAvailable()
	{
		if (Lanes.ClientSession.instance != null)
		{
			Lanes.ClientSession.instance.Send("FriendsOnlineStatus", true);
		}
	}

	void OnMessage(Message m)
	{
		switch (m.Type)
		{
			case "FriendsListAnswer":
			case "FriendsListRequestsAnswer":
			case "FriendsListBlockedAnswer":
			{
				FriendProfileList list = new FriendProfileList();
				list.ParseFromMessage(m);
				if (m.Type == "FriendsListAnswer") Friends = list.profiles;
				else if (m.Type == "FriendsListRequestsAnswer") Requests = list.profiles;
				else Blocked = list.profiles;
				pendingLists.Remove(m.Type);
				if (pendingLists.Count == 0)
				{
					FriendsLoaded = true;
					NotifyRefresh();
				}
				break;
			}
			case "FriendsRequestReceived":
			{
				string id = m.GetString(0);
				if (!Requests.Any(p => p.id == id))
				{
					Requests.Add(new FriendProfile() { id = id, username = m.GetString(1), is_online = true });
					NotifyRefresh();
				}
				break;
			}
			case "FriendsOnlineStatus":
			{
				string id = m.GetString(0);
				// A notice with no availability counts as available, as ChallengeClient reads it.
				bool available = (m.Count > 1) ? m.GetBoolean(1) : true;
				bool wasBusy = busy.Contains(id);
				if (available) busy.Remove(id); else busy.Add(id);
				FriendProfile friend = FindContact(id);
				if (friend != null && m.Count > 2)
				{
					friend.is_online = m.GetBoolean(2);
				}
				Messenger.Broadcast(MessengerEventsEnum.FRIENDS_ONLINE_CHANGED, MessengerMode.DONT_REQUIRE_LISTENER);
				if (wasBusy == available)
				{
					Messenger<string>.Broadcast(MessengerEventsEnum.FRIEND_IN_BATTLE_CHANGED, id, MessengerMode.DONT_REQUIRE_LISTENER);
				}
				break;
			}
			case "FriendsProfileChanged":
			{
				PublicProfile profile = new PublicProfile();
				profile.ParseFromMessage(m);
				UpdatedProfile = profile;
				UpdatedClan = profile.clan;
				FriendProfile contact = FindContact(profile.id);
				if (contact != null)
				{
					contact.username = profile.username;
				}
				Messenger<string>.Broadcast(MessengerEventsEnum.FRIEND_PROFILE_REFRESH, profile.id, MessengerMode.DONT_REQUIRE_LISTENER);
				Messenger<string>.Broadcast(MessengerEventsEnum.FRIEND_CLAN_REFRESH, profile.id, MessengerMode.DONT_REQUIRE_LISTENER);
				break;
			}
			case "FriendsRefresh":
				ListRefresh();
				break;
		}
	}
}
