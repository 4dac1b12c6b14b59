using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;

/// <summary>
/// The player's clan as the lobby keeps it, and the clan actions the screens ask for.
/// Once the session and the profile are up, a player in a clan asks for it ("ClanLoadPlayer" with
/// the clan id, answered with the Clan); a screen asks again the same way when a quest or a box
/// starts or ends. The actions come as Messenger events: CLAN_JOIN (clan id) sends "ClanJoin",
/// CLAN_JOIN_REQUEST (clan id) "ClanJoinRequest", CLAN_INVITE (player id) "ClanInvite", CLAN_KICK
/// (player id) "ClanKick", CLAN_LEAVE "ClanLeave", CLAN_ACCEPT_INVITATION (clan) answers yes to
/// that clan's invitation in the inbox. The lobby's answers and notices:
/// "ClanJoinAnswer" (a Model.Clans.MessageResult, then the Clan on success), "ClanCreate" (the
/// new Clan), "ClanJoinRequestAccepted" (the Clan that took the player in), "ClanLeave" and
/// "ClanKicked" (the player is out), "ClanTerminate" (the clan is gone), "ClanKick" (a member id
/// that is out), "ClanUpdateInfo" (the new ClanInfo), "ClanUpdatePlayerInfo" (the player's
/// PlayerClan), "ClanPromotePlayer" / "ClanDemotePlayer" (a member id) and "ClanBoxUpdate"
/// (a ClanBoxUpdate). The clan's members' availability comes with the friends' notice
/// "FriendsOnlineStatus" (id, available[, online]).
/// </summary>
public class ClanManager : MonoBehaviour
{
	public static ClanManager Instance { get; private set; }

	/// <summary>
	/// The player's clan, or null when the player is in none or it has not come yet.
	/// </summary>
	public Clan clan { get; private set; }

	/// <summary>
	/// True once the clan the profile names has come (at once for a player in no clan).
	/// </summary>
	public bool clan_loaded { get; private set; }

	[Lanes.Comment("Seconds a sent join request or invitation counts as recent, so it is not sent again")]
	public float recentActivitySeconds = 300f;

	Dictionary<string, DateTime> activity = new Dictionary<string, DateTime>();

	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_JOIN, Join);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_JOIN_REQUEST, JoinRequest);
		Messenger<Clan>.AddListener(MessengerEventsEnum.CLAN_ACCEPT_INVITATION, AcceptInvitation);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_INVITE, Invite);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_KICK, Kick);
		Messenger.AddListener(MessengerEventsEnum.CLAN_LEAVE, Leave);
		StartCoroutine(OnEnableCoroutine());
	}

	void OnDisable()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_JOIN, Join);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_JOIN_REQUEST, JoinRequest);
		Messenger<Clan>.RemoveListener(MessengerEventsEnum.CLAN_ACCEPT_INVITATION, AcceptInvitation);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_INVITE, Invite);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_KICK, Kick);
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_LEAVE, Leave);
		if (ClientSession.instance)
		{
			ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	IEnumerator OnEnableCoroutine()
	{
		while (!ClientSession.instance || !PlayerProfile.Instance || PlayerProfile.Instance.data == null || PlayerProfile.Instance.data.pub == null)
			yield return null;

		ClientSession.instance.OnMessage += OnMessage;
		Load();
	}

	/// <summary>
	/// Asks for the clan the profile names; with none there is nothing to wait for.
	/// </summary>
	public void Load()
	{
		PlayerClan playerClan = PlayerProfile.Instance.data.pub.clan;
		if (playerClan != null && !string.IsNullOrEmpty(playerClan.id))
		{
			ClientSession.instance.Send(Model.Clans.LOAD_PLAYER_CLAN, playerClan.id);
		}
		else
		{
			clan = null;
			clan_loaded = true;
		}
	}

	/// <summary>
	/// True while a join request or an invitation named key ("joinrequest" + clan id, "invite" +
	/// player id) was sent less than recentActivitySeconds ago. A join request the profile still
	/// holds counts too.
	/// </summary>
	public bool recentActivity(string key)
	{
		DateTime sent;
		if (activity.TryGetValue(key, out sent) && (DateTime.UtcNow - sent).TotalSeconds < recentActivitySeconds)
			return true;

		const string joinRequest = "joinrequest";
		return key.StartsWith(joinRequest) && PlayerProfile.IsLoaded && PlayerProfile.Instance.data.clanRequests != null
			&& PlayerProfile.Instance.data.clanRequests.Contains(key.Substring(joinRequest.Length));
	}

	void AddActivity(string key)
	{
		activity[key] = DateTime.UtcNow;
	}

	/// <summary>
	/// True when the player's clan inbox holds an invitation from that clan.
	/// </summary>
	public bool playerHasInvitation(Clan invitingClan)
	{
		return FindInvitation(invitingClan) != null;
	}

	ClanInboxMessage FindInvitation(Clan invitingClan)
	{
		if (invitingClan == null || invitingClan.info == null || !InboxManager.Instance)
			return null;
		return InboxManager.Instance.FirstOrDefault(m => m.msg == Model.Clans.INBOX_INVITE
			&& m.sender != null && m.sender.clan != null && m.sender.clan.id == invitingClan.info.id);
	}

	void Join(string clanId)
	{
		ClientSession.instance.Send(Model.Clans.JOIN, clanId);
	}

	void JoinRequest(string clanId)
	{
		AddActivity("joinrequest" + clanId);
		ClientSession.instance.Send(Model.Clans.JOIN_REQUEST, clanId);
	}

	void AcceptInvitation(Clan invitingClan)
	{
		ClanInboxMessage invitation = FindInvitation(invitingClan);
		if (invitation == null)
		{
			Debug.LogWarning("ClanManager.AcceptInvitation: no invitation from " + (invitingClan != null && invitingClan.info != null ? invitingClan.info.id : "<null>"));
			return;
		}
		ClanInboxMessageAnswer answer = new ClanInboxMessageAnswer();
		answer.msg = invitation;
		answer.accept = true;
		ClientSession.instance.Send(Message.Build(Model.Clans.INBOX_MESSAGE_ANSWER, answer));
	}

	void Invite(string playerId)
	{
		AddActivity("invite" + playerId);
		ClientSession.instance.Send(Model.Clans.INVITE, playerId);
	}

	void Kick(string playerId)
	{
		ClientSession.instance.Send(Model.Clans.KICK, playerId);
	}

	void Leave()
	{
		ClientSession.instance.Send(Model.Clans.LEAVE);
	}

	void OnMessage(Message m)
	{
		switch (m.Type)
		{
			case Model.Clans.LOAD_PLAYER_CLAN:
				SetClan(ParseClan(m, 0));
				Messenger.Broadcast(MessengerEventsEnum.CLAN_DATA_LOADED, MessengerMode.DONT_REQUIRE_LISTENER);
				Messenger.Broadcast(MessengerEventsEnum.CLAN_INFO_UPDATED, MessengerMode.DONT_REQUIRE_LISTENER);
				Messenger.Broadcast(MessengerEventsEnum.CLAN_QUEST_REFRESH, MessengerMode.DONT_REQUIRE_LISTENER);
				Messenger.Broadcast(MessengerEventsEnum.CLAN_BOX_REFRESH, MessengerMode.DONT_REQUIRE_LISTENER);
				break;

			case Model.Clans.JOIN_ANSWER:
			{
				var result = (Model.Clans.MessageResult)m.GetInt(0);
				if (result == Model.Clans.MessageResult.Success)
				{
					Joined(ParseClan(m, 1), MessengerEventsEnum.CLAN_JOINED);
				}
				else
				{
					Debug.LogWarning("ClanManager: join refused: " + result);
					if (DynamicPanelsController.Instance)
					{
						DynamicPanelsController.Instance.showError(result == Model.Clans.MessageResult.ClanFull ? "TID_CLAN_ERROR_CLAN_FULL" : "TID_CLAN_ERROR_GENERIC", 3f, true);
					}
				}
				break;
			}

			case Model.Clans.JOIN_REQUEST_ACCEPTED:
				Joined(ParseClan(m, 0), MessengerEventsEnum.CLAN_JOINED);
				break;

			case Model.Clans.CREATE_CLAN:
				Joined(ParseClan(m, 0), MessengerEventsEnum.CLAN_CREATED);
				break;

			case Model.Clans.LEAVE:
			case Model.Clans.KICKED:
			case Model.Clans.TERMINATE:
				Left();
				break;

			case Model.Clans.KICK:
				if (clan != null)
				{
					string id = m.GetString(0);
					clan.members.RemoveAll(p => p.id == id);
					clan.co_admins.Remove(id);
					clan.elders.Remove(id);
					Messenger.Broadcast(MessengerEventsEnum.CLAN_DATA_LOADED, MessengerMode.DONT_REQUIRE_LISTENER);
				}
				break;

			case Model.Clans.UPDATE_INFO:
				if (clan != null)
				{
					ClanInfo info = new ClanInfo();
					info.ParseFromMessage(m);
					clan.info = info;
					if (PlayerProfile.Instance.data.pub.clan != null)
					{
						Model.Clans.updatePlayerClanInfo(PlayerProfile.Instance.data, info);
					}
					Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_BANNER_SELECTED, info.banner, MessengerMode.DONT_REQUIRE_LISTENER);
					Messenger.Broadcast(MessengerEventsEnum.CLAN_INFO_UPDATED, MessengerMode.DONT_REQUIRE_LISTENER);
				}
				break;

			case Model.Clans.UPDATE_PLAYER_CLAN_INFO:
			{
				PlayerClan playerClan = new PlayerClan();
				playerClan.ParseFromMessage(m);
				PlayerProfile.Instance.data.pub.clan = playerClan;
				Messenger.Broadcast(MessengerEventsEnum.CLAN_INFO_UPDATED, MessengerMode.DONT_REQUIRE_LISTENER);
				break;
			}

			case Model.Clans.PROMOTE_PLAYER:
			case Model.Clans.DEMOTE_PLAYER:
				if (clan != null)
				{
					string id = m.GetString(0);
					PublicProfile member = clan.members.FirstOrDefault(p => p.id == id);
					if (member != null)
					{
						bool promote = m.Type == Model.Clans.PROMOTE_PLAYER;
						if (promote) Model.Clans.promote(clan, member); else Model.Clans.demote(clan, member);
						Messenger<string>.Broadcast(promote ? MessengerEventsEnum.CLAN_PROMOTE : MessengerEventsEnum.CLAN_DEMOTE, id, MessengerMode.DONT_REQUIRE_LISTENER);
					}
				}
				break;

			case Model.Clans.CLAN_BOX_UPDATE:
				if (clan != null)
				{
					ClanBoxUpdate update = new ClanBoxUpdate();
					update.ParseFromMessage(m);
					Model.Clans.UpdateClanBox(clan.clanBox, update);
					Messenger.Broadcast(MessengerEventsEnum.CLAN_BOX_REFRESH, MessengerMode.DONT_REQUIRE_LISTENER);
				}
				break;

			case "FriendsOnlineStatus":
				if (clan != null && m.Count > 2)
				{
					string id = m.GetString(0);
					PublicProfile member = clan.members.FirstOrDefault(p => p.id == id);
					if (member != null)
					{
						member.is_online = m.GetBoolean(2);
						Messenger<string, bool>.Broadcast(MessengerEventsEnum.CLAN_MEMBER_ONLINE_STATUS, id, member.is_online, MessengerMode.DONT_REQUIRE_LISTENER);
					}
				}
				break;
		}
	}

	static Clan ParseClan(Message m, uint offset)
	{
		Clan parsed = new Clan();
		parsed.ParseFromMessage(m, ref offset);
		return parsed;
	}

	void SetClan(Clan newClan)
	{
		clan = newClan;
		clan_loaded = true;
	}

	/// <summary>
	/// The player is in newClan now: the profile names it with the player's role, the join date is
	/// today, the player's pending join requests are void.
	/// </summary>
	void Joined(Clan newClan, MessengerEventsEnum joinedEvent)
	{
		SetClan(newClan);

		PlayerProfileData profile = PlayerProfile.Instance.data;
		PlayerClan playerClan = new PlayerClan();
		playerClan.id = newClan.info.id;
		playerClan.name = newClan.info.name;
		playerClan.banner = newClan.info.banner;
		playerClan.credentials = Model.Clans.getUserCredentials(newClan, profile.pub.id);
		profile.pub.clan = playerClan;
		profile.clanJoinDate = CurrentServerTime.Instance != null ? CurrentServerTime.Instance.now() : DateTime.UtcNow;
		profile.clanRequests.Clear();
		activity.Clear();

		Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_BANNER_SELECTED, playerClan.banner, MessengerMode.DONT_REQUIRE_LISTENER);
		Messenger.Broadcast(joinedEvent, MessengerMode.DONT_REQUIRE_LISTENER);
		Messenger.Broadcast(MessengerEventsEnum.CLAN_CHANGED, MessengerMode.DONT_REQUIRE_LISTENER);
		Messenger.Broadcast(MessengerEventsEnum.CLAN_DATA_LOADED, MessengerMode.DONT_REQUIRE_LISTENER);
	}

	void Left()
	{
		SetClan(null);
		PlayerProfile.Instance.data.pub.clan = null;

		Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_BANNER_SELECTED, Model.Clans.NO_BANNER, MessengerMode.DONT_REQUIRE_LISTENER);
		Messenger.Broadcast(MessengerEventsEnum.CLAN_YOU_LEFT, MessengerMode.DONT_REQUIRE_LISTENER);
		Messenger.Broadcast(MessengerEventsEnum.CLAN_CHANGED, MessengerMode.DONT_REQUIRE_LISTENER);
	}
}
