/*
 * Turns a beep string into the key of the matching beep entry in the content, and names the beep
 * result and error messages.
 */
using Lanes;
using ServiceMessages;
using System.Linq;
using UnityEngine;

namespace Model
{
    class Beeping
    {
        private const string MESSAGE_PREFIX = "Beeping.";
        public const string BEEP_RECEIVED = MESSAGE_PREFIX + "BeepReceived";
        public const string BEEP_REWARD = MESSAGE_PREFIX + "BeepReward";
        public const string BEEP_ERROR = MESSAGE_PREFIX + "BeepError";
        /// <summary>
        /// Unlike the three names above, these error names carry no MESSAGE_PREFIX.
        /// </summary>
        public const string BEEP_ERROR_NOT_RECOGNIZED = "BeepErrorNotRecognized";
        public const string BEEP_ERROR_EXPIRED = "BeepErrorExpired";
        public const string BEEP_ERROR_DUPLICATE = "BeepErrorDuplicate";
        public const string BEEP_ERROR_REWARD_NOT_FOUND = "BeepErrorRewardNotFound";

        public static string ValidateBeep(string beepString, MetaContentParser content)
        {
            int separator = beepString.IndexOf(':');
            if (separator < 0)
            {
                return string.Empty;
            }
            if (beepString.Substring(0, separator) != "titanbrawl")
            {
                return string.Empty;
            }
            separator = beepString.LastIndexOf('/');
            if (separator < 0)
            {
                return string.Empty;
            }

            var beepingId = beepString.Substring(separator + 1);

            if (string.IsNullOrEmpty(beepingId))
            {
                return string.Empty;
            }

            var beepEntryPair = content.beeps.FirstOrDefault(pair => pair.Value.beepingId == beepingId);
            return beepEntryPair.Key;
        }

    }

}
