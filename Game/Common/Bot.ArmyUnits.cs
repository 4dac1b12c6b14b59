using System.Linq;
using Lanes;
using ServiceMessages;

namespace Common
{
	public partial class Bot
	{
		/// <summary>
		/// Gives the profile a unit for every hero of its current army that it does not own yet,
		/// at the given level and power level. Units already owned keep their level, so calling it
		/// after each added hero (as campaign bots do) gives each hero its own level.
		/// </summary>
		public static void FillProfileUnitsWithArmy(MetaContentParser metaContent, PlayerProfileData profile, int level)
		{
			if (profile.armies == null || profile.currentArmy >= profile.armies.Count || profile.armies[profile.currentArmy] == null)
				return;

			foreach (string hero in profile.armies[profile.currentArmy].heroes)
			{
				if (profile.units.Any(u => u.name == hero))
					continue;

				profile.units.Add(new Unit { name = hero, level = level, power_level = level });
			}
		}
	}
}
