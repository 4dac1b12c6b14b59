/*
 * Holds the string names of account messages, grouped under the existing Receive comment, with
 * most requests paired with an answer name. It also holds the names of the device, social and user
 * tables, and has no state or logic.
 */
namespace Model
{
    public class Account
    {
        // Receive
        public const string OLD_SESSION_LOGOUT    = "AccountOldSessionLogout";
        public const string UPDATE_SOCIAL_ID      = "AccountUpdateSocialId";
        public const string UPDATE_SOCIAL_ID_ANSWER = "AccountUpdateSocialIdAnswer";

        public const string LINK_SOCIAL = "AccountLinkSocial";
        public const string LINK_SOCIAL_ANSWER = "AccountLinkSocialAnswer";

        public const string LINK_SOCIAL_PROFILE = "AccountLinkSocialProfile";

        public const string IS_LINKED = "AccountIsLinked";
        public const string IS_LINKED_ANSWER = "AccountIsLinked";

        public const string LINK_RESTORE = "AccountLinkRestore";
        public const string LINK_RESTORE_ANSWER = "AccountLinkRestoreAnswer";

        /// <summary>
        /// These table names are private, so only code inside this class can use them.
        /// </summary>
        private const string USERS_ID_MAPPING_TABLE_NAME = "DeviceUsers";
        private const string USERS_SOCIAL_MAPPING_TABLE_NAME = "SocialUsers";
        private const string USERS_TABLE_NAME = "Users";

    }
}
