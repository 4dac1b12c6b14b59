/*
 * Holds the shared clan rules: string message keys, enums for access, roles and results, and
 * static helpers that read or change the Clan, PlayerProfileData, quest and box objects passed to
 * them. Role checks resolve a user id against clan.admin, then co_admins, then elders, then
 * members. Clan boss quests run in a cycle: ValidateClanQuest rolls a finished quest into
 * prevClanQuest and schedules the next round from globals, CommitQuestStatus merges one player's
 * reported boss health into the clan quest and returns a ClanQuestUpdate that UpdateQuestStatus
 * applies to another copy, and CheckQuestReward turns unexpired reward events into clan coins.
 * Clan boxes follow the same pattern through ValidateClanBox, CommitClanBox and UpdateClanBox,
 * with skull thresholds read from nine global keys. Many helpers read DateTime.UtcNow themselves,
 * so their results depend on when they are called.
 */
using ServiceMessages;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using InGame.Utils;
using Lanes;

namespace Model
{
	public static class Clans
	{
		public enum ChatMessageType
		{
			PlainText,
		}
		
		/// <summary>
		/// Clan visibility, mapped to a text id by Visibility and passed to
		/// CredentialsUtils.CanSendInvites.
		/// </summary>
		public enum Access 
		{
			PUBLIC,
			PRIVATE,
			HIDDEN
		}
		
		/// <summary>
		/// The declared order is not a rank order: CO_ADMIN has a lower numeric value than MEMBER,
		/// so comparing these values with &lt; or &gt; does not rank roles.
		/// </summary>
		public enum Credentials
		{
			NOT_MEMBER,
			CO_ADMIN,
			MEMBER,
			ADMIN,
			ELDER
		}
		
		/// <summary>
		/// Each member is a separate bit, so several changes can be OR-combined into one value;
		/// Nothing (zero) means no field changed.
		/// </summary>
		[System.Flags]
		public enum UpdateInfo
		{
			Nothing = 0x00,
			Name = 0x01,
			Banner = 0x02,
			Description = 0x04,
			Visibility = 0x08,
			Flag = 0x10
		}
		
		/// <summary>
		/// Values are given explicitly, so reordering the members does not change the numbers they
		/// carry.
		/// </summary>
		public enum MessageResult
		{
			Success=0,
			InternalError=1,
			ClanFull=2,
			ClanNotFound=3,
			InvalidRequest=4,
			AlreadyInAClan=5,
			BadCredentials=6
		}
		
		public const string DEV_CHEAT_BOSS_MISSION = "Clan_DEV_CHEAT_BOSS_MISSION";
		public const string DEV_CHEAT_CLAN_QUEST_UPDATE = "Clan_DEV_CHEAT_CLAN_QUEST_UPDATE";
		public const string DEV_CHEAT_CLAN_BOX_UPDATE = "Clan_DEV_CHEAT_CLAN_BOX_UPDATE";
		
		public const string CLAN_RANK_POSITION = "ClanRank";
		public const string CLAN_RANK_LIST = "ClanRankList";
	
		//-----------------------------------------
		
		public const string JOIN = "ClanJoin";
		
		/// <summary>
		/// Message keys for joining, answering and listing join requests; every key in this block
		/// begins with "Clan".
		/// </summary>
		public const string JOIN_ANSWER = "ClanJoinAnswer";
		public const string JOIN_REQUEST = "ClanJoinRequest";
		public const string JOIN_REQUEST_ACCEPTED = "ClanJoinRequestAccepted";
		public const string JOIN_REQUEST_LIST = "ClanJoinRequestList";
		
		public const string LEAVE = "ClanLeave";
		
		public const string KICK = "ClanKick";
		public const string KICKED = "ClanKicked";
		
		public const string LOAD_CLAN = "ClanLoad";
		public const string LOAD_PLAYER_CLAN = "ClanLoadPlayer";
		public const string LOAD_CLAN_ANSWER = "ClanLoadAnswer";
		public const string LOAD_CLAN_CANCEL = "ClanLoadCancel";
		
		public const string SEARCH_CLAN = "ClanSearch";
		public const string SUGGEST_CLAN = "ClanSuggest";
		
		public const string UPDATE_INFO = "ClanUpdateInfo";
		
		public const string PROMOTE_PLAYER = "ClanPromotePlayer";
		public const string DEMOTE_PLAYER = "ClanDemotePlayer";
		
		public const string INVITE = "ClanInvite";
		public const string INBOX = "ClanInbox";
		public const string INBOX_READ = "ClanInboxRead";
		
		public const string CHAT_READ = "ClanChatRead";
		
		public const string INBOX_ANSWER = "ClanInboxAnswer";
		public const string INBOX_MESSAGE_ANSWER = "ClanInboxMessageAnswer";
		
		public const string CREATE_CLAN = "ClanCreate";
		public const string TERMINATE = "ClanTerminate";
		
		public const string UPDATE_PLAYER_CLAN_INFO = "ClanUpdatePlayerInfo";
		
		public const string FRIEND_CLAN_CHANGED = "ClanFriendClanChanged";
		
		public const string CHAT_LOG = "ClanGetChatLog";
		public const string CHAT_SPEAK = "ClanChatSpeak";
		public const string NEW_CHAT_MESSAGE = "ClanChatNew";
		public const string NEW_INBOX_MESSAGE = "ClanInboxNew";
		public const string DELETE_INBOX_MESSAGES = "ClanInboxDelete";
		
		public const string START_CLAN_QUEST = "ClanQuestStart";
		public const string PAY_TO_RETRY_QUEST = "ClanQuestPayToRetry";
		public const string PAY_TO_FIGHT_QUEST = "ClanQuestPayToFight";
		public const string CLAIM_QUEST_REWARD = "ClanClaimQuestReward";
		public const string UPDATE_CHECK_QUEST = "UpdateCheckQuest";
		public const string CLAN_QUEST_ATTEMPT_START = "ClanQuestAttemptStart";
		public const string CLAN_QUEST_ATTEMPT_END = "ClanQuestAttemptReturn";
				
		public const string CLAN_BOX_UPDATE = "ClanBoxUpdate";
		public const string CLAIM_BOX_REWARD = "ClanClaimBoxReward";
		public const string UPDATE_CHECK_BOX = "ClanUpdateCheckBox";
		
		/// <summary>
		/// Inbox message kinds carried in ClanInboxMessage.msg; InboxToDBMsg and
		/// SpammableMessageCode switch on these exact strings, so changing one changes how stored
		/// and incoming messages are classified.
		/// </summary>
		public const string INBOX_REQUEST = "Request";
		public const string INBOX_INVITE = "Invite";
		public const string INBOX_GEMS = "Gems";
		public const string INBOX_SPOILS = "Spoils";
		public const string INBOX_CLAN_CREATED = "ClanCreated";
		public const string INBOX_CLAN_BANNER_UPDATE = "ClanBanner";
		public const string INBOX_CLAN_DESCRIPTION_UPDATE = "ClanDescription";
		public const string INBOX_CLAN_VISIBILITY_UPDATE = "ClanVisibility";
		public const string INBOX_MEMBER_CREDENTIALS = "MemberCredentials";
		public const string INBOX_MEMBER_JOINED = "MemberJoined";
		public const string INBOX_MEMBER_LEFT = "MemberLeft";
		public const string INBOX_MEMBER_KICKED = "MemberKicked";
		public const string INBOX_PLAYER_KICKED = "PlayerKicked";
		public const string INBOX_PLAYER_LEFT = "PlayerLeft";
		public const string INBOX_CLAN_TERMINATED = "ClanTerminated";		// sent to clan members on clan destroy
		public const string INBOX_CLAN_PLAYER_TERMINATED = "ClanPlayerTerminated";	// sent to player on forced clan leave because clan was destroyed
		public const string INBOX_DEV_GEMS = "DevGems";
		public const string INBOX_DEV_TEXT = "DevText";
		
		/// <summary>
		/// Banner part counts; NO_BANNER is a banner string with three dash-separated zero parts.
		/// </summary>
		public const int BANNER_MAX_FRAMES = 6;
		public const int BANNER_MAX_ICONS = 15;
		public const int BANNER_MAX_BG = 17;
		public const string NO_BANNER = "0-0-0";
		
		/// <summary>
		/// Used with ParseExact and InvariantCulture for CLAN_BOSS_FIRST_DATE and
		/// CLAN_BOX_FIRST_DATE: 24-hour time with seconds, then day/month/year, with quoted
		/// separators so the current culture cannot replace them. A global in any other layout
		/// makes ParseExact throw FormatException.
		/// </summary>
		public const string DATE_FORMAT = "HH':'mm':'ss dd'/'MM'/'yyyy";
		
		/// <summary>
		/// Private codes whose member names, through ToString, are the strings InboxToDBMsg
		/// returns, so renaming a member changes those stored strings.
		/// </summary>
		enum ServiceRoomMessageCodes
		{
			JOIN_REQUEST,
			INFO,
			CREDENTIALS,
			VISIBILITY,
			INVITE,
			GEMS,
			PLAYER_INFO,

			DEV_GEMS,
			DEV_TEXT,
			SPOILS,
		}
		
		/// <summary>
		/// Collapses the fine-grained inbox kinds into the coarser codes: the three clan-update
		/// kinds, clan creation and member joining all become INFO, while leaving, kicks and
		/// terminations become PLAYER_INFO. A string that matches no case is returned unchanged, so
		/// "Foo" gives "Foo", and a null string falls to the default and comes back as null.
		/// </summary>
		public static string InboxToDBMsg(string inboxMsg)
		{
			switch (inboxMsg)
			{
				case INBOX_REQUEST: return ServiceRoomMessageCodes.JOIN_REQUEST.ToString();
				case INBOX_INVITE: return ServiceRoomMessageCodes.INVITE.ToString();
				case INBOX_GEMS: return ServiceRoomMessageCodes.GEMS.ToString();
				case INBOX_CLAN_CREATED: return ServiceRoomMessageCodes.INFO.ToString();
				case INBOX_CLAN_BANNER_UPDATE: return ServiceRoomMessageCodes.INFO.ToString();
				case INBOX_CLAN_DESCRIPTION_UPDATE: return ServiceRoomMessageCodes.INFO.ToString();
				case INBOX_CLAN_TERMINATED: return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
				case INBOX_CLAN_VISIBILITY_UPDATE: return ServiceRoomMessageCodes.INFO.ToString();
				case INBOX_MEMBER_CREDENTIALS: return ServiceRoomMessageCodes.CREDENTIALS.ToString();
				case INBOX_MEMBER_JOINED: return ServiceRoomMessageCodes.INFO.ToString();
				case INBOX_MEMBER_LEFT: return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
				case INBOX_MEMBER_KICKED: return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
				case INBOX_PLAYER_KICKED: return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
				case INBOX_PLAYER_LEFT: return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
				case INBOX_CLAN_PLAYER_TERMINATED: return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
				case INBOX_DEV_GEMS: return ServiceRoomMessageCodes.DEV_GEMS.ToString();
				case INBOX_DEV_TEXT: return ServiceRoomMessageCodes.DEV_TEXT.ToString();
				case INBOX_SPOILS: return ServiceRoomMessageCodes.SPOILS.ToString();

				default: return inboxMsg;
			}
		}
		
		//-----------------------------------------
		
		public static bool CanManage(PlayerProfileData admin)
		{
			// A player with no clan is refused before the role is asked about; admin.pub itself
			// must not be null.
			return admin.pub.clan != null && CredentialsUtils.CanManage(admin.pub.clan.credentials);
		}
		
		public static bool CanSendInvites(PlayerProfileData admin, Clans.Access clanType)
		{
			// Same null-clan guard as CanManage; the clan access type is handed on so the role
			// rule can depend on it.
			return admin.pub.clan != null && CredentialsUtils.CanSendInvites(admin.pub.clan.credentials, clanType);
		}
		
		public static bool isAdmin(string admin, string clan_admin)
		{
			// Plain string equality, so two null ids also count as a match.
			return admin == clan_admin;
		}
		
		public static bool hasClan(PublicProfile player)
		{
			if (player.clan == null)
				return false;
			return true;
		}
		
		public static bool isClanMate(Clan clan, PublicProfile player)
		{
			// Matches on id only; a null clan gives false without looking at player.
			return clan != null && clan.members.Any(u => u.id == player.id);
		}
		
		public static bool isClanMate(Clan clan, string friendId)
		{
			if (clan == null)
				return false;
			// List.Find returns null when no member has the id, which is turned into false.
			PublicProfile mate = clan.members.Find(u => u.id == friendId);
			return mate != null;
		}
		
		public static bool isInAnotherClan(Clan clan, PublicProfile player)
		{
			// Gives exactly the result of isClanMate(clan, player): true when the player's id is
			// in clan.members.
			return isClanMate(clan, player);
		}
		
		public static bool isMyClan(string clan_id, PublicProfile player)
		{
			if (player.clan == null)
				return false;
			return player.clan.id == clan_id;
		}
		
		public static bool hasCapacity(Clan clan)
		{
			// Strictly less than, so with maxCapacity 30 a clan of 29 has room and a clan of 30
			// does not.
			return clan.members.Count < clan.info.maxCapacity;
		}
		
		public static void updatePlayerClanInfo(PlayerProfileData player, ClanInfo info)
		{
			// Copies only name and banner into the player's clan summary; player.pub.clan must
			// already be set.
			player.pub.clan.name = info.name;
			player.pub.clan.banner = info.banner;
		}
		
		public static void Validate(PlayerProfileData player)
		{
			if (player.pub.clan == null)
			{
			}
		}
		
		//-----------------------------------------
		
		public static string Role(Credentials role)
		{
			// Returns text ids; NOT_MEMBER and MEMBER both fall through to the member id.
			switch (role)
			{
				case Credentials.ADMIN: return "TID_GEN_LEADER";
				case Credentials.CO_ADMIN: return "TID_GEN_COLEADER";
				case Credentials.ELDER: return "TID_GEN_ELDER";
				default:				return "TID_GEN_MEMBER";
			}
		}
		public static string Visibility(Access access)
		{
			// Any value outside the enum also falls through to the public id.
			switch (access)
			{
				case Access.HIDDEN: return "TID_GEN_HIDEN";
				case Access.PRIVATE: return "TID_GEN_PRIVATE";
				case Access.PUBLIC: default: return "TID_GEN_PUBLIC";
			}
		}
		
		public static Credentials getUserCredentials(Clan clan, PublicProfile member)
		{
			return getUserCredentials(clan, member.id);
		}
		/// <summary>
		/// Checks admin first, then co-admins, then elders, and never returns NOT_MEMBER: an id
		/// outside the clan comes back as MEMBER. CredentialsOf(Clan, string) adds the membership
		/// check.
		/// </summary>
		public static Credentials getUserCredentials(Clan clan, string publicId)
		{
			if(clan.admin == publicId)
				return Credentials.ADMIN;
			if(clan.co_admins.Contains(publicId))
				return Credentials.CO_ADMIN;
			if(clan.elders.Contains(publicId))
				return Credentials.ELDER;
			return Credentials.MEMBER;
		}
		
		/// <summary>
		/// Sums elo only for members whose season equals the current season, so stale ratings count
		/// as zero. Example: members with elo 1200 in this season and 900 in an earlier one give
		/// 1200. Season.Current is evaluated again for each member with a fresh UtcNow.
		/// </summary>
		public static int getClanScore(Clan clan, MetaContentParser content)
		{
			int score = 0;
			foreach (var player in clan.members)
			{
				// clan score should only be counted for this season
				if (player.season == Season.Current(content, System.DateTime.UtcNow))
				{
					score += player.elo;
				}
			}
			return score;
		}
		
		/// <summary>
		/// Moves a plain member up to elder and an elder up to co-admin; the admin and co-admins
		/// are left unchanged and false is returned. The id is added whether or not it appears in
		/// clan.members.
		/// </summary>
		public static bool promote(Clan clan, PublicProfile profile)
		{
			if(clan.admin == profile.id)
				return false;
			if(clan.co_admins.Contains(profile.id))
				return false;
			if(clan.elders.Contains(profile.id))
			{
				clan.elders.Remove(profile.id);
				// Rebuilding through a HashSet keeps an id from being listed twice; the list is
				// replaced by a new object, and its order afterwards may differ from before.
				var hsCoAdmins = new HashSet<string>(clan.co_admins);
				hsCoAdmins.Add(profile.id);
				clan.co_admins = hsCoAdmins.ToList();
				return true;
			}
			var hsElders = new HashSet<string>(clan.elders);
			hsElders.Add(profile.id);
			clan.elders = hsElders.ToList();
			return true;
		}
		/// <summary>
		/// The reverse of promote: a co-admin becomes an elder, an elder becomes a plain member,
		/// and the admin or a plain member gives false with no change.
		/// </summary>
		public static bool demote(Clan clan, PublicProfile profile)
		{
			if(clan.admin == profile.id)
				return false;
			if(clan.co_admins.Contains(profile.id))
			{
				clan.co_admins.Remove(profile.id);
				var hsElders = new HashSet<string>(clan.elders);
				hsElders.Add(profile.id);
				clan.elders = hsElders.ToList();
				return true;
			}
			if(clan.elders.Contains(profile.id))
			{
				clan.elders.Remove(profile.id);
				return true;
			}
			return false;
		}
		
		//-----------------------------------
		// Clan quest

		public enum QuestRequestResult
		{
			OK,
			InternalError,
			LockTaken,
			OnWaitTime,
			JustJoinedClan,
			TimedOut
		};
		
		public static Bundle GetContributionBonus(string userId, ClanQuestProgress progress, MetaContentParser content)
		{
			// Ranks contributors by contribution, highest first, with a 0-based rank. Example:
			// contributions 500, 300 and 100 give the 300 contributor rank 1 and the key
			// "bossContributorTop1". OrderByDescending is stable, so tied users keep their list
			// order.
			var contribs = progress.contribution.OrderByDescending(c => c.contribution);
			
			int rank = contribs.IndexOf(c => c.userId == userId);
			// A user with no contribution entry gets no bonus.
			if (rank < 0)
				return null;

			return RewardForTopContributor(rank, content);
		}
		
		public static Bundle RewardForTopContributor(int top, MetaContentParser content)
		{
			// Looks up the rank-specific bundle first and falls back to "bossContributorDefault";
			// if neither key exists the result is null.
			string key = "bossContributorTop" + top;
			if (!content.bundles.ContainsKey(key))
			{
				if (!content.bundles.ContainsKey("bossContributorDefault"))
					return null;
				else
					return content.bundles["bossContributorDefault"];
			}
			else
				return content.bundles[key];
		}
		
		/// <summary>
		/// Collects the player's unclaimed rewards from the current and previous clan quests
		/// </summary>
		public static bool CheckQuestReward(PlayerProfileData playerProfile, Clan clan, MetaContentParser content, ref Bundle reward)
		{
			// reward is added to in place and must not be null. lastCheck is the later of the last
			// reward check and the join date, so a player never collects for events before
			// joining. The previous quest counts only if it changed after lastCheck and the player
			// joined no later than its start; only that quest adds the contribution-rank bonus.
			// Nothing here advances clanQuestLastCheck, so a second call with the same profile
			// collects the same rewards again.
			bool rewardUpdated = false;
			if (playerProfile.pub.clan != null && clan.members.Any(m => m.id == playerProfile.pub.id))	// get rewards only for current clan
			{
				DateTime lastCheck = playerProfile.clanQuestLastCheck > playerProfile.clanJoinDate ? playerProfile.clanQuestLastCheck : playerProfile.clanJoinDate;	// time of the last reward check / quest ended/started
				
				if (clan.prevClanQuest != null && !string.IsNullOrEmpty(clan.prevClanQuest.id)
					&& lastCheck < clan.prevClanQuest.lastUpdated && playerProfile.clanJoinDate <= clan.prevClanQuest.started)
				{	// player was in clan when that quest ended
					rewardUpdated |= GetQuestReward(lastCheck, clan.prevClanQuest, content, ref reward);
					
					// prev clan quest bonus reward
					Bundle contributionBonus = GetContributionBonus(playerProfile.pub.id, clan.prevClanQuest, content);
					// AddAssign is called even when the bonus is null; only a non-null bonus marks
					// the reward as updated.
					reward.AddAssign(contributionBonus);
					if (contributionBonus != null)
						rewardUpdated = true;
				}
				
				if (clan.clanQuest != null && lastCheck < clan.clanQuest.lastUpdated && playerProfile.clanJoinDate <= clan.clanQuest.started)
				{//player was in clan when quest started
					rewardUpdated |= GetQuestReward(lastCheck, clan.clanQuest, content, ref reward);
				}
			}
			return rewardUpdated;
		}

		/// <summary>
		/// Determines if clan quest reward level has been added since last check
		/// </summary>
		public static bool CheckQuestLevelUp(DateTime lastCheck, Clan clan)
		{
			// test, if level up happened after last reward update
			if (clan.clanQuest != null && lastCheck < clan.clanQuest.lastUpdated)
			{
				// Only events newer than lastCheck are examined, and the first one with a
				// different boss id returns true; events carrying the current id do not count.
				foreach (var re in clan.clanQuest.rewardEvents.Where(re => lastCheck < re.timestamp))
				{
					if (re.id != clan.clanQuest.id)	// rewards are levels of 1 boss fight (re-runs will have new id), so old ids mean new level
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts a reward event only if it is newer than lastCheck and younger than
		/// CLAN_BOSS_REWARD_EXPIRES_HOURS (default 24). The events are grouped by boss fight id,
		/// and each event adds the clanCoins entry at its milestone index from that fight's
		/// bossReward bundle. Example: events for one fight at milestones 0 and 2 add that bundle's
		/// clanCoins[0] and clanCoins[2]. now is captured once, so every event is compared against
		/// the same instant.
		/// </summary>
		public static bool GetQuestReward(DateTime lastCheck, ClanQuestProgress progress, MetaContentParser content, ref Bundle reward)
		{
			bool rewardUpdated = false;
            var now = DateTime.UtcNow;
			var expiration = TimeSpan.FromHours(content.Globals.GetFloat("CLAN_BOSS_REWARD_EXPIRES_HOURS", 24));
			var rewardEvents = progress.rewardEvents.Where(re => lastCheck < re.timestamp && now - re.timestamp < expiration);

			// separate levels of requested quest
			var perBossFightReward = rewardEvents.GroupBy(re => re.id).Select(g => InGame.Utils.Tuple.Create(g.OrderBy(re => re.milestone), content.bossFights[g.Key]));
			foreach (var completed in perBossFightReward)
			{
				Lanes.MetaContentParser.BossFight bossFight = completed.Item2;
				// retrieve the all possible rewards for the level
				Bundle bundle = content.bundles[bossFight.bossReward];
				var allRewardsClan = bundle.clanCoins;

				// go through each reward in per-level repeats
				foreach (var re in completed.Item1)
				{
					reward.clanCoins.Add(allRewardsClan[re.milestone]);
					rewardUpdated = true;
				}
			}
			return rewardUpdated;
		}

		/// <summary>
		/// Same role order as getUserCredentials, but an id that is not in clan.members gives
		/// NOT_MEMBER.
		/// </summary>
		public static Credentials CredentialsOf(Clan clan, string userId)
		{
			return clan.admin == userId ? Credentials.ADMIN
				: clan.co_admins.Contains(userId) ? Credentials.CO_ADMIN
				: clan.elders.Contains(userId) ? Credentials.ELDER
				: clan.members.Any(u => u.id == userId) ? Credentials.MEMBER
				: Credentials.NOT_MEMBER;
		}
		
		/// <summary>
		/// ExtendedClanInfo is checked without a member list, so any id that is not admin, co-admin
		/// or elder gives MEMBER.
		/// </summary>
		public static Credentials CredentialsOf(ExtendedClanInfo clan, string userId)
		{
			return clan.admin == userId ? Credentials.ADMIN
				: clan.co_admins.Contains(userId) ? Credentials.CO_ADMIN
				: clan.elders.Contains(userId) ? Credentials.ELDER
				: Credentials.MEMBER;
		}

		/// <summary>
		/// Categories for de-duplicating inbox messages; their names become part of the grouping
		/// keys built by SpammableMessageCode.
		/// </summary>
		internal enum SpammableMessage
		{
			NotSpammable,
			Visibility,
			Description,
			Banner,
			Credentials,
			UserAddedOrLeft,
			JoinRequest,
			Invitation
		}

		public static IEnumerable<ClanInboxMessage> FindSpammed(IEnumerable<ClanInboxMessage> msgs, double timeMargin)
		{
			// Sorts newest first and then groups by spam key; GroupBy keeps source order inside
			// each group, so each group stays newest first, as the per-group scan needs. A message
			// with no sender is keyed with "<null>" as its user part.
			return msgs.OrderByDescending(o => o.timestamp).GroupBy(m => SpammableMessageCode(m.msg, m.sender != null ? m.sender.id : "<null>")).SelectMany(g => FindSpammed(timeMargin, g));
		}

		/// <summary>
		/// Join and leave messages share one key per user, so a user joining and then leaving
		/// inside the margin counts as a repeat. Visibility, description and banner keys ignore the
		/// sender and apply clan-wide. Credentials, join requests and invites are keyed per user.
		/// Every other type maps to NotSpammable and is never returned.
		/// </summary>
		private static string SpammableMessageCode(string msgType, string userId)
		{
			switch (msgType)
			{
			case INBOX_MEMBER_LEFT:
			case INBOX_MEMBER_JOINED:
				return SpammableMessage.UserAddedOrLeft + ":" + userId;
			case INBOX_CLAN_VISIBILITY_UPDATE:
				return SpammableMessage.Visibility.ToString();
			case INBOX_CLAN_DESCRIPTION_UPDATE:
				return SpammableMessage.Description.ToString();
			case INBOX_CLAN_BANNER_UPDATE:
				return SpammableMessage.Banner.ToString();
			case INBOX_MEMBER_CREDENTIALS:
				return SpammableMessage.Credentials + ":" + userId;
			case INBOX_REQUEST:
				return SpammableMessage.JoinRequest + ":" + userId;
			case INBOX_INVITE:
				return SpammableMessage.Invitation + ":" + userId;
			default:
				return SpammableMessage.NotSpammable.ToString();
			}
		}

		/// <summary>
		/// Walks a newest-first group. Each head is kept; following messages newer than head minus
		/// timeMargin are yielded as spam. The message that ends a run is consumed by the break,
		/// and the outer MoveNext then makes the message after it the next head. Example: margin 10
		/// with timestamps 100, 95, 92, 80, 75, 70 yields 95 and 92, breaks at 80, takes 75 as head
		/// and yields 70. This is an iterator, so nothing runs until the result is enumerated.
		/// </summary>
		private static IEnumerable<ClanInboxMessage> FindSpammed(double timeMargin, IGrouping<string, ClanInboxMessage> g)
		{
			if (g.Key != SpammableMessage.NotSpammable.ToString())
				using (var i = g.GetEnumerator())
					while (i.MoveNext())
					{
						var head = i.Current;
						while (i.MoveNext())
						{
							var msg = i.Current;
							if (msg.timestamp > head.timestamp - timeMargin)
								yield return msg;
							else
								break;
						}
					}
		}

		/// <summary>
		/// Applies a ClanQuestUpdate built by CommitQuestStatus to another copy of the quest. The
		/// contribution is overwritten rather than added to, because the update carries the user's
		/// running total. The reward event is appended with no duplicate check, so applying the
		/// same update twice stores that event twice.
		/// </summary>
		internal static void UpdateQuestStatus(ClanQuestProgress clanQuest, ClanQuestUpdate update)
		{
			if (clanQuest != null && update != null)
			{
				clanQuest.id = update.id;
				clanQuest.lastUpdated = update.lastUpdated;
				clanQuest.bossHealth = update.bossHealth;

				var contrib = clanQuest.contribution.FirstOrDefault(c => c.userId == update.contribution.userId);
				if (contrib != null)
					contrib.contribution = update.contribution.contribution;
				else
					clanQuest.contribution.Add(update.contribution.Copy());

				if (update.rewardEvent != null)
					clanQuest.rewardEvents.Add(update.rewardEvent.Copy());
			}
		}

		/// <summary>
		/// All three checks compare against clanQuest.started: the quest has begun, the player
		/// joined before it began, and the player's last check came before it began. Only then is
		/// the battle counter cleared.
		/// </summary>
		public static void CheckClanQuestUpdated(ClanQuestProgress clanQuest, PlayerProfileData playerProfile)
		{
			if(playerProfile == null)
				return;
			
			if (clanQuest != null)
			{
				// if player didn't see the current quest, counter should be reset (even if player is not in expedition)
				if (DateTime.UtcNow > clanQuest.started && playerProfile.clanJoinDate < clanQuest.started && playerProfile.clanQuestLastCheck < clanQuest.started)
				{
					playerProfile.clanQuestBattles = 0;
				}
			}
		}

		public static void RemoveLock(Clan clan)
		{
			// Clearing the current user is enough to unlock, because IsClanQuestLocked returns
			// false for an empty user before it looks at the timestamp.
			clan.clanQuestLock = DateTime.MinValue;
			clan.clanQuestCurrentUser = string.Empty;
		}
		
		/// <summary>
		/// The lock holds while a user is set and no more than CLAN_BOSS_LOCK_TIME seconds (default
		/// 420) have passed since clanQuestLock, boundary included. Example: taken 400 seconds ago
		/// means locked; 421 seconds ago means free.
		/// </summary>
		public static bool IsClanQuestLocked(Clan clan, MetaContentParser content, DateTime now)
		{
			if (string.IsNullOrEmpty(clan.clanQuestCurrentUser))
				return false;
			
			var lockMax = TimeSpan.FromSeconds(content.Globals.GetFloat("CLAN_BOSS_LOCK_TIME", 420));
			return now - clan.clanQuestLock <= lockMax;
		}
		
		/// <summary>
		/// Returns null unless the user, the user's quest and the clan quest are all set. The steps
		/// run in order: credit damage, emit milestone events, take the reported health, advance
		/// the boss if it died, prune expired events, then count the battle. The fight for
		/// clanQuest.id is read first so the level advance starts from the fight the user actually
		/// fought.
		/// </summary>
		internal static ClanQuestUpdate CommitQuestStatus(Clan clan, PlayerProfileData user, MetaContentParser content)
		{
			var clanQuest = clan.clanQuest;
			
			if (user != null && user.clanQuest != null && clanQuest != null)
			{
				var update = new ClanQuestUpdate();
				if (clanQuest.id == user.clanQuest.id && clanQuest.bossHealth >= 0 // if user is in same level
					&& clanQuest.bossHealth >= user.clanQuest.bossHealth)	// and if user's boss health is not higher (if boss is dead while a clan member didn't update, we won't let them reset the boss)
				{
					// The damage credited is the drop from the server's health to the user's.
					// Example: server 1000 and user 700 add 300 to the user's contribution.
					float diff = clanQuest.bossHealth - user.clanQuest.bossHealth;
					var userContrib = clanQuest.contribution.FirstOrDefault(c => c.userId == user.pub.id);
					if (userContrib != null)
					{
						userContrib.contribution += diff;
						update.contribution = userContrib.Copy();
					}
					else
					{
						update.contribution = new ClanQuestContribution { userId = user.pub.id, contribution = diff };
						clanQuest.contribution.Add(update.contribution.Copy());
					}
				}
				
				var currentBossFight = content.bossFights[clanQuest.id];
				var milestoneStr = content.Globals.GetString("BOSSFIGHT_REWARD_MILESTONES", "50,25,0");
				var milestonesStr = TextUtils.RemoveChars(milestoneStr, ' ').Split(',');
				// Milestones are percentages of max health, parsed with InvariantCulture so the
				// decimal separator does not depend on locale. The default "50,25,0" gives 0.5,
				// 0.25 and 0.
				float[] milestones = milestonesStr.Select(s => float.Parse(s, CultureInfo.InvariantCulture) / 100).ToArray(); // in relative damage
				for (var i = 0; i < milestones.Length; ++i)
				{
					float mark = milestones[i] * clanQuest.bossHealthMax;
					// A milestone fires when the server's health was above the mark, or not yet
					// set (negative), and the user's health is at or below it. Example: max 2000
					// gives marks 1000, 500 and 0; a report of 0 against a server 600 crosses 500
					// and 0 and adds events 1 and 2. update.rewardEvent keeps only the last event
					// added, here milestone 2.
					if ((clanQuest.bossHealth < 0 || clanQuest.bossHealth > mark) && (user.clanQuest.bossHealth <= mark))
					{
						var re = new ClanQuestRewardEvent() { id = clanQuest.id, repeat = clanQuest.repeat, milestone = i, timestamp = DateTime.UtcNow };
						clanQuest.rewardEvents.Add(re);
						update.rewardEvent = re.Copy();
					}
				}
				
				// This is overwritten only for the same boss id, and only when the server's health is
				// not set yet (negative) or the reported health is no higher than the server's, so a
				// stale report cannot heal the boss.
				if (clanQuest.id == user.clanQuest.id && (clanQuest.bossHealth < 0 || clanQuest.bossHealth >= user.clanQuest.bossHealth))
					clanQuest.bossHealth = user.clanQuest.bossHealth;
				clanQuest.lastUpdated = DateTime.UtcNow;
				
				// transition to new clan boss
				if (user.clanQuest.bossHealth == 0)
				{
					// A reported health of exactly 0 advances to the lowest level above the
					// current one within the same round; if there is none, the same fight is run
					// again and repeat is incremented.
					var nextBossFight = content.bossFights.Values.Where(b => b.round == currentBossFight.round && b.level > currentBossFight.level).OrderBy(b => b.level).FirstOrDefault();
					if (nextBossFight == null)
						nextBossFight = currentBossFight;       // game ending - repeat on the same level
					
					// InitBossFight must come first: StartBossFight multiplies whatever
					// bossHealthMax holds, so calling it without a fresh base would compound the
					// member scaling.
					InitBossFight(clanQuest, nextBossFight);
					
					StartBossFight(clan, content, DateTime.UtcNow);
					if (nextBossFight == currentBossFight)
					{	// repeated
						clanQuest.repeat++;
					}
				}
				
				update.id = clanQuest.id;
				update.lastUpdated = clanQuest.lastUpdated;
				update.bossHealth = clanQuest.bossHealth;

				// remove expired reward events
				var expiration = TimeSpan.FromHours(content.Globals.GetFloat("CLAN_BOSS_REWARD_EXPIRES_HOURS", 24));
				// Drops events older than CLAN_BOSS_REWARD_EXPIRES_HOURS; the update already holds
				// its copy of any event added above.
				clanQuest.rewardEvents = clanQuest.rewardEvents.Where(re => DateTime.UtcNow - re.timestamp < expiration).ToList();

				// update quest attempts
				if (user.clanQuestLastTaken > DateTime.MinValue)
				{
					// A battle is counted only while clanQuestLastTaken is set; past
					// CLAN_BOSS_FREE_BATTLES (default 3), PayToFightQuest charges and resets
					// clanQuestLastTaken to MinValue when the user has enough gems, so the next
					// commit does not count a battle.
					++user.clanQuestBattles;
					if (user.clanQuestBattles > content.Globals.GetInt("CLAN_BOSS_FREE_BATTLES", 3))
						PayToFightQuest(content, user);		// server has already charged user at first battle of free 3
				}

				return update;
			}
			return null;
		}

		// boss fight set to specified
		public static void InitBossFight(ClanQuestProgress clanQuest, MetaContentParser.BossFight nextBossFight)
		{
			// Sets the unscaled base health; StartBossFight applies the member-count scaling
			// afterwards.
			clanQuest.id = nextBossFight.id;
			clanQuest.bossHealthMax = nextBossFight.bossBaseHp;
			clanQuest.bossHealth = clanQuest.bossHealthMax;
		}

		public static void StartBossFight(Clan clan, MetaContentParser content, DateTime now)
		{
			// Scales the current bossHealthMax in place and refills health, so each call compounds
			// the scaling onto the previous value.
			clan.clanQuest.levelStarted = now;
			// adjust hp according to number of clan members
			clan.clanQuest.bossHealthMax = GetBossHealth(clan.clanQuest.bossHealthMax, clan.members.Count, content);
			clan.clanQuest.bossHealth = clan.clanQuest.bossHealthMax;
		}

		public static MetaContentParser.BossFight GetCurrentBossFight(DateTime now, MetaContentParser content, DateTime countStart, TimeSpan roundLength, out int roundN)
		{
			var diffFromStart = now - countStart;
			// roundN is the number of whole round lengths since countStart. Example: a 7-day round
			// and now 15 days after the start give 2. A time before countStart gives a negative
			// roundN.
			roundN = (int)Math.Floor((double)diffFromStart.Ticks / (double)roundLength.Ticks);
			// Rounds are indexed by their position among the distinct round values in ascending
			// order, not by the value itself, so gaps in round numbers do not shift the schedule.
			// Within the chosen round, LinqEx.FirstInOrder picks a fight by level.
			return LinqEx.FirstInOrder(content.bossFights.Values.GroupBy(f => f.round).OrderBy(g => g.Key).ElementAtChecked(roundN), f => f.level);
		}

		public static MetaContentParser.BossFight GetCurrentBossFight(DateTime now, MetaContentParser content, out int roundN)
		{
			// Reads the schedule from globals with no defaults; the date string must match
			// DATE_FORMAT.
			string firstDateStr = content.Globals.GetString("CLAN_BOSS_FIRST_DATE");
			var boss1StartDate = DateTime.ParseExact(firstDateStr, DATE_FORMAT, CultureInfo.InvariantCulture);
			var bossRoundLength = TimeSpan.FromDays(content.Globals.GetFloat("CLAN_BOSS_ROUND_LENGTH_DAYS"));
			return GetCurrentBossFight(now, content, boss1StartDate, bossRoundLength, out roundN);
		}

		public static float GetBossHealth(float baseHP, int members, MetaContentParser content)
		{
			float minCoeff = content.Globals.GetFloat("CLAN_BOSS_MINIMUM_HP_MULTIPLIER", 1);
			int clanInitialCapacity = content.Globals.GetInt("CLAN_INITIAL_CAPACITY");
			// Interpolates linearly, so one member gets minCoeff and CLAN_INITIAL_CAPACITY members
			// get 1, and more members than that go above 1. Example: minCoeff 0.4, capacity 21 and
			// 11 members give 0.4 + 10 × 0.6 / 20 = 0.7, so 10000 base HP becomes 7000. With the
			// default minCoeff of 1 the factor is always 1.
			float coeff = minCoeff + (members - 1) * (1 - minCoeff) / (clanInitialCapacity - 1);
			return baseHP * coeff;
		}

		internal static bool ValidateClanQuest(MetaContentParser content, Clan clan)
		{
			// GetInt defaults to 0 here, so a missing CLAN_BOSS_REWARD_EXPIRES_HOURS also disables
			// the quest, while the other readers fall back to 24 hours.
			if (content.Globals.GetInt("CLAN_BOSS_REWARD_EXPIRES_HOURS", 0) == 0)	// clan quest disabled
				return false;
			
			if (clan != null)
			{
				var rewardExpiration = TimeSpan.FromHours(content.Globals.GetFloat("CLAN_BOSS_REWARD_EXPIRES_HOURS", 24));
				
				DateTime now = DateTime.UtcNow;
				// Returns true when the clan was changed. A missing or finished quest is rolled
				// into prevClanQuest and a new one is scheduled. Otherwise only the start-up
				// scaling and the expiry of old rewards can change anything.
				if (clan.clanQuest == null || clan.clanQuest.finished < now)
				{
					if (clan.clanQuest != null)
					{
						RemoveOldMemberContributions(clan);	// remove members that have left before moving
						clan.clanQuest.contribution.ForEach(contrib => contrib.contribution = Math.Max(contrib.contribution, 0));	// discard unused damage
						RemoveOldRewards(clan.clanQuest, rewardExpiration);	// discard expired unclaimed rewards
						clan.prevClanQuest = clan.clanQuest.Copy();
						// Stamping the copy's lastUpdated with now lets CheckQuestReward see that
						// the previous quest changed after each member's last check.
						clan.prevClanQuest.lastUpdated = DateTime.UtcNow;
					}
					else
						clan.prevClanQuest = null;
					
					string firstDateStr = content.Globals.GetString("CLAN_BOSS_FIRST_DATE");
					var boss1StartDate = DateTime.ParseExact(firstDateStr, DATE_FORMAT, CultureInfo.InvariantCulture);
					var bossRoundLength = TimeSpan.FromDays(content.Globals.GetFloat("CLAN_BOSS_ROUND_LENGTH_DAYS"));
					var bossFightDuration = TimeSpan.FromDays(content.Globals.GetFloat("CLAN_BOSS_FIGHT_DURATION_DAYS"));
					
					// determine current clan boss fight
					int roundN;
					Lanes.MetaContentParser.BossFight nextBossFight = GetCurrentBossFight(now, content, boss1StartDate, bossRoundLength, out roundN);
					
					// determine dates
					DateTime timeStarted = boss1StartDate + TimeSpan.FromTicks(bossRoundLength.Ticks * roundN);
					DateTime timeFinished = timeStarted + bossFightDuration;
					// Moves to the next round if this round's fight window has already closed or
					// it would start before the previous quest finished. Example: a 7-day round
					// and a 3-day fight at start + 11 days give round 1 (days 7 to 10), which has
					// closed, so round 2 starts on day 14. nextBossFight was already picked with
					// the round number before this step.
					if (now > timeFinished || (clan.prevClanQuest != null && timeStarted < clan.prevClanQuest.finished))
					{
						roundN++;
						timeStarted = boss1StartDate + TimeSpan.FromTicks(bossRoundLength.Ticks * roundN);
						timeFinished = timeStarted + bossFightDuration;
					}
					
					// init
					clan.clanQuest = new ClanQuestProgress();
					InitBossFight(clan.clanQuest, nextBossFight);
					
					clan.clanQuest.started = timeStarted;
					clan.clanQuest.finished = timeFinished;
					clan.clanQuest.lastUpdated = now;
					// A quest scheduled for the future is left unscaled, with levelStarted at
					// MinValue, until a later call finds its start time reached.
					if (clan.clanQuest.started <= now)
					{
						StartBossFight(clan, content, now);
					}
					else
					{
						clan.clanQuest.levelStarted = DateTime.MinValue;
					}
					return true;
				}
				
				// if the battle started
				bool dirty = false;
				// levelStarted earlier than started marks a scheduled quest that has not been
				// scaled yet; the first call after its start time scales it and reports a change.
				if (now >= clan.clanQuest.started && clan.clanQuest.levelStarted < clan.clanQuest.started)
				{
					StartBossFight(clan, content, now);
					dirty = true;
				}
				dirty |= RemoveOldRewards(clan.clanQuest, rewardExpiration);
				dirty |= RemoveOldRewards(clan.prevClanQuest, rewardExpiration);

				return dirty;
			}
			return false;
		}

		public static void RemoveOldMemberContributions(Clan clan)
		{
			// Keeps only the contributions whose user id is still in clan.members.
			clan.clanQuest.contribution = clan.clanQuest.contribution.Where(c => clan.members.Any(m => m.id == c.userId)).ToList();
		}
		
		/// <summary>
		/// Reports whether any event was removed so callers can tell the quest changed; a null
		/// quest reports no change.
		/// </summary>
		private static bool RemoveOldRewards(ClanQuestProgress clanQuest, TimeSpan rewardExpiration)
		{
			if (clanQuest != null)
			{
				var updatedRewardEvents = clanQuest.rewardEvents.Where(re => DateTime.UtcNow - re.timestamp < rewardExpiration);
				if (!updatedRewardEvents.SequenceEqual(clanQuest.rewardEvents))
				{
					clanQuest.rewardEvents = updatedRewardEvents.ToList();
					return true;
				}
			}
			return false;
		}
		
		public static int CostToRetryQuest(MetaContentParser content, PlayerProfileData profile, DateTime now)
		{
			bool ended;
			return CostToRetryQuest(content, profile, now, out ended);
		}
		
		private static int CostToRetryQuest(MetaContentParser content, PlayerProfileData profile, DateTime now, out bool ended)
		{
			var lastQuestStart = profile.clanQuestLastTaken;
			var dt = now - lastQuestStart;
			var waitTime = TimeSpan.FromHours(content.Globals.GetFloat("CLAN_BOSS_WAIT_HOURS", 0));
			// The remaining wait in seconds is CLAN_BOSS_WAIT_HOURS (default 0) minus the time
			// since clanQuestLastTaken. Example: a 4-hour wait taken 1 hour ago leaves 10800
			// seconds, which Economy.Cost prices with the retry multiplier and exponent. ended is
			// true while that remainder is zero or positive.
			double cost = (waitTime - dt).TotalSeconds;
			ended = cost >= 0;
			return Economy.Cost((int)cost, content.Globals.GetFloat("TIME_COST_CLAN_BOSS_RETRY_MULTIPLIER"), content.Globals.GetFloat("TIME_COST_CLAN_BOSS_RETRY_EXPONENT"));
		}
		
		internal static void PayToRetryQuest(MetaContentParser content, PlayerProfileData profile, DateTime now)
		{
			bool ended;
			int cost = CostToRetryQuest(content, profile, now, out ended);
			// Gems are charged only when the player can afford the cost and ended is true;
			// otherwise nothing changes. Resetting clanQuestLastTaken to MinValue clears the wait.
			if (profile.gems >= cost)
			{
				if (ended)
				{
					profile.clanQuestLastTaken = DateTime.MinValue;
					Profile.SubstractGems(profile, cost, "Spend_RetryBoss");
				}
			}
		}
		
		public static int CostToFightQuest(MetaContentParser Content, PlayerProfileData profile)
		{
			// A flat price from CLAN_BOSS_COST_FIGHT_EXTRA_BATTLES, default 50.
			return Content.Globals.GetInt("CLAN_BOSS_COST_FIGHT_EXTRA_BATTLES", 50);
		}
		
		internal static void PayToFightQuest(MetaContentParser content, PlayerProfileData profile)
		{
			int cost = CostToFightQuest(content, profile);
			// Without enough gems nothing happens; otherwise the reset to MinValue means the next
			// CommitQuestStatus does not count a battle.
			if (profile.gems >= cost)
			{
				profile.clanQuestLastTaken = DateTime.MinValue;    // use next attempt
				Profile.SubstractGems(profile, cost, "Spend_RetryBoss");
			}
		}
		
		//-----------------------------------
		// Clan boxes

		// Other base time for "firstDateStr", so boxes don't need to run in sync with boss fights
		private static void InitClanEvent(string firstDateStr, TimeSpan roundLength, TimeSpan duration, DateTime timePrevFinished, out int roundNumber, out DateTime timeStarted, out DateTime timeFinished)
		{
			// Same round arithmetic as the boss schedule, for any clan event with its own base
			// date. Example: a 7-day round and a 10-day duration where the previous event finished
			// on day 10 and this round would start on day 7 cause a bump to day 14, so the events
			// never overlap.
			var now = DateTime.UtcNow;
			var firstDate = DateTime.ParseExact(firstDateStr, DATE_FORMAT, CultureInfo.InvariantCulture);
			var diff = now - firstDate;
			roundNumber = (int)Math.Floor((double)diff.Ticks / (double)roundLength.Ticks);
			timeStarted = firstDate + TimeSpan.FromTicks(roundLength.Ticks * roundNumber);
			timeFinished = timeStarted + duration;
			if (now > timeFinished || timeStarted < timePrevFinished)
			{
				roundNumber++;
				timeStarted = firstDate + TimeSpan.FromTicks(roundLength.Ticks * roundNumber);
				timeFinished = timeStarted + duration;
			}
		}
	
		public static bool ValidateClanBox(MetaContentParser content, Clan clan)
		{
			// Unlike the quest, GetInt here has no default argument.
			if (content.Globals.GetInt("CLAN_BOX_FEATURE") == 0)    // clan box feature disabled
				return false;

			if (clan != null)
			{
				DateTime now = DateTime.UtcNow;
				// Only a missing or finished box is replaced; the new box can start in the future,
				// and until then IsClanBoxOpen is false for it. Returns true only when a new box
				// was created.
				if (clan.clanBox == null || clan.clanBox.finished < now)
				{
					if (clan.clanBox != null)
					{
						clan.prevClanBox = clan.clanBox.Copy();
						clan.prevClanBox.lastUpdated = DateTime.UtcNow;
					}
					else
						clan.prevClanBox = null;
					
					string firstDateStr = content.Globals.GetString("CLAN_BOX_FIRST_DATE");
					var clanBoxRoundLength = TimeSpan.FromDays(content.Globals.GetFloat("CLAN_BOX_LENGTH_DAYS"));
					var clanBoxDuration = TimeSpan.FromDays(content.Globals.GetFloat("CLAN_BOX_DURATION_DAYS"));
					
					// determine dates
					DateTime timeStarted, timeFinished;
					int roundN;
					var prevClanBoxTimePrevEnd = clan.prevClanBox == null ? DateTime.MinValue : clan.prevClanBox.finished;
					InitClanEvent(firstDateStr, clanBoxRoundLength, clanBoxDuration, prevClanBoxTimePrevEnd, out roundN, out timeStarted, out timeFinished);
					
					// init
					clan.clanBox = new ClanBox();
					clan.clanBox.started = timeStarted;
					clan.clanBox.finished = timeFinished;
					clan.clanBox.lastUpdated = now;
					return true;
				}
			}
			return false;
		}
		
		// Get a count of skulls necessary to reach a certain clan box
		public static int GetClanBoxSkulls(MetaContentParser content, int boxIndex)
		{
			// boxIndex must be 0 to 8; any other index throws IndexOutOfRangeException.
			return content.Globals.GetInt(ClanBoxSkullRequirements[boxIndex]);
		}
		
		// Get the maximum clan box requirement index
		public static int GetClanBoxMaxSkulls(MetaContentParser content)
		{
			// Returns the skull count stored under the last requirement key, which is the amount
			// that fills the box.
			return content.Globals.GetInt(ClanBoxSkullRequirements.Last());
		}
		
		// Get the minimum clan box requirement index
		public static int GetClanBoxMinSkulls(MetaContentParser content)
		{
			// Returns the skull count stored under the first requirement key, the least a box
			// needs before it can be claimed.
			return content.Globals.GetInt(ClanBoxSkullRequirements.First());
		}

		// Configuration with globals
		static string[] ClanBoxSkullRequirements = new string[]
		    {
		    	"CLAN_BOX_SKULL_REQ_1",
		    	"CLAN_BOX_SKULL_REQ_2",
		    	"CLAN_BOX_SKULL_REQ_3",
		    	"CLAN_BOX_SKULL_REQ_4",
		    	"CLAN_BOX_SKULL_REQ_5",
		    	"CLAN_BOX_SKULL_REQ_6",
		    	"CLAN_BOX_SKULL_REQ_7",
		    	"CLAN_BOX_SKULL_REQ_8",
		    	"CLAN_BOX_SKULL_REQ_9"
		    };
		
		// Get the box index for a certain number of skulls
		public static int FindCurrentBoxIndex(MetaContentParser content, int skulls)
		{
			// Discards the two requirement values and keeps only the index.
			int requirement = 0;
			int prevMin = 0;
			return FindCurrentBoxIndex(content, skulls, ref requirement, ref prevMin);
		}
		
		// Get the box index for a certain number of skulls
		// and provide the skull requirement of the next box
		public static int FindCurrentBoxIndex(MetaContentParser content, int skulls, ref int minSkulls, ref int totalSkulls)
		{
			// Requirements are cumulative thresholds, and the result is the first index whose
			// threshold is above skulls. minSkulls ends as the threshold before it (0 for the
			// first box) and totalSkulls as its own. Example: thresholds 10, 30, 60 with 35 skulls
			// give index 2, minSkulls 30 and totalSkulls 60. Past the last threshold the index
			// clamps to 8, and the two values are the last two thresholds.
			int i = 0;
			minSkulls = 0;
			totalSkulls = 0;
			for (; i < ClanBoxSkullRequirements.Length; i++)
			{
				minSkulls = totalSkulls;
				totalSkulls = content.Globals.GetInt(ClanBoxSkullRequirements[i]);
				if (skulls < totalSkulls)
					break;
			}
			return (i < ClanBoxSkullRequirements.Length) ? i : ClanBoxSkullRequirements.Length - 1;
		}
		
		// Get the last fully completed box index for a certain number of skulls
		public static int FindClanBoxRewardIndex(MetaContentParser content, int skulls)
		{
			// Below the first requirement there is no reward, so this returns -1. Example:
			// requirements 10, 30, 60 with 35 skulls return 1. Values past the last requirement
			// clamp to the last index.
			if (skulls < content.Globals.GetInt(ClanBoxSkullRequirements[0]))
				return -1;
			
			// last completed + 1 = index of next one
			int i = 0;
			for (; i < ClanBoxSkullRequirements.Length; i++)
			{
				if (skulls < content.Globals.GetInt(ClanBoxSkullRequirements[i]))
					break;
			}
			// i is the first threshold not yet reached, so the last completed box is i - 1.
			return (i < ClanBoxSkullRequirements.Length) ? i - 1 : ClanBoxSkullRequirements.Length - 1;
		}
		
		public static int ClanBoxRewardCount
		{
			get
			{
				// One reward per requirement key, so nine.
				return ClanBoxSkullRequirements.Length;
			}
		}
		
		// Retrieves a bundle predetermined for a particular clan box reward index
		public static Bundle GetClanBoxReward(MetaContentParser content, int boxIndex)
		{
			// The index is clamped to 0 to 8. CLAN_BOX_FIRST_REWARD is split into all its letters
			// and all its digits, and the digits' number plus the index is appended to the
			// letters. Example: "clanbox1" with index 2 gives "clanbox3". Characters other than
			// letters and digits are dropped, and leading zeros are lost, so "box01" with index 1
			// gives "box2".
			int clampedIndex = Math.Max(0, Math.Min(boxIndex, ClanBoxSkullRequirements.Length - 1));
			var firstRewardStr = content.Globals.GetString("CLAN_BOX_FIRST_REWARD");
			var prefix = new string(firstRewardStr.Where(char.IsLetter).ToArray());
			int startNum = int.Parse(new string(firstRewardStr.Where(char.IsDigit).ToArray()));
			var itemName = "" + prefix + (startNum + clampedIndex);
			return content.bundles[itemName];
		}
		
		public static bool IsClanBoxOpen(ClanBox clanBox, DateTime now)
		{
			// Both bounds are strict, so at the exact start or finish instant the box is not open.
			return clanBox != null && clanBox.started < now && clanBox.finished > now;
		}
		
		public static bool IsClanBoxFull(ClanBox clanBox, DateTime now, MetaContentParser content)
		{
			if (IsClanBoxOpen(clanBox, now) && clanBox.skulls >= GetClanBoxMaxSkulls(content))
				return true;
			return false;
		}
		
		public static bool IsClanBoxFinished(ClanBox clanBox, DateTime now)
		{
			return clanBox != null && clanBox.finished < now;
		}
		
		public static bool CheckUserClanBox(PlayerProfileData profile)
		{
			// True when the player holds skulls of their own and is in a clan.
			return profile.clanBox != null && profile.pub.clan != null && profile.clanBox.skulls > 0;
		}

		public static void UpdateBoxCheck(PlayerProfileData playerProfile, int lastCheckSkulls, DateTime now)
		{
			playerProfile.clanBoxLastSkulls = lastCheckSkulls;
			playerProfile.clanBoxLastCheck = now;
		}
		
		public static bool CanClaimClanBox(Clan clan, PlayerProfileData profile, DateTime now, MetaContentParser content)
		{
			ClanBox ignored = null;
			return CanClaimClanBox(clan, profile, now, content, ref ignored);
		}
		
		public static bool CanClaimClanBox(Clan clan, PlayerProfileData profile, DateTime now, MetaContentParser content, ref ClanBox claimableClanBox)
		{
			// The open box can be claimed only once it is full. Between rounds (the previous box
			// has finished and the current one has not started), the previous box can be claimed.
			// The box must then hold at least the first requirement, the player must have joined
			// and last claimed before it started, and must have contributed. claimableClanBox
			// keeps the chosen box even when false is returned.
			claimableClanBox = null;
			if (clan != null)
			{
				// active contributions take priority
				if (IsClanBoxOpen(clan.clanBox, now))
				{
					if (clan.clanBox.skulls >= GetClanBoxMaxSkulls(content))
					{
						claimableClanBox = clan.clanBox;
					}
				}
				// previous contributions claimable by default, can get around client mod while current contribution is higher 
				else if (IsClanBoxFinished(clan.prevClanBox, now) && now < clan.clanBox.started)
				{
					claimableClanBox = clan.prevClanBox;
				}
				
				// enough skulls?
				if (claimableClanBox != null && claimableClanBox.skulls < GetClanBoxMinSkulls(content))
					return false;
				
				// no claim if user just joined
				if (claimableClanBox != null && profile.clanJoinDate < claimableClanBox.started && profile.clanBoxLastClaim < claimableClanBox.started
				    && claimableClanBox.contribution.Exists(c => c.userId == profile.pub.id))
				    return true;
			}
			return false;
		}
		
		public static bool UserContributedToClanBox(ClanBox clanBox, PlayerProfileData profile)
		{
			if (clanBox != null && clanBox.contribution.Exists(c => c.userId == profile.pub.id))
				return true;
			
			return false;
		}
		
		internal static ClanBoxUpdate CommitClanBox(Clan clan, PlayerProfileData user, MetaContentParser content)
		{
			var clanBox = clan.clanBox;
			
			if (user != null && user.clanBox != null && clanBox != null)
			{
				var update = new ClanBoxUpdate();
				
				// Skulls are added only for a player who joined before the box started, and only
				// while the box is open. The full user.clanBox.skulls is added to both the clan
				// total and the player's contribution, and the player's box is not cleared here,
				// so committing the same values twice counts them twice.
				if (user.clanJoinDate < clanBox.started && clanBox.started < DateTime.UtcNow && clanBox.finished > DateTime.UtcNow)
				{
					clanBox.skulls += user.clanBox.skulls;
					clanBox.lastUpdated = DateTime.UtcNow;
					
					int skullDiff = user.clanBox.skulls;
					var userContrib = clanBox.contribution.FirstOrDefault(c => c.userId == user.pub.id);
					if (userContrib != null)
					{
						userContrib.contribution += skullDiff;
						update.contribution = userContrib.Copy();
					}
					else
					{
						update.contribution = new ClanBoxContribution { userId = user.pub.id, contribution = skullDiff };
						clanBox.contribution.Add(update.contribution.Copy());
					}
				}
				// The totals are always returned; update.contribution stays null when nothing was
				// added.
				update.lastUpdated = clanBox.lastUpdated;
				update.skulls = clanBox.skulls;

				return update;
			}
			
			return null;
		}

		internal static void UpdateClanBox(ClanBox clanBox, ClanBoxUpdate update)
		{
			if (clanBox != null && update != null)
			{
				clanBox.lastUpdated = update.lastUpdated;
				clanBox.skulls = update.skulls;
				
				// The null check inside the lambda keeps the search from dereferencing a missing
				// contribution. With no contribution, only the totals are applied.
				var contrib = clanBox.contribution.FirstOrDefault(c => update.contribution != null && c.userId == update.contribution.userId);
				// The contribution carries the user's running total, so it replaces the stored
				// value rather than adding to it; a new user's entry is appended as a copy.
				if (contrib != null && update.contribution != null)
					contrib.contribution = update.contribution.contribution;
				else if (update.contribution != null)
					clanBox.contribution.Add (update.contribution.Copy());
			}
		}
	}
}
