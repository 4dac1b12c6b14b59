/*
 * Tracks a skull counter that, once it reaches a configured threshold, can be traded for a reward
 * bundle a limited number of times per period. Validate creates the state with a first expiry.
 * HasExpired rolls the period forward and resets the collected count. CollectBox checks fullness
 * and the remaining allowance, then zeroes the skulls and grants the reward.
 */
using System;
using Lanes;
using ServiceMessages;

namespace Model
{
	public class SkullBox
	{
		// Events
		public const string COLLECT_SKULL_BOX = "SkullBoxCollectBox";
		public const string SKULL_BOX_EXPIRED = "SkullBoxHasExpired";
		public const string SKULL_BOX_CAN_COLLECT = "SkullBoxCanCollect";

        public static void Validate(PlayerProfileData profile, MetaContentParser content)
        {
            if (profile.skull_box == null)
            {
                profile.skull_box = new ServiceMessages.SkullBox();
                profile.skull_box.expiration = DateTime.UtcNow.AddHours(content.Globals.GetInt("SKULL_BOX_ENDING_TIME", 24));
                profile.skull_box.box_collected = 0;
                profile.skull_box.skulls = 0;
            }
        }

        /// <summary>
        /// This check changes state once the expiry is reached: the next expiry is counted from
        /// now, not from the old expiry, and only the collected count is reset, so skulls carry
        /// over. Example: an expiry of 10:00 checked at 10:00 counts as expired.
        /// </summary>
        public static bool HasExpired(ServiceMessages.SkullBox skull_box, MetaContentParser content, DateTime now)
        {
            if (skull_box.expiration <= now)
            {
                skull_box.expiration = now.AddHours(content.Globals.GetInt("SKULL_BOX_ENDING_TIME", 24));
                skull_box.box_collected = 0;
                return true;
            }
            return false;
        }

        public static bool IsBoxFull(PlayerProfileData profile, MetaContentParser content)
        {
            return IsBoxFull(profile.skull_box, content);
        }

        public static bool IsBoxFull(ServiceMessages.SkullBox skull_box, MetaContentParser content)
        {
            return skull_box.skulls >= content.Globals.GetInt("SKULLS_TO_OPEN", 30);
        }

        public static bool CanCollect(ServiceMessages.SkullBox skull_box, MetaContentParser content)
        {
            if (!IsBoxFull(skull_box, content))
                return false;
            if (!MoreBoxesAvailable(skull_box, content))
                return false;
            return true;
        }

        public static Bundle GetRewardBundle(MetaContentParser content)
        {
            return content.bundles["skullbox_reward_bundle"];
        }

        public static bool CollectBox(PlayerProfileData profile, MetaContentParser content, ServiceMessages.SkullBox skull_box)
        {
            if (!CanCollect(skull_box, content))
                return false;

            // Update counters
            skull_box.box_collected++;
            // Skulls above the threshold are dropped: with 34 skulls and a threshold of 30 the
            // counter goes to 0.
            skull_box.skulls = 0;

            // Get reward
            Profile.Reward(GetRewardBundle(content), profile, content, "Earn_SkullBox");

            return true;
        }

        public static bool MoreBoxesAvailable(ServiceMessages.SkullBox skull_box, MetaContentParser content)
        {
            // With the default of 2, collecting is allowed while the count is 0 or 1.
            return skull_box.box_collected < content.Globals.GetInt("SKULL_BOXES_PER_DAY", 2);
        }
	}
}
