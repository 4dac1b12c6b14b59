/*
 * Keeps a unit's live stats as its base stats plus a list of timed or permanent modifiers.
 * Modifiers are parsed from "key:value" strings, added or removed per power id, or interrupted.
 * Each change rebuilds the live stats from a copy of the base and assigns the result to the game
 * object. Expired modifiers are dropped each Update. The attack component is told when attack
 * speed changes, and a view event is sent when a power's last modifier ends. SetStats must run
 * before anything that rebuilds stats, because every rebuild starts from the stored base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using UnityEngine;
using InGame.Utils;
using System.Globalization;
namespace Common
{
    internal static class StatsUtils
    {
        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift entries still to be visited.
        /// Modifiers whose time is already zero or less are skipped, so they act as permanent. The
        /// method returns true only if some timed modifier ran out during this tick, and adds each
        /// expired one to removed when that list is given.
        /// </summary>
        internal static bool Update(this List<StatModifier> modifiers, float deltaTime, List<StatModifier> removed = null)
        {
            var any_removed = false;
            for (int i = modifiers.Count - 1; i >= 0; i--)
            {
                StatModifier statModifier = modifiers[i];
                if (statModifier.time <= 0)
                {
                    continue;
                }
                statModifier.time -= deltaTime;
                if (statModifier.time <= 0)
                {
                    any_removed = true;
                    if (removed != null) removed.Add(statModifier);
                    modifiers.RemoveAt(i);
                }
            }
            return any_removed;
        }

        /// <summary>
        /// The copies are made lazily, each time the result is enumerated. The power id is
        /// overwritten only when a non-empty id is given; otherwise each copy keeps its own.
        /// </summary>
        internal static IEnumerable<StatModifier> CopiesWithId(this IEnumerable<StatModifier> mods, string powerId)
        {
            return mods.Select(o => {
                StatModifier modClone = o.Copy();
                if (!string.IsNullOrEmpty(powerId))
                    modClone.powerId = powerId;
                return modClone;
            });
        }
    }

	public class StatsComponent : Component
	{
		private Simulation simulation;
		/// <summary>
		/// stats holds the live values that the game object also points to. originalStats holds the
		/// base values that every rebuild and every percentage modifier starts from.
		/// </summary>
		private UnitStats stats;
		private UnitStats originalStats;
		private List<StatModifier> modifiers = new List<StatModifier>();
		private GameObject gameObject;
        /// <summary>
        /// A scratch list that Update clears and refills each tick with the modifiers that expired
        /// on that tick.
        /// </summary>
        private List<StatModifier> removed = new List<StatModifier>();
	    /// <summary>
	    /// Only these field names are turned into modifiers by ParseModifiers. Any other key is
	    /// skipped.
	    /// </summary>
	    private static string[] supported_modifiers = new string[]
	    {
	        "dps",
	        "attack_speed",
	        "mvt_speed",
	        "range",
	        "hp",
	        "hp_regen",
	        "shield_regen",
            "magic_dps",
            "magic_resistance",
            "base_shield",
            "resistance",
            "mana_reload_rate",
	        "shield",
	    };

		internal class SameIdAndField : IEqualityComparer<StatModifier>
		{
			public bool Equals(StatModifier x, StatModifier y)
			{
                return x.powerId == y.powerId && x.field == y.field;
			}

			public int GetHashCode(StatModifier obj)
			{
				return obj.GetHashCode();
			}
		}

		public StatsComponent(Simulation simulation,GameObject gameObject)
		{
			this.simulation = simulation;
			this.gameObject = gameObject;
		}

		public override void Update(float deltaTime)
		{
            removed.Clear();

            // Stats are rebuilt only when something actually expired, and the attack component is
            // told only if one of the expired modifiers was attack_speed.
            if (modifiers.Update(deltaTime, removed))
			{
				ApplyModifiers();

                if (removed.Any(m => m.field == "attack_speed") && gameObject.AttackComponent != null)
                {
                    gameObject.AttackComponent.OnChangedAttackSpeed();
                }
            }
		    // A modifier-end view event fires once for each power id that had entries expire and
		    // now has no modifiers left at all. A power with other modifiers still running gets no
		    // event yet.
		    foreach (var powerId in removed.Select(m => m.powerId).Distinct()
		             .Where(powerId => !modifiers.Any(m => m.powerId == powerId)))
		    {
                var args = new ViewEventArgs();
                args.type = ViewEventArgs.VIEW_STAT_MODIFIER_END;
                args.target = gameObject;
                args.position = gameObject.posx;
		        args.lane = gameObject.lane;
                args.powerId = powerId;
                gameObject.DispatchEvent(args);
		    }
		}

		public override void SetState(GameObjectState state)
		{
			modifiers.Clear();
			// Stats are rebuilt from originalStats plus the restored modifiers, so SetStats must
			// already have set the base.
			state.statsState.modifiers.ForEach(x => modifiers.Add(x.Copy()));

			stats = originalStats.Copy();
			gameObject.Stats = stats;

			ApplyModifiers();
		}

		public override void GetState(GameObjectState s)
		{
			s.statsState = new StatsComponentState();
			modifiers.ForEach(x => s.statsState.modifiers.Add(x.Copy()));
		}

		public UnitStats Original
		{
			get
			{
				return originalStats;
			}
		}

		public UnitStats GetStats()
		{
			return stats;
		}

        /// <summary>
        /// Keys that carry timing and flags rather than stat values. ParseModifiers skips them
        /// without warning.
        /// </summary>
        static readonly string[] ignored_modifiers = new[] {
            "time",
            "stack",
            "override",
            "infect",
            "interruptible",
        	"halt",
        	"icon",
        	"fx",
        };

		internal bool AddModifiers(IEnumerable<StatModifier> msgStatsModifiers, string powerId = null)
		{
            modifiers.AddRange(msgStatsModifiers.CopiesWithId(powerId));

			// special case, we want to directly start regening hp if just need to update health automatically
		    if (gameObject.LivingComponent != null)
		    {
		        // Regen starts counting from the current frame as soon as an hp_regen modifier
		        // arrives.
		        if (msgStatsModifiers.Any(m => m.field == "hp_regen"))
		        {
		            gameObject.LivingComponent.hpRegenFrameStart = simulation.GetFrame();
		        }
		    }

			ApplyModifiers();

			return true;
		}

		internal void RemoveModifiers(string powerId)
		{
            // Whether attack_speed was affected is recorded before removal, because afterwards
            // those entries are gone.
            var was_attack_speed = modifiers.Any(m => m.powerId == powerId && m.field == "attack_speed");
            modifiers.RemoveAll(m => m.powerId == powerId);
			ApplyModifiers();

            if (was_attack_speed && gameObject.AttackComponent != null)
            {
                gameObject.AttackComponent.OnChangedAttackSpeed();
            }
		}

		internal bool Interrupt()
		{
			// Only modifiers flagged Interruptible are removed. The return value reports whether
			// any were.
			var was_attack_speed = modifiers.Any(o => ((o.flags & StatModifierFlags.Interruptible) > 0) && o.field == "attack_speed");
			int removed = modifiers.RemoveAll(o => ((o.flags & StatModifierFlags.Interruptible) > 0));
			ApplyModifiers();

			if (was_attack_speed && gameObject.AttackComponent != null)
			{
				gameObject.AttackComponent.OnChangedAttackSpeed();
			}
			return removed > 0;
		}

		/// <summary>
		/// Applies each modifier in order onto the running stats. A percentage is always taken from
		/// the original value, so percentages add rather than compound: two +10% dps on a base of
		/// 100 give 120, not 121. gameObject may be null; it is only used for the log prefix and
		/// the attack-speed notice.
		/// </summary>
		public static void Modify(List<StatModifier> modifiers, ref UnitStats stats, UnitStats original, GameObject gameObject = null)
		{
			var prefix = gameObject != null ? string.Format("{0}({1}) : ", gameObject.Stats.name, gameObject.gameObjectId) : string.Empty;
			foreach(StatModifier m in modifiers)
			{
				if(m.field == "dps")
				{
					Modify(ref stats.dps, original.dps, m);
                    Logger.Log(string.Format("\t{2}Mod dps {0} -> {1}", original.dps, stats.dps, prefix), Logger.Level.Medium);
				}
				else if(m.field == "attack_speed")
				{
					// Attack speed scales three timing values with the same modifier.
					Modify(ref stats.attack_rate, original.attack_rate, m);
					Modify(ref stats.charge, original.charge, m);
					Modify(ref stats.recover, original.recover, m);
				    var attackComponent = gameObject != null ? gameObject.AttackComponent : null;
                    if (attackComponent != null)
                    {
                        attackComponent.OnChangedAttackSpeed();
                    }
					Logger.Log(string.Format("\t{2}Mod attack_rate {0} -> {1}", original.attack_rate, stats.attack_rate, prefix), Logger.Level.Medium);
				}
				else if(m.field == "INTERNAL_MVT_SPEED")
				{
					// Movement speed flips the sign of a flat change for negative speeds.
					// INTERNAL_MVT_SPEED is not clamped, while mvt_speed is clamped so it never
					// crosses zero.
					Modify(ref stats.speed, original.speed, m, false, Math.Sign(original.speed) < 0);
					Logger.Log(string.Format("\t{2}Mod speed {0} -> {1}", original.speed, stats.speed, prefix), Logger.Level.Medium);
				}
				else if(m.field == "mvt_speed")
				{
					Modify(ref stats.speed, original.speed, m, true, Math.Sign(original.speed) < 0);
					Logger.Log(string.Format("\t{2}Mod speed {0} -> {1}", original.speed, stats.speed, prefix), Logger.Level.Medium);
				}
				else if(m.field == "range")
				{
					Modify(ref stats.range, original.range, m);
					Logger.Log(string.Format("\t{2}Mod range {0} -> {1}", original.range, stats.range, prefix), Logger.Level.Medium);
				}
				else if(m.field == "hp")
				{
					Modify(ref stats.hp, original.hp, m);
					Logger.Log(string.Format("\t{2}Mod hp {0} -> {1}", original.hp, stats.hp, prefix), Logger.Level.Medium);
				}
				else if(m.field == "hp_regen")
				{
					// Regen values are not clamped, so a flat or percentage modifier can push them
					// below zero.
					Modify(ref stats.hp_regen, original.hp_regen, m, false, false);
					Logger.Log(string.Format("\t{2}Mod hp_regen {0} -> {1}", original.hp_regen, stats.hp_regen, prefix), Logger.Level.Medium);
				}
				else if(m.field == "shield_regen")
				{
					Modify(ref stats.shield_regen, original.shield_regen, m, false, false);
					Logger.Log(string.Format("\t{2}Mod shield_regen {0} -> {1}", original.shield_regen, stats.shield_regen, prefix), Logger.Level.Medium);
				}
				else if(m.field == "base_shield")
				{
					Modify(ref stats.shield, original.shield, m);
					Logger.Log(string.Format("\t{2}Mod shield {0} -> {1}", original.shield, stats.shield, prefix), Logger.Level.Medium);
				}
				else if(m.field == "magic_dps")
				{
					Modify(ref stats.magic_dps, original.magic_dps, m);
					Logger.Log(string.Format("\t{2}Mod magic_dps {0} -> {1}", original.magic_dps, stats.magic_dps, prefix), Logger.Level.Medium);
				}
				else if(m.field == "magic_resistance")
				{
					Modify(ref stats.magic_resistance, original.magic_resistance, m);
					Logger.Log(string.Format("\t{2}Mod magic_resistance {0} -> {1}", original.magic_resistance, stats.magic_resistance, prefix), Logger.Level.Medium);
				}
				else if(m.field == "resistance")
				{
					Modify(ref stats.resistance, original.resistance, m);
					Logger.Log(string.Format("\t{2}Mod resistance {0} -> {1}", original.resistance, stats.resistance, prefix), Logger.Level.Medium);
				}
				else if(m.field == "mana_reload_rate")
				{
					Modify(ref stats.mana_reload_rate, original.mana_reload_rate, m);
					Logger.Log(string.Format("\t{2}Mod mana_reload_rate {0} -> {1}", original.mana_reload_rate, stats.mana_reload_rate, prefix), Logger.Level.Medium);
				}
			}
		}
			
		//"key:value time:1.0 flags"
		public static List<StatModifier> ParseModifiers(List<string> modifiers, bool warn = false)
		{
			// Every modifier built from one list shares the list's single time value and flags.
			var modifiers1 = new List<StatModifier>();
			float time = Parameter.ParseFloat(modifiers, "time", 0);
			StatModifierFlags flags = StatModifierFlags.None;
			if(Parameter.ParseBool(modifiers, "stack", false))
			{
				flags |= StatModifierFlags.Stack;	
			}
			if(Parameter.ParseBool(modifiers, "override", false))
			{
				flags |= StatModifierFlags.Override;	
			}
			if(Parameter.ParseBool(modifiers, "infect", false))
			{
				flags |= StatModifierFlags.Infect;	
			}
			if(Parameter.ParseBool(modifiers, "interruptible", false))
			{
                flags |= StatModifierFlags.Interruptible;	
			}

			foreach(string mod in modifiers)
			{
				// The value after ':' ends in '%' for a fraction of the base value, or is a flat
				// amount otherwise. For example, "dps:20%" gives factor 0.2 and "range:1.5" gives
				// sum 1.5. An empty value adds the modifier with its default sum and factor.
				var mod_parts = mod.Split(':');
				string field = mod_parts[0];
				if(!supported_modifiers.Contains(field))
				{
                    if(warn && !ignored_modifiers.Contains(field))
                    {
					    Debug.LogWarning("Unsupported stat modifier: '"+mod+"' on list '" + modifiers.Format("{", "}", ", ") + "'");
                    }
					continue;
				}
				StatModifier modifier = new StatModifier();
				modifier.field = field;
				modifier.time = time;
				modifier.flags = flags;


				string value = mod_parts[1];
				if (value.Length >= 1)
				{
					var sign = value[value.Length - 1];
					if (sign == '%')
					{
						modifier.factor = float.Parse(value.Substring(0, value.Length - 1), CultureInfo.InvariantCulture)/100;
					}
					else
					{
						modifier.sum = float.Parse(value, CultureInfo.InvariantCulture);
						modifier.factor = 0;
					}
				}
				modifiers1.Add(modifier);
			}
			return modifiers1;
		}

		private void ApplyModifiers()
		{
			// Every rebuild starts over from a copy of the base, so removing a modifier only needs
			// a rebuild.
			stats = originalStats.Copy();
			gameObject.Stats = stats;
			List<StatModifier> filtered = new List<StatModifier>();
			for(int i = 0; i < modifiers.Count; i++)
			{
				StatModifier this_mod = modifiers[i];
				bool add = true;
				// An entry is dropped if a later entry has the same field and power id and either
				// this entry lacks Stack or the later one has Override. So repeated non-stacking
				// modifiers from one power keep only the last one, while stacking ones all apply.
				for(int j = i + 1; j < modifiers.Count; j++)
				{
					StatModifier that_mod = modifiers[j];
					if(this_mod.field == that_mod.field && this_mod.powerId == that_mod.powerId)
					{
						if(((this_mod.flags & StatModifierFlags.Stack) == 0) || ((that_mod.flags & StatModifierFlags.Override) > 0))
						{
							add = false;
							break;
						}
					}
				}
				if(add)
				{
					// A kept Override entry removes every earlier kept entry on the same field,
					// whatever its power id.
					if((this_mod.flags & StatModifierFlags.Override) > 0)
					{
						for(int j = filtered.Count - 1; j >= 0; j--)
						{
							StatModifier that_mod = filtered[j];
							if(this_mod.field == that_mod.field)
							{
								filtered.RemoveAt(j);
							}
						}
					}
					filtered.Add(this_mod);
				}
			}

			Modify(filtered, ref stats, originalStats, gameObject);
		}

		/// <summary>
		/// A non-zero flat sum takes priority over the factor. invert flips both the sign of the
		/// sum and the clamp direction. For example, on a speed of -5 a -50% factor adds 2.5,
		/// giving -2.5; a result above zero would be clamped to 0.
		/// </summary>
		public static void Modify(ref float field, float originalField, StatModifier m, bool clampToZero = true, bool invert = false)
		{
            if (m.sum != 0)
			{
				field += !invert ? m.sum : -m.sum;
			}
			else
			{
                field += originalField * m.factor;
			}
			if(clampToZero)
			{
				if(!invert ? field < 0.0f : field > 0.0f)
				{
					field = 0.0f;
				}
			}
		}

		private static void Modify(ref int field, int originalField, StatModifier m, bool clampToZero = true, bool invert = false)
		{
            if (m.sum != 0)
			{
				field += (int)(!invert ? m.sum : -m.sum);
			}
			else
			{
				// The percentage result is truncated toward zero. With hp 100, a factor of 0.155
				// adds 15, not 15.5.
				field += (int)(originalField * m.factor);
			}

			if(clampToZero)
			{
				if(!invert ? field < 0 : field > 0)
				{
					field = 0;
				}
			}
		}

		/// <summary>
		/// The base and live stats are separate copies of the input. Speed is stored as a magnitude
		/// and then negated for the Blue team, so the sign carries direction for the movement
		/// modifiers above. Existing modifiers are not reapplied here.
		/// </summary>
		public void SetStats(UnitStats stats)
		{
			this.stats = stats.Copy();
			gameObject.Stats = this.stats;
			this.originalStats = stats.Copy();
			this.stats.speed = Math.Abs(this.stats.speed);
			this.originalStats.speed = Math.Abs(this.originalStats.speed);
			if(gameObject.team == PlayerTeam.Blue)
			{
				this.stats.speed *= -1;
				this.originalStats.speed *= -1;
			}
		}

        /// <summary>
        /// Exposes the live list itself, not a copy.
        /// </summary>
        public IEnumerable<StatModifier> Modifiers
        {
            get
            {
                return modifiers;
            }
        }
	}
}
