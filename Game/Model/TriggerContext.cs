using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceMessages;
using Lanes;
using InGame.Utils;

namespace Model
{
	/// <summary>
	/// One event as quest and achievement conditions read it: the trigger name, its value, named
	/// context values (elo, time, a unit's level ...), the units it happened with and its targets.
	/// A condition's with/without/target name unit filters checked against those units, and its
	/// contextExpression is a formula over the context values.
	/// </summary>
	public class TriggerContext
	{
		public enum Team
		{
			Player,
			Enemy
		}

		/// <summary>
		/// A unit as filters see it: the profile unit joined to its content data.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{name}({team})")]
		public class Unit
		{
			public string name;
			public Team team;
			public string category;
			public string element;
			public string token;
			public string[] tags;
			public int level;
			public int auto_level;
			public int power_level;
		}

		/// <summary>
		/// Rewrites a filter formula before it is evaluated.
		/// </summary>
		public delegate string FilterMod(string formula);

		/// <summary>
		/// One rewrite per filter formula; a null one leaves its formula as written.
		/// </summary>
		public class FilterMods
		{
			public FilterMod team;
			public FilterMod category;
			public FilterMod token;
			public FilterMod element;
			public FilterMod name;
			public FilterMod level;
			public FilterMod auto_level;
			public FilterMod power_level;
		}

		public string trigger = string.Empty;
		public int value;
		public Dictionary<string, float> contextValues = new Dictionary<string, float>();
		public List<Unit> with = new List<Unit>();
		public List<Unit> targets = new List<Unit>();

		// A name in a formula: not a number and not an operator such as $min.
		const string NAME_PATTERN = @"(?<![\$\w])[A-Za-z_]\w*";

		/// <summary>
		/// Adds a unit the event happened with. A null unit (a tower, a minion: no profile unit) or
		/// one not in content is not added, and a unit already there for that team is not added
		/// twice.
		/// </summary>
		public void AddUnit(ServiceMessages.Unit unit, Team team, MetaContentParser content)
		{
			Add(with, unit, team, content);
		}

		public void AddTarget(ServiceMessages.Unit unit, Team team, MetaContentParser content)
		{
			Add(targets, unit, team, content);
		}

		static void Add(List<Unit> list, ServiceMessages.Unit unit, Team team, MetaContentParser content)
		{
			Unit u = FromProfileUnit(unit, team, content);
			if (u != null && !list.Any(o => o.name == u.name && o.team == u.team))
			{
				list.Add(u);
			}
		}

		static Unit FromProfileUnit(ServiceMessages.Unit unit, Team team, MetaContentParser content)
		{
			if (unit == null || !content.unitsData.ContainsKey(unit.name))
			{
				return null;
			}
			UnitData data = content.unitsData[unit.name];
			return new Unit
			{
				name = unit.name,
				team = team,
				category = data.category.ToString(),
				element = data.element.ToString(),
				token = data.id,
				tags = (data.tags ?? new string[] {}).Select(t => t.ToLowerInvariant()).ToArray(),
				level = unit.level,
				// A unit's auto ability rises with its level.
				auto_level = unit.level,
				power_level = unit.power_level
			};
		}

		/// <summary>
		/// The profile's unlocked units (level above 0) that content knows. With with set, these are
		/// all the units the player may field now (own, totem and sponsored); without it, only the
		/// player's own units.
		/// </summary>
		public static List<Unit> UnitsFromProfile(PlayerProfileData profile, MetaContentParser content, Team team, bool with = true)
		{
			IEnumerable<ServiceMessages.Unit> units = with ? profile.AllAvailableUnits() : profile.units;
			var result = new List<Unit>();
			foreach (var unit in units.Where(u => u != null && u.level > 0))
			{
				Add(result, unit, team, content);
			}
			return result;
		}

		/// <summary>
		/// The formula with each context value name replaced by its value; a name that is not a
		/// context value counts 0. An empty formula gives 0.
		/// </summary>
		public double EvalExpression(string expression)
		{
			return Evaluate(expression, name => contextValues.ContainsKey(name) ? contextValues[name] : 0.0);
		}

		/// <summary>
		/// True when the condition is for this trigger, its target filter matches the targets, its
		/// with filter matches the units, its without filter does not, and its context formula is
		/// not 0. Empty parts are not checked.
		/// </summary>
		public bool Satisfies(Condition condition, MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			if (condition.trigger != trigger)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(condition.target) && !FilterMatch(condition.target, content, profile, parameters, targets))
			{
				return false;
			}
			if (!string.IsNullOrEmpty(condition.with) && !FilterMatch(condition.with, content, profile, parameters, with))
			{
				return false;
			}
			if (!string.IsNullOrEmpty(condition.without) && FilterMatch(condition.without, content, profile, parameters, with))
			{
				return false;
			}
			if (!string.IsNullOrEmpty(condition.contextExpression) && EvalExpression(condition.contextExpression) == 0)
			{
				return false;
			}
			return true;
		}

		static bool FilterMatch(string filterId, MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters, List<Unit> units)
		{
			if (!content.unitFilters.ContainsKey(filterId))
			{
				Common.Logger.LogError("TriggerContext: unit filter not found: " + filterId);
				return false;
			}
			return FilterMatch(content.unitFilters[filterId], content, profile, parameters, units, null);
		}

		/// <summary>
		/// The by_ fields pick the units the filter looks at (team, category, token, element, all
		/// the tags). In the team, category, token, element and name formulas a name counts the
		/// picked units that have it ("Tank>=2": two tanks or more). In the level, auto_level and
		/// power_level formulas a unit name stands for that unit's value and the field's own name
		/// for the highest one ("level>=5"). Every formula must be non-zero; a filter with no
		/// formula matches when it picks any unit. Quest parameters ({p0} ...) are filled in first.
		/// </summary>
		public static bool FilterMatch(UnitFilter filter, MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters, List<Unit> units, FilterMods mods = null)
		{
			Func<string, string> apply = s => QuestParameters.Apply(s, parameters, content, profile);
			string byTeam = apply(filter.by_team);
			string byCategory = apply(filter.by_category);
			string byToken = apply(filter.by_token);
			string byElement = apply(filter.by_element);

			var picked = units.Where(u =>
				(string.IsNullOrEmpty(byTeam) || u.team.ToString() == byTeam) &&
				(string.IsNullOrEmpty(byCategory) || u.category == byCategory) &&
				(string.IsNullOrEmpty(byToken) || u.token == byToken) &&
				(string.IsNullOrEmpty(byElement) || u.element == byElement) &&
				filter.by_tags.All(tag => u.tags.Contains(tag))).ToList();

			mods = mods ?? new FilterMods();
			var formulas = new List<KeyValuePair<string, Func<string, double>>>();
			formulas.Add(Formula(apply(filter.team), mods.team, Count(picked, u => u.team.ToString())));
			formulas.Add(Formula(apply(filter.category), mods.category, Count(picked, u => u.category)));
			formulas.Add(Formula(apply(filter.token), mods.token, Count(picked, u => u.token)));
			formulas.Add(Formula(apply(filter.element), mods.element, Count(picked, u => u.element)));
			formulas.Add(Formula(apply(filter.name), mods.name, Count(picked, u => u.name)));
			formulas.Add(Formula(apply(filter.level), mods.level, Level(picked, "level", u => u.level)));
			formulas.Add(Formula(apply(filter.auto_level), mods.auto_level, Level(picked, "auto_level", u => u.auto_level)));
			formulas.Add(Formula(apply(filter.power_level), mods.power_level, Level(picked, "power_level", u => u.power_level)));
			formulas.RemoveAll(f => string.IsNullOrEmpty(f.Key));

			if (formulas.Count == 0)
			{
				return picked.Count > 0;
			}
			return formulas.All(f => Evaluate(f.Key, f.Value) != 0);
		}

		static KeyValuePair<string, Func<string, double>> Formula(string formula, FilterMod mod, Func<string, double> lookup)
		{
			if (!string.IsNullOrEmpty(formula) && mod != null)
			{
				formula = mod(formula);
			}
			return new KeyValuePair<string, Func<string, double>>(formula, lookup);
		}

		static Func<string, double> Count(List<Unit> units, Func<Unit, string> field)
		{
			return name => units.Count(u => field(u) == name);
		}

		static Func<string, double> Level(List<Unit> units, string fieldName, Func<Unit, int> field)
		{
			return name =>
			{
				var matching = name == fieldName ? units : units.Where(u => u.name == name);
				return matching.Any() ? matching.Max(field) : 0;
			};
		}

		static double Evaluate(string formula, Func<string, double> lookup)
		{
			if (string.IsNullOrEmpty(formula))
			{
				return 0;
			}
			string numbers = Regex.Replace(formula, NAME_PATTERN, m => lookup(m.Value).ToString(CultureInfo.InvariantCulture));
			return MathEvaluator.Evaluate(numbers);
		}
	}
}
