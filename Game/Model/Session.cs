/*
 * Names the string keys for login responses, checksum updates, server notices and maintenance, and
 * received messages.
 */
using ServiceMessages;

namespace Model
{
    public class Session
    {
        public const string LOGIN_RESPONSE   = "LoginResponse";
        public const string CHECKSUM_UPDATED = "ChecksumUpdated";
        public const string SERVER_NOTICE    = "Notice";
        public const string SERVER_MAINTENANCE = "ServerMaintenance";
        public const string MESSAGE_RECEIVED = "Received";
    }
}
