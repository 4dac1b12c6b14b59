/*
 * Implements the rules for a player's unit progression as static helpers over the profile: it
 * finds unit records and their next upgrade, checks level caps and affordability, runs timed or
 * instant upgrades, levels power, minions and towers, unlocks units and reconciles the profile
 * with content. Most operations start with FindUnit and FindUpgrade and compare levels with the
 * shared MAX_UNIT_LEVEL cap. They then spend with Profile.Subtract, grant XP through Profile.AddXP
 * and raise a level. Each level change ends in trigger helpers that notify Quests and then
 * Achievements. A pending timed upgrade lives in profile.unit_upgrade, where Upgrade writes it and
 * CostToFinishUpgrade, IsUpgradeReady and ValidateProfileUnits read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lanes;
using InGame.Utils;
using ServiceMessages;

namespace Model
{
    public partial class Unit
    {
        /// <summary>
        /// Coarse grouping that GetTier derives from a unit's content category.
        /// </summary>
        public enum Tier
        {
            Totem,
            Champion,
            Titan
        }

        public const string UPGRADE = "UnitUpgrade";
        public const string INSTANT_UPGRADE = "UnitInstantUpgrade";
        public const string IS_UPGRADE_READY = "UnitIsUpgradeReady";
        public const string FINISH_UPGRADE = "UnitFinishUpgrade";
        public const string LEVEL_UP_POWERUP = "UnitLevelUpPowerup";
        public const string LEVEL_UP_MINIONS = "LevelUpMinions";
        public const string LEVEL_UP_TOWERS = "LevelUpTowers";
        public const string UNLOCK_UNIT = "UnlockUnit";
        public const string UNLOCK_TOTEM_UNITS = "UnlockTotemUnits";
        public const string UNIT_IS_NOT_NEW = "UnitIsNotNew";

        /// <summary>
        /// unitName is not used, so every unit shares the single global cap read from
        /// MAX_UNIT_LEVEL.
        /// </summary>
        public static int MaxLevel(string unitName, MetaContentParser metacontent)
        {
            return metacontent.Globals.GetInt("MAX_UNIT_LEVEL");
        }

        public static bool CanUpgrade(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            // FindUpgrade returns null for an unknown unit, so this early return also keeps the
            // FindUnit dereference below from seeing a missing unit.
            var upgrade = FindUpgrade(unitName, playerProfile, metacontent);

            if (upgrade == null)
                return false;

            if (FindUnit(unitName, playerProfile).level >= MaxLevel(unitName, metacontent))
                return false;

            return Profile.Have(upgrade.cost, playerProfile);
        }

        /// <summary>
        /// Locked units (level 0) and units still flagged isNew report nothing available; otherwise
        /// either a level upgrade or a power upgrade is enough.
        /// </summary>
        public static bool AnyUpgradeAvailable(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            var unit = FindUnit(unitName, playerProfile);
            if (unit.level == 0)
                return false;
            if (unit.isNew)
                return false;

            if (isUpgradeUnitReady(unitName, playerProfile, metacontent))
                return true;

            if (isUpgradePowerReady(unitName, playerProfile, metacontent))
                return true;

            return false;
        }

        public static bool isUpgradeUnitReady(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            var maxLevel = MaxLevel(unitName, metacontent);
            var upgrade = FindUpgrade(unitName, playerProfile, metacontent);
            var unit = FindUnit(unitName, playerProfile);
            // Same test as CanUpgrade, but it also null-checks the unit record itself.
            if(upgrade != null && unit != null && Profile.Have(upgrade.cost, playerProfile) && unit.level < maxLevel)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For a regular unit, power is upgradable while power_level lags level; for an Invoker,
        /// the comparison is against the level of its totem minion in totem_units. Example: level 3
        /// with power_level 2 is ready if powerup_cost is affordable, while level 3 with
        /// power_level 3 is not.
        /// </summary>
        public static bool isUpgradePowerReady(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            var unit = FindUnit(unitName, playerProfile);
            var upgrade = FindUpgrade(unitName, playerProfile, metacontent);
            if (upgrade != null)
            {
                var isInvoker = metacontent.unitsData[unit.name].category == Common.UnitCategory.Invoker;
                if (!isInvoker)
                {
                    if (Profile.Have(upgrade.powerup_cost, playerProfile) && unit.level > unit.power_level)
                    {
                        return true;
                    }
                }
                else
                {
                    // Invoker minions live in totem_units, hence the isTotemUnit flag; the totem
                    // entry is looked up by the invoker's own name.
                    var invokedUnit = FindUnit(metacontent.totems[unit.name].minion, playerProfile, true);
                    if (Profile.Have(upgrade.powerup_cost, playerProfile) && unit.level > invokedUnit.level)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a timed upgrade and charges its cost at once; the unit level is not raised here.
        /// Any existing unit_upgrade is overwritten, and the stored start time is later compared
        /// against the upgrade's time.
        /// </summary>
        public static void Upgrade(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent, DateTime now)
        {
            if (!CanUpgrade(unitName, playerProfile, metacontent))
                return;

            var upgrade = FindUpgrade(unitName, playerProfile, metacontent);

            if (upgrade == null)
                return;

            playerProfile.unit_upgrade = new UnitUpgrade();
            playerProfile.unit_upgrade.unit = unitName;
            playerProfile.unit_upgrade.upgrade_id = upgrade.id;
            playerProfile.unit_upgrade.started = now;
            Profile.Subtract(upgrade.cost, playerProfile, metacontent, "Spend_Upgrade_Unit_" + unitName);
        }

        /// <summary>
        /// Applies the next level immediately. Without a timer, the full upgrade.cost is charged.
        /// XP is added before the level increment so that AddXP's own FindUpgrade resolves the same
        /// level+1 record whose cost is then subtracted; swapping these lines would grant XP from
        /// the following level's cost.
        /// </summary>
        public static bool InstantUpgrade(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            var upgrade = FindUpgrade(unitName, playerProfile, metacontent);

            if (upgrade == null)
                return false;

            if (!Profile.Have(upgrade.cost, playerProfile))
                return false;

            var unit = FindUnit(unitName, playerProfile);
            if (unit.level >= MaxLevel(unitName, metacontent))
                return false;

            AddXP(playerProfile, metacontent, unitName);
            ++unit.level;
            Profile.Subtract(upgrade.cost, playerProfile, metacontent, "Spend_Upgrade_Unit_" + unitName);

            return true;
        }

        /// <summary>
        /// The level cost comes from the record for level+1, or for the current level once at the
        /// cap. The power cost is overwritten with powerup_cost from the record for power_level+1,
        /// or for power_level at the cap. Example: cap 10, level 4, power_level 2 → cost from the
        /// level-5 record and powerup_cost from the level-3 record.
        /// </summary>
        public static Upgrade FindUpgrade(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            var unit = FindUnit(unitName, playerProfile);

            if (unit == null)
                return null;


            Upgrade desired_upgrade = null;
            Upgrade powerup_upgrade = null;

            // Records are matched by unit_id and level; if several match, FirstOrDefault takes
            // whichever the dictionary enumerates first.
            var upgrades = metacontent.upgrades.Values.ToList();
            if (unit.level == MaxLevel(unitName, metacontent))
            {
                desired_upgrade = upgrades.Where(u => u.unit_id == unit.name && u.level == unit.level).FirstOrDefault();
                if (desired_upgrade != null)
                {
                    // Copied because powerup_cost is overwritten below, which must not alter the
                    // shared content record.
                    desired_upgrade = desired_upgrade.Copy();
                }
            }
            else
            {
                desired_upgrade = upgrades.Where(u => u.unit_id == unit.name && u.level == unit.level + 1).FirstOrDefault();
                if (desired_upgrade != null)
                {
                    desired_upgrade = desired_upgrade.Copy();
                }
            }

            if (desired_upgrade != null)
            {

                //check Powerup Cost
                if (unit.power_level == MaxLevel(unitName, metacontent))
                {
                    powerup_upgrade = upgrades.Where(u => u.unit_id == unit.name && u.level == unit.power_level).FirstOrDefault();
                }
                else
                {
                    powerup_upgrade = upgrades.Where(u => u.unit_id == unit.name && u.level == unit.power_level + 1).FirstOrDefault();
                }

                // With no matching power record, the copy keeps its own powerup_cost.
                if (powerup_upgrade != null)
                {
                    desired_upgrade.powerup_cost = powerup_upgrade.powerup_cost;
                }
            }

            return desired_upgrade;
        }

        /// <summary>
        /// Returns null when no entry has the name; regular units and totem units (minions and
        /// towers) are separate lists.
        /// </summary>
        public static ServiceMessages.Unit FindUnit(string name, PlayerProfileData playerProfile, bool isTotemUnit = false)
        { 
            return isTotemUnit ? playerProfile.totem_units.Where(u => u.name == name).FirstOrDefault() : playerProfile.units.Where(u => u.name == name).FirstOrDefault();
        }

        /// <summary>
        /// Returns 0 when nothing is pending. Otherwise the remaining seconds are started + time −
        /// now, truncated to int and priced by Economy.Cost with the global multiplier and
        /// exponent. Example: time 600, now 150 seconds after start → 450 seconds priced.
        /// </summary>
        public static int CostToFinishUpgrade(PlayerProfileData profile, MetaContentParser metacontent, DateTime now)
        {
            if (profile.unit_upgrade == null)
                return 0;

            // The duration comes from FindUpgrade at the unit's current level, not from the stored
            // upgrade_id.
            var upgradeTime = FindUpgrade(profile.unit_upgrade.unit, profile, metacontent).time;
            var fullTime = profile.unit_upgrade.started.AddSeconds(upgradeTime);
            var timeLeft = (fullTime - now).TotalSeconds;

            return Economy.Cost((int)timeLeft, metacontent.Globals.GetFloat("TIME_COST_MULTIPLIER"), metacontent.Globals.GetFloat("TIME_COST_EXPONENT"));
        }

        /// <summary>
        /// Requires an affordable powerup_cost and power_level below level. It spends the cost,
        /// grants the same cost as XP, raises power_level by one and fires the power trigger.
        /// </summary>
        public static void LevelUpPowerup(string unitName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var upgrade = FindUpgrade(unitName, profile, metacontent);

            if (!Profile.Have(upgrade.powerup_cost, profile))
            {
                return;
            }

            var unit = FindUnit(unitName, profile);
            if (unit.level <= unit.power_level)
            {
                return;
            }

            Profile.Subtract(upgrade.powerup_cost, profile, metacontent, "Spend_Upgrade_Powerup_" + unitName);
            Profile.AddXP(upgrade.powerup_cost, profile, metacontent);
            ++unit.power_level;

            OnTriggerLevelUpPower(unit, profile, metacontent);
        }

        /// <summary>
        /// For a totem. The gate is the totem's level staying above its minion's level. The minion
        /// is raised by one and the totem's power_level is set to match it, so power_level tracks
        /// the minion.
        /// </summary>
        public static void LevelUpMinions(string totemName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var upgrade = FindUpgrade(totemName, profile, metacontent);

            if (!Profile.Have(upgrade.powerup_cost, profile))
            {
                return;
            }

            var unit = FindUnit(totemName, profile);

            var minionTotemData = metacontent.totems[unit.name];
            var minionName = minionTotemData.minion;

            var minion = FindUnit(minionName, profile, true);
            if (unit.level <= minion.level)
            {
                return;
            }

            Profile.Subtract(upgrade.powerup_cost, profile, metacontent, "Spend_Upgrade_Minions_" + totemName);
            Profile.AddXP(upgrade.powerup_cost, profile, metacontent);
            ++minion.level;
            unit.power_level = minion.level;

            // The level trigger carries the minion record, so quests see the minion's name and
            // level, not the totem's.
            OnTriggerLevelUpUnit(minion, profile, metacontent);

        }
        
        /// <summary>
        /// Same gate as LevelUpMinions but against the tower. Here power_level is incremented
        /// rather than copied from the tower level.
        /// </summary>
        public static void LevelUpTowers(string totemName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var upgrade = FindUpgrade(totemName, profile, metacontent);

            if (!Profile.Have(upgrade.powerup_cost, profile))
            {
                return;
            }

            var unit = FindUnit(totemName, profile);

            var towerTotemData = metacontent.totems[unit.name];
            var towerName = towerTotemData.tower;

            var tower = FindUnit(towerName, profile, true);
            if (unit.level <= tower.level)
            {
                return;
            }

            Profile.Subtract(upgrade.powerup_cost, profile, metacontent, "Spend_Upgrade_Towers_" + totemName);
            Profile.AddXP(upgrade.powerup_cost, profile, metacontent);
            ++tower.level;
            ++unit.power_level;

            OnTriggerLevelUpUnit(tower, profile, metacontent);

        }

        /// <summary>
        /// Locked and unlocked are decided only by level 0 versus above 0.
        /// </summary>
        public static bool IsUnitLocked(string unitName, PlayerProfileData profile)
        {
            var unit = FindUnit(unitName, profile);
            return unit.level == 0;
        }

        public static bool IsUnitUnlocked(string unitName, PlayerProfileData profile)
        {
            var unit = FindUnit(unitName, profile);
            return unit.level > 0;
        }

        /// <summary>
        /// Grants XP while the unit is still level 0, so the XP equals the cost of the level-1
        /// upgrade, and only then sets level 1. isNew stays set until UnitIsNotNew clears it, which
        /// keeps AnyUpgradeAvailable false meanwhile.
        /// </summary>
        public static void UnlockUnit(string unitName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var unit = FindUnit(unitName, profile);
            if (unit == null)
            {
                Common.Logger.LogError("GURU MEDITATION -> UnlockUnit error trying to unlock unit: " + unitName);
            }
            if (profile == null)
            {
                Common.Logger.LogError("GURU MEDITATION -> UnlockUnit error trying to unlock unit: " + unitName + " because profile seems NULL");
            }
            AddXP(profile, metacontent, unit.name);
            Sponsored.removeSponsored(unitName, profile, metacontent);
            unit.level = 1;
            unit.isNew = true;

            // unlocked_heroes is appended to only when the list exists.
            if (profile.pub.unlocked_heroes != null)
            {
                profile.pub.unlocked_heroes.Add(unitName);
            }

            // Unlocking an Invoker also brings its tower and minion to level 1.
            if (metacontent.unitsData[unitName].category == Common.UnitCategory.Invoker)
            {
                UnlockTotemUnits(unitName, profile, metacontent);
            }


            OnTriggerLevelUpUnit(unit, profile, metacontent);
        }

        /// <summary>
        /// Does nothing for a locked totem. It sets the tower and then the minion to level 1 and
        /// fires a level trigger for each, so two trigger pairs are fired.
        /// </summary>
        public static void UnlockTotemUnits(string unitName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var unit = FindUnit(unitName, profile);

            if (unit.level == 0)
                return;

            var towerTotemData = metacontent.totems[unit.name];
            var towerName = towerTotemData.tower;

            var tower = FindUnit(towerName, profile, true);
            tower.level = 1;
            OnTriggerLevelUpUnit(tower, profile, metacontent);

            var minionTotemData = metacontent.totems[unit.name];
            var minionName = minionTotemData.minion;

            var minion = FindUnit(minionName, profile, true);
            minion.level = 1;

            OnTriggerLevelUpUnit(minion, profile, metacontent);
        }

        /// <summary>
        /// XP equals the cost of the unit's next upgrade at the moment of the call, so the result
        /// depends on whether the level was already changed.
        /// </summary>
        static private void AddXP(PlayerProfileData profile, MetaContentParser metacontent, string unit_name)
        {
            var upgrade = FindUpgrade(unit_name, profile, metacontent);
            Profile.AddXP(upgrade.cost, profile, metacontent);
        }

        public static void UnitIsNotNew(string unitName, PlayerProfileData profile)
        {
            var unit = Unit.FindUnit(unitName, profile);
            unit.isNew = false;
        }

        /// <summary>
        /// Unlike Upgrade and CostToFinishUpgrade, this reads DateTime.UtcNow instead of taking a
        /// now argument. It compares elapsed seconds with the duration of the upgrade resolved at
        /// the unit's current level.
        /// </summary>
        public static bool IsUpgradeReady(PlayerProfileData profile, MetaContentParser metacontent)
        {
            if (profile.unit_upgrade != null)
            {
                var upgrade = FindUpgrade(profile.unit_upgrade.unit, profile, metacontent);
                return (DateTime.UtcNow - profile.unit_upgrade.started).TotalSeconds >= upgrade.time;
            }
            return false;
        }

        /// <summary>
        /// Generic "upgrade" event with value 1; context.with lists the player's units from the
        /// profile.
        /// </summary>
        private static void OnTriggerUpgrade(ServiceMessages.Unit unit, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var context = new TriggerContext();
            context.trigger = "upgrade";
            context.value = 1;
            context.contextValues.Add("level", unit.level);
            context.contextValues.Add("power_level", unit.power_level);
            
            context.with = TriggerContext.UnitsFromProfile(profile, metacontent, TriggerContext.Team.Player, true);
            
            Quests.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
            Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
        }

        /// <summary>
        /// Fires "upgrade_level" with the new level, also keyed under the unit's name. It then
        /// chains into OnTriggerUpgrade, so each level-up reaches quests and achievements twice.
        /// </summary>
        private static void OnTriggerLevelUpUnit(ServiceMessages.Unit unit, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var context = new TriggerContext();
            context.trigger = "upgrade_level";
            context.value = unit.level;
            context.contextValues.Add(unit.name, unit.level);
            context.contextValues.Add("level", unit.level);
            context.contextValues.Add("power_level", unit.power_level);
            context.with = TriggerContext.UnitsFromProfile(profile, metacontent, TriggerContext.Team.Player, true);
            Quests.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
            Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);

            OnTriggerUpgrade(unit, profile, metacontent);
        }

        /// <summary>
        /// Same pattern as OnTriggerLevelUpUnit, with power_level as the value and the per-unit
        /// key.
        /// </summary>
        private static void OnTriggerLevelUpPower(ServiceMessages.Unit unit, PlayerProfileData profile, MetaContentParser metacontent)
        {
            var context = new TriggerContext();
            context.trigger = "upgrade_power";
            context.value = unit.power_level;
            context.contextValues.Add(unit.name, unit.power_level);
            context.contextValues.Add("level", unit.level);
            context.contextValues.Add("power_level", unit.power_level);
            context.with = TriggerContext.UnitsFromProfile(profile, metacontent, TriggerContext.Team.Player, true);
            Quests.OnTrigger(Common.EGameMode.None, profile, metacontent, context);
            Achievements.OnTrigger(Common.EGameMode.None, profile, metacontent, context);

            OnTriggerUpgrade(unit, profile, metacontent);
        }

        /// <summary>
        /// Reconciles the profile with current content. Both lists are walked backwards so RemoveAt
        /// does not skip the next entry. Units missing from content are dropped, disabled ones move
        /// to disabled_units, and entries in disabled_units that are enabled again move back.
        /// </summary>
        internal static void ValidateProfileUnits(PlayerProfileData profile, MetaContentParser content)
        {
            IEnumerable<UnitData> data = from p in content.unitsData select p.Value;

            // remove invalid units
            for (var i = profile.units.Count - 1; i >= 0; --i)
            {
                var unit = data.FirstOrDefault(d => d.id == profile.units[i].name);
                if (unit == null)
                    profile.units.RemoveAt(i);
                else if (unit.disabled)
                {
                    // Units moved here are seen again by the next loop but stay, since they are
                    // still disabled.
                    profile.disabled_units.Add(profile.units[i]);
                    profile.units.RemoveAt(i);
                }
            }

            // remove invalid revived units
            for (var i = profile.disabled_units.Count - 1; i >= 0; --i)
            {
                var unit = data.FirstOrDefault(d => d.id == profile.disabled_units[i].name);
                if (unit == null)
                    profile.disabled_units.RemoveAt(i);
                else if (!unit.disabled)
                {
                    profile.units.Add(profile.disabled_units[i]);
                    profile.disabled_units.RemoveAt(i);
                }
            }

            // Invoker names among active and disabled units; this query is lazy and is
            // re-evaluated each time it is used below.
            var current = profile.units.Union(profile.disabled_units)
                          .Select(u => u.name)
                          .Where(u => content.unitsData[u].category == Common.UnitCategory.Invoker);

            for (var i = profile.totem_units.Count - 1; i >= 0; --i)
            {
                var name = profile.totem_units[i].name;
                var unit = data.FirstOrDefault(d => d.id == name);
                // A totem unit survives only if content knows it and some owned invoker's totem
                // lists it as minion or tower.
                if (unit == null || !current.Select(u => content.totems[u]).Where(t => t.minion == name || t.tower == name).Any())
                    profile.totem_units.RemoveAt(i);
            }

            // fix update version
            foreach (var u in current)
            {
                var unit = FindUnit(u, profile);
                if (unit != null)
                {
                    if (content.totems.ContainsKey(unit.name))
                    {
                        var minionTotemData = content.totems[unit.name];
                        var minionName = minionTotemData.minion;
                        var minion = FindUnit(minionName, profile, true);
                        if (minion != null)
                        {
                            // Raises a totem's power_level to at least its minion's level,
                            // matching the link LevelUpMinions keeps.
                            if (unit.power_level < minion.level)
                                unit.power_level = minion.level;
                        }
                    }
                }
            }


            // Duplicates are collapsed with EliminateDuplicates, using name and level selectors.
            profile.units = profile.units.EliminateDuplicates(u => u.name, u => u.level).ToList();
            profile.totem_units = profile.totem_units.EliminateDuplicates(u => u.name, u => u.level).ToList();

            Fill(profile, content);

            // If the pending upgrade's unit is not unlocked, the upgrade is dropped. A bundle
            // keyed by the upgrade id is rewarded as a refund when one exists.
            var unlocked = from u in profile.units where u.level > 0 select u.name;
            if (profile.unit_upgrade != null && !unlocked.Contains(profile.unit_upgrade.unit))
            {
                if (!string.IsNullOrEmpty(profile.unit_upgrade.upgrade_id))
                {
                    var upgrade = content.upgrades.ContainsKey(profile.unit_upgrade.upgrade_id) ? content.upgrades[profile.unit_upgrade.upgrade_id] : null;
                    var bundle = upgrade != null && content.bundles.ContainsKey(upgrade.id) ? content.bundles[upgrade.id] : null;
                    if (bundle != null)
                        Profile.Reward(bundle, profile, content, "ValidateProfileRefund");
                }

                profile.unit_upgrade = null;
            }
        }

        /// <summary>
        /// Unlisted categories fall back to Champion.
        /// </summary>
        public static Tier GetTier(string unit, MetaContentParser content)
        {
            switch (content.unitsData[unit].category)
            {
                case Common.UnitCategory.Dps:
                case Common.UnitCategory.Support:
                case Common.UnitCategory.Tank:
                case Common.UnitCategory.Healer:
                    return Tier.Champion;
                case Common.UnitCategory.TitanDps:
                case Common.UnitCategory.TitanSupport:
                case Common.UnitCategory.TitanTank:
                case Common.UnitCategory.TitanHealer:
                    return Tier.Titan;
                case Common.UnitCategory.Invoker:
                    return Tier.Totem;
            }
            return Tier.Champion;
        }

        public static bool canBeSponsored(string unit, MetaContentParser content)
        {
            return content.unitsData[unit].canBeSponsored;
        }

        /// <summary>
        /// For each unlockOrder entry with throws == 0, picks the token at the profile's
        /// unlock_preset index via ElementAtChecked.
        /// </summary>
        internal static IEnumerable<string> StartingUnits(PlayerProfileData profile, MetaContentParser metacontent)
        {
            return from r in metacontent.unlockOrder where r.throws == 0 select r.tokens.ElementAtChecked(profile.unlock_preset);
        }

        /// <summary>
        /// Orders units in place by the content's order value; an unknown name would throw on the
        /// dictionary lookup.
        /// </summary>
        private static void Sort(PlayerProfileData profile, MetaContentParser content)
        {
            profile.units.Sort((a, b) => content.unitsData[a.name].order.CompareTo(content.unitsData[b.name].order));
        }
    }
}
