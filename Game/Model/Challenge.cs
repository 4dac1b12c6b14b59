/*
 * Names the challenge messages: open broadcasts and direct requests with their answers, cancels
 * and accept, reject or ready replies, plus the room assignment and availability states sent back.
 * Each value is written out in full rather than built from a shared prefix.
 */
using ServiceMessages;

namespace Model
{
    class Challenge
    {
        //incoming
        public const string BROADCAST = "ChallengeBroadcast";
        /// <summary>
        /// The answer and cancel names reuse the base message name with a suffix, so broadcast and
        /// request flows follow the same pattern.
        /// </summary>
        public const string BROADCAST_ANSWER = "ChallengeBroadcastAnswer";
        public const string BROADCAST_CANCEL = "ChallengeBroadcastCancel";
        public const string BROADCAST_CANCEL_ANSWER = "ChallengeBroadcastCancelAnswer";
        public const string REQUEST = "ChallengeRequest";
        public const string REQUEST_ANSWER = "ChallengeRequestAnswer";
        public const string REQUEST_CANCEL = "ChallengeRequestCancel";
        public const string REQUEST_ACCEPTED = "ChallengeRequestAccepted";
        public const string REQUEST_REJECTED = "ChallengeRequestRejected";
        public const string REQUEST_READY = "ChallengeRequestReady";
        // outgoing
        public const string ASSIGN_ROOM = "ChallengeAssignRoom";
        /// <summary>
        /// These broadcast status names mirror the direct AVAILABLE, BUSY and IN_BATTLE states
        /// below, with "Broadcast" inserted.
        /// </summary>
        public const string BROADCAST_AVAILABLE = "ChallengeBroadcastAvailable";
        public const string BROADCAST_BUSY = "ChallengeBroadcastBusy";
        public const string BROADCAST_IN_BATTLE = "ChallengeBroadcastInBattle";
        public const string AVAILABLE = "ChallengeAvailable";
        public const string BUSY = "ChallengeBusy";
        public const string IN_BATTLE = "ChallengeInBattle";
        /// <summary>
        /// The notification and its answer form their own pair, separate from REQUEST and
        /// REQUEST_ANSWER.
        /// </summary>
        public const string REQUEST_NOTIFICATION = "ChallengeRequestNotification";
        public const string REQUEST_NOTIFICATION_ANSWER = "ChallengeRequestNotificationAnswer";
    }
}
