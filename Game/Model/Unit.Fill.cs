using System.Linq;
using Lanes;
using ServiceMessages;

namespace Model
{
    public partial class Unit
    {
        /// <summary>
        /// Adds every hero content has and the profile lacks: at level 1 when it is a starting unit,
        /// else locked (level 0). Each invoker's tower and minion are added to totem_units when
        /// missing, at level 1 if the invoker is unlocked. The heroes end in content order.
        /// </summary>
        static void Fill(PlayerProfileData profile, MetaContentParser content)
        {
            var totemUnits = content.totems.Values.SelectMany(t => new[] { t.tower, t.minion }).ToList();
            var starting = StartingUnits(profile, content).ToList();
            foreach (var data in content.unitsData.Values.Where(d => !d.disabled && !totemUnits.Contains(d.id)))
            {
                if (!profile.units.Any(u => u.name == data.id) && !profile.disabled_units.Any(u => u.name == data.id))
                {
                    profile.units.Add(new ServiceMessages.Unit { name = data.id, level = starting.Contains(data.id) ? 1 : 0, power_level = 1 });
                }
            }

            foreach (var invoker in profile.units.Where(u => content.unitsData[u.name].category == Common.UnitCategory.Invoker && content.totems.ContainsKey(u.name)))
            {
                var totem = content.totems[invoker.name];
                foreach (var name in new[] { totem.tower, totem.minion })
                {
                    if (!string.IsNullOrEmpty(name) && FindUnit(name, profile, true) == null)
                    {
                        profile.totem_units.Add(new ServiceMessages.Unit { name = name, level = invoker.level > 0 ? 1 : 0, power_level = 1 });
                    }
                }
            }

            Sort(profile, content);
        }
    }
}
