using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;

namespace Model
{
	/// <summary>
	/// Heroes lent to the player for a time (profile.sponsored). A lent hero may be put in an army
	/// once the lobby has set it equippable (after a rewarded video); the armies as they were
	/// before are kept in previous_army and come back when the loan ends.
	/// </summary>
	public static class Sponsored
	{
		static SponsoredUnit Find(PlayerProfileData profile, string name)
		{
			return profile.sponsored == null ? null : profile.sponsored.units.FirstOrDefault(u => u.name == name);
		}

		/// <summary>
		/// True for a hero on loan whose content data lets it be sponsored.
		/// </summary>
		public static bool IsSponsored(PlayerProfileData profile, MetaContentParser content, string name)
		{
			return Find(profile, name) != null && content.unitsData.ContainsKey(name) && content.unitsData[name].canBeSponsored;
		}

		public static bool CanEquip(PlayerProfileData profile, MetaContentParser content, string name)
		{
			return IsSponsored(profile, content, name) && Find(profile, name).canEquip;
		}

		public static void setEquipped(PlayerProfileData profile, string name, bool equipped)
		{
			var unit = Find(profile, name);
			if (unit != null)
			{
				unit.isEquipped = equipped;
			}
		}

		/// <summary>
		/// The lent hero's level; 0 for a hero not on loan.
		/// </summary>
		public static int GetLevel(PlayerProfileData profile, string name)
		{
			var unit = Find(profile, name);
			return unit == null ? 0 : unit.level;
		}

		/// <summary>
		/// The lent hero as a profile unit; null for a hero not on loan.
		/// </summary>
		public static ServiceMessages.Unit GetUnit(PlayerProfileData profile, string name)
		{
			var unit = Find(profile, name);
			return unit == null ? null : unit.AsUnit;
		}

		/// <summary>
		/// A video can lend a hero while the feature is on and a hero on loan is not equippable yet.
		/// </summary>
		public static bool isAvailable(PlayerProfileData profile, MetaContentParser content)
		{
			return profile.sponsored != null &&
				content.Globals.GetInt("SPONSORED_FEATURE", 0) == 1 &&
				profile.sponsored.units.Any(u => !u.canEquip && IsSponsored(profile, content, u.name));
		}

		/// <summary>
		/// Puts back, in every army, the hero kept in previous_army wherever a lent hero stands, and
		/// marks the lent heroes unequipped.
		/// </summary>
		public static void RestorePreviousArmies(PlayerProfileData profile)
		{
			if (profile.sponsored == null)
			{
				return;
			}
			var lent = profile.sponsored.units.Select(u => u.name).ToList();
			for (int army = 0; army < profile.armies.Count && army < profile.sponsored.previous_army.Count; army++)
			{
				List<string> heroes = profile.armies[army].heroes;
				List<string> previous = profile.sponsored.previous_army[army].heroes;
				for (int i = 0; i < heroes.Count && i < previous.Count; i++)
				{
					if (lent.Contains(heroes[i]) && !string.IsNullOrEmpty(previous[i]))
					{
						heroes[i] = previous[i];
					}
				}
			}
			profile.sponsored.units.ForEach(u => u.isEquipped = false);
		}

		/// <summary>
		/// The hero is the player's own now (unlocked): it is no longer on loan and stays in the
		/// armies.
		/// </summary>
		public static void removeSponsored(string name, PlayerProfileData profile, MetaContentParser content)
		{
			if (profile.sponsored != null)
			{
				profile.sponsored.units.RemoveAll(u => u.name == name);
			}
		}

		/// <summary>
		/// The loan ends: the armies get their own heroes back and no hero is on loan; the lobby
		/// lends the next ones ("GetNewSponsored").
		/// </summary>
		public static void SponsoredHardReset(PlayerProfileData profile)
		{
			if (profile.sponsored == null)
			{
				return;
			}
			RestorePreviousArmies(profile);
			profile.sponsored.units.Clear();
		}
	}
}
