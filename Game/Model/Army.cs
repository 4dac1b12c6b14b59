/*
 * Keeps a profile's armies in a fixed shape: MAX_ARMIES armies of ARMY_SIZE hero slots, where slot
 * 0 is a Totem, slot 4 a Titan and the rest Champions. OnArmyUpdate checks a client's hero list
 * and replaces one army, and OnArmySelect sets the current army index. CreateNew seeds the armies
 * from the starting units. Validate normalises the army count, duplicates and slot count, then
 * calls lastArmyValidation, which refills empty, unowned or wrong-tier slots with owned units of
 * the right tier.
 */
using InGame.Utils;
using Lanes;
using Model;
using ServiceMessages;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Model
{
    public class Army
    {
        public const int MAX_ARMIES = 3;
        public const int ARMY_SIZE = 5;

        public const string UPDATE = "ArmyUpdate";
        public const string SELECT = "ArmySelect";


        /// <summary>
        /// The update is dropped without touching the army when the heroes or armies are null, the
        /// index is out of range, there are more than ARMY_SIZE heroes, or a hero repeats. A hero
        /// that is neither equippable as sponsored nor at level 1 or higher also stops the update.
        /// Any sponsored heroes met before that point stay marked equipped.
        /// </summary>
        public static void OnArmyUpdate(ServiceMessages.Message m, PlayerProfileData playerProfile, MetaContentParser content)
        {
            ArmyUpdate message = new ArmyUpdate();
            message.ParseFromMessage(m);

            if (message.heroes == null || playerProfile.armies == null
                || message.index < 0 || message.index >= playerProfile.armies.Count)
            {
                return;
            }

            if (message.heroes.Count() > Army.ARMY_SIZE || message.heroes.Distinct().Count() != message.heroes.Count())
            {
                return;
            }

            foreach (var hero in message.heroes)
            {
                var unit = Unit.FindUnit(hero, playerProfile, false);
                // Before the army is overwritten below, an equippable sponsored hero is marked
                // equipped and the army's current non-sponsored heroes are backed up.
                if (Sponsored.CanEquip(playerProfile, content, unit.name))
                {
                    Sponsored.setEquipped(playerProfile, unit.name, true);
                    BackupArmy(message.index, playerProfile, content);
                }
                else if (unit.level < 1)
                {
                    return;
                }
            }

            playerProfile.armies[message.index].heroes = new List<string>(message.heroes);
        }


        /// <summary>
        /// Copies each non-sponsored hero into the same slot of sponsored.previous_army. Slots
        /// holding sponsored heroes keep whatever was stored there before. iter tracks the slot
        /// position.
        /// </summary>
        private static void BackupArmy(int army, PlayerProfileData playerProfile, MetaContentParser content)
        {
            int iter = 0;
            foreach (var hero in playerProfile.armies[army].heroes)
            {
                if (!Sponsored.IsSponsored(playerProfile, content, hero))
                {
                    playerProfile.sponsored.previous_army[army].heroes[iter] = hero;
                }
                iter++;
            }
        }

        public static void OnArmySelect(ServiceMessages.Message m, PlayerProfileData playerProfile)
        {
            // The army index is the message's first int. Values outside 0 to MAX_ARMIES - 1 are
            // ignored.
            int index = m.GetInt(0);
            if (index < 0 || index >= Army.MAX_ARMIES)
            {
                return;
            }
            playerProfile.currentArmy = index;
        }

        internal static void CreateNew(PlayerProfileData profile, MetaContentParser metacontent)
        {
            var units = Unit.StartingUnits(profile, metacontent);
            // Each army gets its own list of the first ARMY_SIZE starting units. Validate then
            // fixes tiers per slot.
            profile.armies = Enumerable.Range(0, Army.MAX_ARMIES).Select(_ => new ServiceMessages.Army { heroes = units.Take(Army.ARMY_SIZE).ToList() }).ToList();
            Validate(profile, metacontent);
        }

        internal static void Validate(PlayerProfileData profile, MetaContentParser metacontent)
        {
            if (profile.armies == null)
            {
                profile.armies = new List<ServiceMessages.Army>();
            }

            // Pads up to MAX_ARMIES armies with empty hero lists, then trims any extras from the
            // end.
            for (int i = profile.armies.Count; i < Army.MAX_ARMIES; i++)
            {
                profile.armies.Add(new ServiceMessages.Army() { heroes = new List<string>(Army.ARMY_SIZE) });
            }

            while (profile.armies.Count > Army.MAX_ARMIES)
            {
                profile.armies.RemoveAt(profile.armies.Count - 1);
            }

            foreach (var army in profile.armies)
            {
                // For a repeated hero, every earlier copy is nulled and only the last is kept.
                // Example: [A, B, A] becomes [null, B, A].
                for (int j = 0; j < army.heroes.Count - 1; j++)
                {
                    if (army.heroes.Skip(j + 1).Contains(army.heroes[j]))
                    {
                        army.heroes[j] = null;
                    }
                }

                // Pads with nulls or trims so that lastArmyValidation always sees exactly
                // ARMY_SIZE slots.
                for (int j = army.heroes.Count; j < Army.ARMY_SIZE; j++)
                {
                    army.heroes.Add(null);
                }

                while (army.heroes.Count > Army.ARMY_SIZE)
                {
                    army.heroes.RemoveAt(army.heroes.Count - 1);
                }
                army.heroes = lastArmyValidation(army.heroes, profile, metacontent);
            }
        }

        internal static List<string> lastArmyValidation(List<string> heroes, PlayerProfileData profile, MetaContentParser metacontent)
        {
            // units is a lazy query of heroes at level 1 or higher, re-evaluated each time it is
            // used.
            var units = profile.units.Where(u => u.level > 0);
            for (int i = 0; i < heroes.Count; i++)
            {
                // With ARMY_SIZE 5, slots map as 0 Totem, 1 to 3 Champion, 4 Titan.
                var tier = i == 0 ? Unit.Tier.Totem : (i == 4 ? Unit.Tier.Titan : Unit.Tier.Champion);
                var unitName = heroes[i];
                // Reads as: empty slot, or (not an owned unit and not an equippable sponsored
                // unit), or the tier of the matching profile unit differs from the slot's tier.
                if (unitName == null || (!units.Any(u => u.name == unitName) && !profile.sponsored.units.Any(s => s.canEquip && s.name == unitName)
                    || Unit.GetTier(profile.units.Find(o => o.name == unitName).name, metacontent) != tier))
                {
                    var tierUnit = units.Where(u => Unit.GetTier(u.name, metacontent) == tier);
                    // Prefers the first owned unit of that tier that is not already in the army.
                    // Otherwise it takes the first of that tier even if repeated. With no unit of
                    // that tier, the slot is left as it was.
                    var unit = tierUnit.FirstOrDefault(u => !heroes.Contains(u.name)) ?? tierUnit.FirstOrDefault();
                    if (unit != null)
                    {
                        heroes[i] = unit.name;
                    }
                }
            }
            return heroes;
        }
    }
}
