/*
 * Keeps a profile's achievement progress list in step with the content's achievement definitions
 * and runs each entry from progress to claim. Fill adds a zero-value entry for each content id the
 * profile lacks and re-sorts by id, and ValidateProfileAchievements first removes entries whose
 * ids content no longer defines. OnTrigger hands every entry to UpdateAchievement, which advances
 * the value through Quests.UpdateCondition until it reaches the goal, then clamps it and marks it
 * completed. Claim grants the content reward once through Profile.Reward. The index-based methods
 * address positions in the sorted profile list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using InGame;


using Lanes;

namespace Model
{
    public class Achievements
    {
        // Receive
        public const string CLAIM = "AchievementsClaim";
        public const string MARK_SEEN = "AchievementsMarkSeen";

        /// <summary>
        /// Two progress entries compare equal when their ids match.
        /// </summary>
        private class CompareAchievementsByID : IEqualityComparer<ServiceMessages.Achievement>
        {
            public bool Equals(ServiceMessages.Achievement a, ServiceMessages.Achievement b)
            {
                return a.id == b.id;
            }

            public int GetHashCode(ServiceMessages.Achievement a)
            {
                return a.GetHashCode();
            }
        }

        public static void FillNew(ServiceMessages.PlayerProfileData profile, MetaContentParser content)
        {
            // This replaces any existing list with an empty one sized to the content count, so
            // Fill then adds one entry per content achievement.
            profile.achievements = new List<ServiceMessages.Achievement>(content.achievements.Count);
            Fill(profile, content);
        }

        public static bool CanClaim(ServiceMessages.PlayerProfileData profile, MetaContentParser content, int index)
        {
            int count = content.achievements.Count;
            // Only an index at or past the content count is rejected, so the profile list is
            // expected to hold at least as many entries as content defines.
            if (index >= count)
            {
                return false;
            }

            return CanClaim(profile.achievements[index]);
        }

        public static bool CanClaim(ServiceMessages.Achievement achievement)
        {
            // An achievement is claimable only after it is completed and only until it is claimed,
            // so each reward is paid once.
            return !achievement.claimed && achievement.completed;
        }

        public static int GetGoal(ServiceMessages.Achievement achievement, MetaContentParser content)
        {
            return GetGoal(content.achievements[achievement.id], content);
        }

        public static int GetGoal(Achievement achievement, MetaContentParser content)
        {
            // The goal is the repeat count of the achievement's condition. It is 0 when there is
            // no definition or the condition key is unknown, and then any non-negative value
            // completes the achievement on its first update.
            return (achievement == null || !content.conditions.ContainsKey(achievement.condition))
                ? 0
                : content.conditions[achievement.condition].repeat;
        }

        public static ServiceMessages.Bundle GetReward(ServiceMessages.PlayerProfileData profile, MetaContentParser content, int index)
        {
            // Unlike Claim, this does no index check before reading the profile entry.
            ServiceMessages.Achievement achievement = profile.achievements[index];
            return content.achievements[achievement.id].reward;
        }

        public static void Claim(ServiceMessages.PlayerProfileData profile, MetaContentParser content, int index)
        {
            if (!CanClaim(profile, content, index))
            {
                return;
            }

            ServiceMessages.Achievement achievement = profile.achievements[index];
            // The entry is marked claimed before the reward is granted, and the reward is tagged
            // with the achievement id, for example Earn_Achievements_ plus the id.
            achievement.claimed = true;
            Profile.Reward(content.achievements[achievement.id].reward, profile, content, "Earn_Achievements_" + achievement.id);
        }

        public static void OnTrigger(Common.EGameMode gameMode, ServiceMessages.PlayerProfileData profile, MetaContentParser content, TriggerContext context)
        {

            foreach (var achievementProgress in profile.achievements)
            {
                UpdateAchievement(achievementProgress, gameMode, profile, content, context);
            }
        }

        public static void UpdateAchievement(ServiceMessages.Achievement achievementProgress, Common.EGameMode gameMode, ServiceMessages.PlayerProfileData profile, MetaContentParser content, TriggerContext context)
        {
            // Progress whose id has no content definition is left untouched instead of failing the
            // lookup below.
            if (!content.achievements.ContainsKey(achievementProgress.id))
            {
                return;
            }

            Achievement achievement = content.achievements[achievementProgress.id];
            // Completed entries are skipped, so their value stays frozen at the goal.
            if (!achievementProgress.completed)
            {
                int goal = Achievements.GetGoal(achievement, content);
                // The condition is updated with an empty quest parameter list, and it changes the
                // stored value in place through ref.
                Quests.UpdateCondition(gameMode, content, profile, new List<ServiceMessages.QuestParameter>(), context, achievement.condition, ref achievementProgress.value);
                // Overshoot is clamped, so with a goal of 5 a value raised to 7 is stored as 5 and
                // the entry is marked completed.
                if (achievementProgress.value >= goal)
                {
                    achievementProgress.value = goal;
                    achievementProgress.completed = true;
                }
            }
        }

        internal static void ValidateProfileAchievements(ServiceMessages.PlayerProfileData profile, MetaContentParser content)
        {
            // The loop walks backwards so that RemoveAt does not shift entries that have not been
            // checked yet.
            for (int i = profile.achievements.Count - 1; i >= 0; --i)
            {
                ServiceMessages.Achievement progress = profile.achievements[i];
                if (!content.achievements.Keys.Contains(progress.id))
                {
                    profile.achievements.RemoveAt(i);
                }
            }
            // After stale entries are removed, Fill adds any achievements that content has gained.
            Fill(profile, content);
        }

        // Fill the profile with any missing achievements
        private static void Fill(ServiceMessages.PlayerProfileData profile, MetaContentParser content)
        {
            // The ids are read before anything is added, so each missing content id is added
            // exactly once.
            string[] achievementIds = profile.achievements.Select(a => a.id).ToArray();
            bool isUpdated = false;
            foreach (KeyValuePair<string, Achievement> item in content.achievements)
            {
                if (!achievementIds.Contains(item.Key))
                {
                    isUpdated = true;
                    ServiceMessages.Achievement progress = new ServiceMessages.Achievement();
                    progress.id = item.Value.id;
                    progress.value = 0;
                    profile.achievements.Add(progress);
                }
            }

            if (isUpdated)
            {
                // The list is re-sorted only when entries were added, so index-based callers see a
                // stable order by id.
                profile.achievements.Sort((a, b) => a.id.CompareTo(b.id));
            }
        }

        internal static void MarkAsSeen(ServiceMessages.PlayerProfileData profile, int slot, bool seen)
        {
            // Slot is a position in the sorted profile list, not an achievement id.
            profile.achievements[slot].seen = seen;
        }
    }
}
