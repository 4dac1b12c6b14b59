/*
 * Tracks PVE campaign progress in profile.campaignBattles, whose indexes line up with
 * content.campaignPVE keys written as strings. Fight completes the active battle, grants a box,
 * unlocks its hero and opens the next battle. The timer helpers gate each battle on when the
 * previous one ended, and PayToPass spends gems to skip that wait. Validate repairs the list so
 * there is at most one Fight and the heroes of the leading completed battles are unlocked.
 */
using ServiceMessages;
using System.Collections.Generic;
using System;
using System.Linq;
using Lanes;


namespace Model
{

    public class Campaign
    {
        /// <summary>
        /// Claim is never kept: Validate turns it into Completed.
        /// </summary>
        public enum Status { Locked = 0, Fight = 1 , Claim = 2, Completed = 3, Hidden = 4}

        public const string FIGHT = "Campaign.Fight";
        public const string CLAIM = "Campaign.Claim";
        public const string PAY_TO_PASS = "PayToPass";

        /// <summary>
        /// battleId must be a campaignPVE key that parses as an int. Only a battle in Fight becomes
        /// Completed, gets an end time, and grants a box (except battle "0"). Replaying a Completed
        /// battle grants no box but still unlocks its hero and opens the next Locked battle.
        /// Previous armies are restored in every case.
        /// </summary>
        public static void Fight(string battleId, PlayerProfileData profile, MetaContentParser content)
        {

            if (!content.campaignPVE.ContainsKey(battleId))
            {
                return;
            }
            int numberBattleId = int.Parse(battleId);
            CampaignBattle battle = profile.campaignBattles[numberBattleId];
            if (battle.status == Status.Fight)
            {
                battle.status = Campaign.Status.Completed;
                // This end time starts the wait for the next battle, since the timer checks read
                // campaignBattles[index - 1].ended.
                battle.ended = DateTime.UtcNow;
                if (battleId != "0")
                {
                    SlotBoxes.AddNewBox(profile, content);
                }
            }
            if (battle.status == Status.Completed)
            {
                UnlockHeroIfRequired(battleId, profile, content);

                if (numberBattleId + 1 < profile.campaignBattles.Count && profile.campaignBattles[numberBattleId + 1].status == Campaign.Status.Locked)
                {
                    profile.campaignBattles[numberBattleId + 1].status = Campaign.Status.Fight;
                }
            }
            Sponsored.RestorePreviousArmies(profile);
        }

        public static int getCurrentMission(PlayerProfileData profile)
        {
            // Returns -1 when no battle is in Fight.
            return profile.campaignBattles.FindIndex(x => x.status == Status.Fight);
        }

        public static bool isHero(int num, MetaContentParser content)
        {
            return !string.IsNullOrEmpty(content.campaignPVE[num.ToString()].hero);
        }

        public static bool isLocked(PlayerProfileData profile, int num)
        {
            return profile.campaignBattles[num].status == Status.Locked;
        }

        /// <summary>
        /// Battle index is ready strictly after the previous battle's end time plus its timer
        /// seconds. Example: ended 10:00:00 with timer 300 becomes ready after 10:05:00. Index 0 is
        /// never ready.
        /// </summary>
        public static bool isTimerReady(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
        {
            if (index == 0)
            {
                return false;
            }

            var battleEnded = profile.campaignBattles[index - 1].ended;
            var duration = content.campaignPVE[index.ToString()].timer;
            var durationTimespan = new TimeSpan(0, 0, duration);
            return battleEnded + durationTimespan < now;
        }

        public static bool hasTimer(MetaContentParser content, int index, Campaign.Status currentStatus)
        {
            // A timer applies only to battles after the first, with a nonzero timer, that are
            // still Locked or Fight.
            return content.campaignPVE[index.ToString()].timer != 0 && (currentStatus == Status.Locked || currentStatus == Status.Fight) && index > 0;
        }

        public static bool hasActiveTimer(PlayerProfileData profile, MetaContentParser content,int index, Campaign.Status currentStatus, DateTime now)
        {
            return hasTimer(content, index, currentStatus) && !isTimerReady(profile, content, index, now);
        }

        public static bool isPreviousBattleFinish(PlayerProfileData profile, int index)
        {
            if (index == 0)
            {
                return false;
            }
            return profile.campaignBattles[index - 1].status == Status.Completed;
        }

        /// <summary>
        /// Returns the seconds still left to wait: the timer minus the time since the previous
        /// battle ended. Example: timer 300 with 120 s passed gives 180. The result is negative
        /// once the wait is over.
        /// </summary>
        public static double ElapsedTime(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
        {
            if (index == 0)
            {
                return 0;
            }
            var battleEnded = profile.campaignBattles[index - 1].ended;
            var diff = new TimeSpan(content.campaignPVE[index.ToString()].timer * TimeSpan.TicksPerSecond).TotalSeconds - (now - battleEnded).TotalSeconds;
            return diff;
        }

        public static int CostToPass(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
        {
            var elapsedTime = ElapsedTime(profile, content, index, now);
            // The int cast truncates the remaining seconds toward zero before pricing them with
            // the gate multiplier and exponent globals.
            return Economy.Cost((int)elapsedTime, content.Globals.GetFloat("TIME_COST_GATE_MULTIPLIER"), content.Globals.GetFloat("TIME_COST_GATE_EXPONENT"));
        }

        /// <summary>
        /// With too few gems nothing happens. Otherwise the gems are taken, and the previous
        /// battle's end time is set to DateTime.MinValue so that isTimerReady reports the gate
        /// open.
        /// </summary>
        public static void PayToPass(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
        {
            int gemCost = CostToPass(profile, content, index, now);
            if (profile.gems >= gemCost)
            {
                Profile.SubstractGems(profile, gemCost, "Spend_Campaign_" + index);
                profile.campaignBattles[index - 1].ended = DateTime.MinValue;
            }
        }
        /// <summary>
        /// Unlocks the battle's hero only when the profile holds that unit at level 0.
        /// </summary>
        private static void UnlockHeroIfRequired(string battleId, PlayerProfileData profile, MetaContentParser content)
        {
            MetaContentParser.CampaignBattle battle = content.campaignPVE[battleId];
            if (!string.IsNullOrEmpty(battle.hero))
            {
                ServiceMessages.Unit unit = profile.units.Where(u => u.name == battle.hero).FirstOrDefault();

                if (unit != null && unit.level == 0) 
                {
                    Unit.UnlockUnit(unit.name, profile, content);
                }
            }
        }

        /// <summary>
        /// Steps run in order: grow the list, auto-complete early missions, complete battle 0,
        /// ensure a Fight exists, convert Claim, keep only the first Fight, raise numBattles, then
        /// unlock heroes.
        /// </summary>
        public static void Validate(PlayerProfileData profile, MetaContentParser content)
        {
            if (profile.campaignBattles== null)
            {
                profile.campaignBattles = new List<CampaignBattle>();
            }

            // The list only grows to match the content count and is never shrunk here.
            while (profile.campaignBattles.Count < content.campaignPVE.Count)
            {
                // extend the values with new battles
                var battle = new CampaignBattle()
                {
                    status = Campaign.Status.Locked
                };
                profile.campaignBattles.Add(battle);
            }
           

            //players that registered before the PVE update have to pass automatically the 3 first missions. 
            if (profile.numBattles >= 3)
            {
                // Only Locked or Fight battles among the first three are changed, so Hidden keeps
                // its status.
                for (int i = 0; i < 3; i++)
                {
                    if (profile.campaignBattles[i].status == Status.Locked || profile.campaignBattles[i].status == Status.Fight)
                        profile.campaignBattles[i].status = Status.Completed;
                }
            }
            // Battle 0 is always Completed, even for new profiles.
            profile.campaignBattles[0].status = Status.Completed;

            var fights = profile.campaignBattles.Where(b => b.status == Status.Fight).Count();
            if (fights == 0)
            {
                // When no battle is in Fight, the first Locked one becomes Fight. If none is
                // Locked, there is still no Fight.
                var lastLocked = profile.campaignBattles.FirstOrDefault(p => p.status == Status.Locked);
                if (lastLocked != null)
                {
                    lastLocked.status = Status.Fight;
                }
            }

            // remove claim status, it's not used
            foreach (var battle in profile.campaignBattles)
            {
                if (battle.status == Status.Claim)
                {
                    battle.status = Status.Completed;
                }
            }

            //remove corrupted fights
            profile.campaignBattles.SkipWhile(b => b.status != Status.Fight).Skip(1).Where(b => b.status == Status.Fight).ToList().ForEach(b => { b.status = Status.Locked; });


            // set the numBattles:
            profile.numBattles = Math.Max(profile.numBattles, profile.campaignBattles.Where(c => c.status == Status.Completed).Count());

            //unlock heroes of completed battles if needed
            for (int i = 0; i < profile.campaignBattles.Count; i++)
            {
                CampaignBattle battle = profile.campaignBattles[i];
                // Stops at the first battle that is not Completed. Example: [Completed, Completed,
                // Fight, Completed] unlocks only the heroes of battles 0 and 1.
                if (battle.status != Status.Completed)
                {
                    break;
                }
                UnlockHeroIfRequired(i.ToString(), profile, content);
            }
        }
    }
}
