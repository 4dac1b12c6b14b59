/*
 * Gathers message-name strings for friend actions, integer codes for search results, and data
 * table names.
 */
using Common;
using Messages;
using ServiceMessages;

namespace Model
{
    public class Friends
    {
        /// <summary>
        /// Most action names have a matching name ending in "Answer"; senders and handlers must use
        /// the same strings.
        /// </summary>
        public const string IS_FRIEND = "FriendsIsFriend";
        public const string REQUEST = "FriendsRequest";
        public const string REQUEST_ANSWER = "FriendsRequestAnswer";
        public const string LIST_REQUESTS = "FriendsListRequests";
        public const string LIST_REQUESTS_ANSWER = "FriendsListRequestsAnswer";
        public const string CANCEL_REQUEST = "FriendsCancelRequest";
        public const string CANCEL_REQUEST_ANSWER = "FriendsCancelRequestAnswer";
        public const string ACCEPT_REQUEST = "FriendsAcceptRequest";
        public const string ACCEPT_REQUEST_ANSWER = "FriendsAcceptRequestAnswer";
        public const string DECLINE_REQUEST = "FriendsDeclineRequest";
        public const string DECLINE_REQUEST_ANSWER = "FriendsDeclineRequestAnswer";
        public const string LIST = "FriendsList";
        public const string LIST_ANSWER = "FriendsListAnswer";
        public const string BLOCK = "FriendsBlock";
        public const string BLOCK_ANSWER = "FriendsBlock";
        public const string LIST_BLOCKED = "FriendsListBlocked";
        public const string LIST_BLOCKED_ANSWER = "FriendsListBlockedAnswer";
        public const string UNFRIEND = "FriendsUnfriend";
        public const string UNFRIEND_ANSWER = "FriendsUnfriendAnswer";
        public const string SEARCH = "FriendsSearch";
        public const string SEARCH_ANSWER = "FriendsSearchAnswer";

        /// <summary>
        /// Search outcome codes run from 0 to 4 and are compared by value, so their numbers must
        /// stay the same on both ends of a message.
        /// </summary>
        public const int SEARCH_RESULT_NOT_FOUND = 0;
        public const int SEARCH_RESULT_FOUND = 1;
        public const int SEARCH_RESULT_FRIEND = 2;
        public const int SEARCH_RESULT_BLOCKED = 3;
        public const int SEARCH_RESULT_HIDDEN = 4;

        public const string SEARCH_FACEBOOK = "FriendsSearchFacebook";
        public const string SEARCH_FACEBOOK_ANSWER = "FriendsSearchFacebookAnswer";
        public const string LIST_PROFILES = "FriendsListProfiles";
        public const string LIST_RANKING = "FriendsListRanking";
        public const string PROFILE = "FriendsProfile";
        public const string PROFILE_ANSWER = "FriendsProfileAnswer";
        public const string ONLINE_STATUS = "FriendsOnlineStatus";
        public const string REQUEST_RECEIVED = "FriendsRequestReceived";
        public const string REFRESH = "FriendsRefresh";
        public const string PROFILE_CHANGED = "FriendsProfileChanged";

		public const string DEV_CHEAT_FAKE_FRIENDS = "FriendsDevCheatFakeFriends";

        /// <summary>
        /// These table names are private, so only code inside Friends can use them.
        /// </summary>
        private const string REQUEST_TABLE_NAME = "FriendRequests";
		private const string FRIENDS_TABLE_NAME = "Friends";
		private const string USERS_TABLE_NAME = "Users";
		private const string USERS_SOCIAL_MAPPING_TABLE_NAME = "SocialUsers";
		private const string USERS_FRIEND_CODE_TABLE_NAME = "FriendCodes";
    }
}
