/*
 * Manages a player's fixed set of quest slots: it fills each slot with a randomly chosen quest
 * definition, keeps the saved progress in line with the current definitions, feeds gameplay
 * triggers into condition progress, and handles claiming, passing, chaining and paid skipping.
 * Fill and ValidateProfileQuests size and repair profile.quests, and CreateQuestForSlot,
 * AvailableQuests, CanComplete and FilterQuest decide which definitions may go into a slot.
 * OnTrigger and UpdateCondition change per-condition progress, and StageCompleted and
 * ConditionComplete turn that progress into completed stages. Claim locks a slot and stamps it,
 * and the timestamp then drives CanGetNext, CostToGetNext and PayToGetNext. Once/First quests are
 * recorded in profile.questRegister so they are not offered again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ServiceMessages;
using Common;
using Lanes;
using InGame.Utils;
using System.Text.RegularExpressions;

namespace Model {
	public class Quests {
		public const string CLAIM = "QuestsClaim";
		public const string MARK_SEEN_NEXT_READY = "QuestsMarkSeenNextReady";
		public const string PASS = "QuestsPass";
		public const string GET_NEXT = "QuestsGetNext";
		public const string PAY_TO_GET_NEXT = "QuestsPayToGetNext";
		public const string NOW = "QuestsNow";

		/// <summary>
		/// Pads profile.quests with nulls or trims it to NUM_QUESTS, then repairs every slot.
		/// Finally it stamps any slot that has no timestamp with the current UTC time. With
		/// NUM_QUESTS = 3 and 5 saved slots, slots 3 and 4 are dropped. With 1 saved slot, two null
		/// slots are added and then filled by validation.
		/// </summary>
		public static void Fill(PlayerProfileData profile, MetaContentParser content, bool giveFirst = false, System.Random random = null)
		{
			// A fresh Random is created when none is passed in, so quest picks are only
			// reproducible when the caller supplies a seeded one.
			random = random ?? new System.Random();
			int numQuests = content.Globals.GetInt("NUM_QUESTS");
			while (profile.quests.Count < numQuests) {
				profile.quests.Add(null);
			}
			while (profile.quests.Count > numQuests) {
				profile.quests.RemoveAt(profile.quests.Count - 1);
			}
			// Validation runs before the timestamp pass so that newly filled slots are stamped
			// too. A slot left null because no quest was available is skipped.
			ValidateProfileQuests(profile, content, random, giveFirst);
			for (int i = 0; i < numQuests; i++) {
				if (profile.quests[i] != null && string.IsNullOrEmpty(profile.quests[i].timestamp)) {
					profile.quests[i].timestamp = Now();
				}
			}
		}

		public static void ValidateProfileQuests(PlayerProfileData profile, MetaContentParser content, System.Random random, bool giveFirst = false)
		{
			for (int i = 0; i < profile.quests.Count; i++) {
				ValidateProfileQuest(profile, content, random, i, giveFirst);
			}
			// After the slots are repaired, upgrade state that already exists is replayed so that
			// newly added quests reflect the units the player already owns.
			EvaluateCurrentState(profile, content);
		}

		/// <summary>
		/// Replays the player's current unit levels as synthetic upgrade triggers, but only when an
		/// assigned quest has a condition on "upgrade", "upgrade_level" or "upgrade_power". Each
		/// unit with level &gt; 0 fires each relevant trigger once into both quests and
		/// achievements. EGameMode.None is used so that UpdateCondition skips its mode filter.
		/// </summary>
		static void EvaluateCurrentState(PlayerProfileData profile, MetaContentParser metacontent)
		{
			var conditions = from q in metacontent.quests where profile.quests.Where(p => p != null && p.id == q.Value.id).Any() from s in q.Value.stages from c in s.conditions select c;
			bool upgradeTrigger = conditions.Where(c => c.trigger == "upgrade").Any();
			bool levelTrigger = conditions.Where(c => c.trigger == "upgrade_level").Any();
			bool powerTrigger = conditions.Where(c => c.trigger == "upgrade_power").Any();
			if (upgradeTrigger || levelTrigger || powerTrigger) {
				var context = new TriggerContext();
				context.contextValues.Add("level", 0f);
				context.contextValues.Add("power_level", 0f);
				// The "with" units are taken from the profile once and shared by every replayed
				// trigger.
				context.with = TriggerContext.UnitsFromProfile(profile, metacontent, TriggerContext.Team.Player);
				foreach (var unit in profile.units.Where(u => u.level > 0)) {
					// The unit's own name is a temporary context key holding its level or power.
					// It is removed at the end of the iteration, otherwise the next Add for a unit
					// with the same name would throw.
					context.contextValues.Add(unit.name, 0f);
					if (upgradeTrigger) {
						context.trigger = "upgrade";
						context.value = 1;
						context.contextValues["level"] = (float)unit.level;
						context.contextValues["power_level"] = (float)unit.power_level;
						Quests.OnTrigger(EGameMode.None, profile, metacontent, context);
						Achievements.OnTrigger(EGameMode.None, profile, metacontent, context);
					}
					if (levelTrigger) {
						context.trigger = "upgrade_level";
						context.value = unit.level;
						context.contextValues[unit.name] = (float)unit.level;
						Quests.OnTrigger(EGameMode.None, profile, metacontent, context);
						Achievements.OnTrigger(EGameMode.None, profile, metacontent, context);
					}
					if (powerTrigger) {
						context.trigger = "upgrade_power";
						context.value = unit.power_level;
						context.contextValues[unit.name] = (float)unit.power_level;
						Quests.OnTrigger(EGameMode.None, profile, metacontent, context);
						Achievements.OnTrigger(EGameMode.None, profile, metacontent, context);
					}
					context.contextValues.Remove(unit.name);
				}
			}
		}

		/// <summary>
		/// Refills the slot when it is empty, its id no longer exists in content, or its
		/// definition's slot is below -1. Otherwise it reconciles the saved stages and conditions
		/// with the definition by position. Missing or null stages get fresh conditions. A
		/// condition whose id differs from the definition at the same index is reset, which loses
		/// its progress. Extra stages and conditions are trimmed.
		/// </summary>
		static void ValidateProfileQuest(PlayerProfileData profile, MetaContentParser content, System.Random random, int i, bool giveFirst)
		{
			if (profile.quests.Count <= i || profile.quests[i] == null || !content.quests.Keys.Contains(profile.quests[i].id) || content.quests[profile.quests[i].id].slot < -1) {
				FillQuestSlot(profile, content, random, i, giveFirst);
			}
			else {
				var quest = profile.quests[i];
				var definition = content.quests[quest.id];
				int j = 0;
				for (; j < definition.stages.Count; j++) {
					QuestStage stage = null;
					// Stage j exists in the definition but not in the save, so it is appended. A
					// stage that is not null keeps its completed flag and progress.
					if (j >= quest.stages.Count) {
						stage = new QuestStage();
						quest.stages.Add(stage);
					} else if (quest.stages[j] == null) {
						quest.stages[j] = stage = new QuestStage();
					}
					if (stage != null) {
						// create stage
						foreach (var condition in definition.stages[j].conditions) {
							var progress = new ConditionProgress();
							progress.id = condition.id;
							stage.conditions.Add(progress);
						}
					} else {
						// apply changes
						var progress = quest.stages[j];
						var definitionStage = definition.stages[j];
						int k = 0;
						for (; k < definitionStage.conditions.Count; k++) {
							ConditionProgress condition = null;
							if (k >= progress.conditions.Count) {
								condition = new ConditionProgress();
								progress.conditions.Add(condition);
							} else if (progress.conditions[k] == null || progress.conditions[k].id != definitionStage.conditions[k].id) {
								progress.conditions[k] = condition = new ConditionProgress();
							}
							if (condition != null) {
								condition.id = definitionStage.conditions[k].id;
							}
						}
						// remove extra conditions
						if (k < progress.conditions.Count) {
							progress.conditions.RemoveRange(k, progress.conditions.Count - k);
						}
					}
				}
				// remove extra stages
				if (j < quest.stages.Count) {
					quest.stages.RemoveRange(j, quest.stages.Count - j);
				}
			}
		}

		/// <summary>
		/// Puts a newly picked quest into slot i and returns its definition, or returns null when i
		/// is outside NUM_QUESTS or nothing could be picked. For Once and First quests, the
		/// parametrized id is recorded so that AvailableQuests will not offer that instance again.
		/// </summary>
		static Quest FillQuestSlot(PlayerProfileData profile, MetaContentParser content, System.Random random, int i, bool giveFirst, IEnumerable<string> exclude = null)
		{
			int numQuests = content.Globals.GetInt("NUM_QUESTS");
			if (i < numQuests) {
				while (profile.quests.Count < i) {
					profile.quests.Add(null);
				}
				Quest q;
				profile.quests[i] = CreateQuestForSlot(content, i, random, profile, out q, giveFirst, exclude);
				if (profile.quests[i] != null)
				{
					string key = q.ParametrizedId(profile.quests[i].parameters);
					if (q.obtain == Quest.Obtain.Once || q.obtain == Quest.Obtain.First) {
						if (!profile.questRegister.Contains(key)) {
							profile.questRegister.Add(key);
						}
					}
				}
				return q;
			}
			return null;
		}

		/// <summary>
		/// Used for a new player. Slot 0 gets a quest from the First pool when one exists, and its
		/// first stage is marked completed so it can be claimed at once. This relies on slot 0
		/// being filled.
		/// </summary>
		public static void FillFirstTime(PlayerProfileData profile, MetaContentParser content)
		{
			Fill(profile, content, giveFirst: true);
			profile.quests[0].stages[0].completed = true;
		}

		/// <summary>
		/// Passing needs an unlocked quest whose definition allows it (timePass &gt;= 0), plus a
		/// timestamp at least timePass hours old. Example: with timePass = 2 and a timestamp 3
		/// hours before now, 3 &gt;= 2, so the result is true. A negative timePass disables
		/// passing.
		/// </summary>
		public static bool CanPass(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
		{
			if (index < profile.quests.Count) {
				var p = profile.quests[index];
				var q = content.quests[p.id];
				return !p.locked && q.timePass >= 0 &&
					!string.IsNullOrEmpty(p.timestamp) &&
						((now - StringDate.DateTime(p.timestamp)).TotalHours >= q.timePass);
			}
			return false;
		}

		/// <summary>
		/// The next quest becomes available once a claimed (locked) slot has waited timeNext hours
		/// since Claim stamped it.
		/// </summary>
		public static bool CanGetNext(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
		{
			if (index < profile.quests.Count) {
				var q = profile.quests[index];
				return q.locked
					&& !string.IsNullOrEmpty(q.timestamp)
					&& ((now - StringDate.DateTime(q.timestamp)).TotalHours >= content.quests[q.id].timeNext);
			}
			return false;
		}

		/// <summary>
		/// True while a claimed slot is still in its timeNext cooldown. Once the cooldown ends,
		/// CanGetNext takes over and this returns false.
		/// </summary>
		public static bool Completed(PlayerProfileData profile, MetaContentParser content, int index, DateTime now)
		{
			return profile.quests[index].locked &&!CanGetNext(profile, content, index, now);
		}

		/// <summary>
		/// Only the first stage is looked at here. CanClaim accepts any completed stage and also
		/// needs a timestamp.
		/// </summary>
		public static bool isClaimable(PlayerProfileData profile, MetaContentParser content, int index) {
			if (profile.quests[index].locked) {
				return false;
			}
			if (!profile.quests[index].stages[0].completed) {
				return false;
			}
			return true;
		}

		public static void GetNext(PlayerProfileData profile, MetaContentParser content, int index)
		{
			GetNext(profile, content, index, Now());
		}

		public static void GetNext(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			RemoveMission(profile, content, index, now);
		}

		public static void Pass(PlayerProfileData profile, MetaContentParser content, int index)
		{
			Pass(profile, content, index, Now());
		}

		public static void Pass(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			RemoveMission(profile, content, index, now);
		}

		/// <summary>
		/// Replaces the quest in slot index. If the current definition, instantiated with the
		/// slot's parameters, names a chain quest, that quest is created and used unless the player
		/// could already complete it. Otherwise the slot is refilled at random, excluding the old
		/// id so the same quest is not picked again straight away.
		/// </summary>
		static void RemoveMission(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			bool questRemoved = false;
			var _q = profile.quests[index];
			if (content.quests.ContainsKey(_q.id))
			{
				// The chain id is read after instantiation because it can depend on the quest's
				// parameters.
				var definition = content.quests[_q.id].Instantiate(content, profile, profile.quests[index].parameters);
				var nextId = definition.chain;
				if (!string.IsNullOrEmpty(nextId) && content.quests.ContainsKey(nextId))
				{
					var nextQuest = content.quests[nextId];
					// The chained quest gets new parameters from a new Random, not the ones from
					// the quest it replaces.
					var questValue = CreateQuest(nextQuest, content, profile, new System.Random());
					if (!CanComplete(content, profile, nextQuest, questValue))
					{
						questRemoved = true;
						profile.quests[index] = questValue;
						string key = nextQuest.ParametrizedId(questValue.parameters);
						if (nextQuest.obtain == Quest.Obtain.Once || nextQuest.obtain == Quest.Obtain.First) {
							if (!profile.questRegister.Contains(key)) {
								profile.questRegister.Add(key);
							}
						}
					}
				}
			}
			if (!questRemoved) {
				FillQuestSlot(profile, content, new System.Random(), index, false, _q.id.AsSingleElement<string>());
				// A random refill resets the timestamp. With no quest available the slot is left
				// empty (null), as ValidateProfileQuest expects.
				if (profile.quests[index] != null) {
					profile.quests[index].timestamp = Now();
				}
			}
		}

		/// <summary>
		/// Claimable means the index is in range, the slot has been stamped, it is not already
		/// claimed, and at least one stage is completed.
		/// </summary>
		public static bool CanClaim(PlayerProfileData profile, MetaContentParser content, int index)
		{
			if (index >= profile.quests.Count) {
				return false;	
			}
			var q = profile.quests[index];
			if (string.IsNullOrEmpty(q.timestamp)) {
				return false;
			}
			if (q.locked) {
				return false;
			}
			foreach (var stage in q.stages) {
				if (stage.completed) {
					return true;
				}
			}
			return false;
		}

		public static void Claim(PlayerProfileData profile, MetaContentParser content, int index)
		{
			Claim(profile, content, index, Now());
		}

		/// <summary>
		/// Gives the reward bundle of each completed stage that has one, then locks the slot and
		/// stamps it with now. That stamp starts the timeNext cooldown that CanGetNext and
		/// CostToGetNext measure. An index with no definition stage, or a reward name that is not a
		/// bundle, gives nothing for that stage.
		/// </summary>
		public static void Claim(PlayerProfileData profile, MetaContentParser content, int index, string now)
		{
			if (!CanClaim(profile, content, index)) {
				return;
			}
			var q = profile.quests[index];
			for (int i = 0; i < q.stages.Count; i++) {
				if (q.stages[i].completed) {
					var _q = content.quests[q.id];
					if ((_q.stages.Count > i) &&
						content.bundles.ContainsKey(_q.stages[i].reward)) {
						Profile.Reward(content.bundles[_q.stages[i].reward], profile, content, "Earn_Quest_" + _q.id);
					}
				}
			}
			q.locked = true;
			q.timestamp = now;
		}

		/// <summary>
		/// Feeds one trigger into every unlocked quest. Stages that are already completed are
		/// skipped, so their progress freezes. Each remaining stage is re-checked right after its
		/// conditions are updated. Stages are handled independently, so a later stage can progress
		/// before an earlier one.
		/// </summary>
		public static void OnTrigger(EGameMode gameMode, PlayerProfileData profile, MetaContentParser content, TriggerContext context)
		{
			foreach (var quest in profile.quests) {
				if (quest == null || quest.locked) {
					continue;
				}
				foreach (var stage in quest.stages) {
					if (stage.completed) {
						continue;
					}
					foreach (var condition in stage.conditions) {
						UpdateCondition(gameMode, content, profile, quest.parameters, context, condition.id, ref condition.value, condition.results);
					}
					if (StageCompleted(stage, content, profile, quest.parameters)) {
						stage.completed = true;
					}
				}
			}
		}

		/// <summary>
		/// Updates a single condition for a single quest, then re-checks every stage of that quest.
		/// The condition has to be one of the quest's own conditions; otherwise only an error is
		/// logged.
		/// </summary>
		public static void UpdateQuestCondition(QuestProgress q, ConditionProgress c, EGameMode gameMode, PlayerProfileData profile, MetaContentParser content, TriggerContext context)
		{
			var definition = q.stages.SelectMany(s => s.conditions);
			if (definition.Contains(c)) {
				UpdateCondition(gameMode, content, profile, q.parameters, context, c.id, ref c.value, c.results);
				CheckQuestStatus(q, profile, content);
			} else {
				Common.Logger.LogError(string.Format("Trying to update condition {0} on quest {1} but the quest doesn't have such condition!", c.id, q.id));
			}
		}

		static void CheckQuestStatus(QuestProgress q, PlayerProfileData profile, MetaContentParser content)
		{
			foreach (var stage in q.stages) {
				if (StageCompleted(stage, content, profile, q.parameters)) {
					stage.completed = true;
				}
			}
		}

		/// <summary>
		/// Updates one condition's counter from a trigger. It only acts when the condition id is
		/// known, the mode matches (EGameMode.None matches any mode), and the trigger names are
		/// equal. Depending on the trigger, the counter either accumulates or is overwritten. The
		/// accumulating branches also append each step to progressRecord, which ConditionComplete
		/// and GetQuestScore use for eval_last windows.
		/// </summary>
		static internal void UpdateCondition(EGameMode gameMode, MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters, TriggerContext context, string conditionId, ref int progressValue, List<int> progressRecord = null)
		{
			if (content.conditions.Keys.Contains(conditionId))
			{
				var definition = content.conditions[conditionId].Instantiate(content, profile, parameters);
				if (gameMode == EGameMode.None || EGameModeUtils.HasAnyFlag(gameMode, definition.modes)) {
					if (definition.trigger == context.trigger) {
						if (definition.trigger.Contains("team")) {
							// Team triggers count 0 or 1 for each event. Example: three battles
							// where two satisfy the condition give a value of 2 and results [1, 0,
							// 1].
							int result = context.Satisfies(definition, content, profile, parameters) ? 1 : 0;
							if (progressRecord != null) {
								progressRecord.Add(result);
							}
							progressValue += result;
						} else if (definition.trigger == "friend") {
							// Need last calculation (context.Satisfies checks the history of the values)
							progressValue = context.value;
						} else if ((definition.trigger == "upgrade" ||
							definition.trigger == "upgrade_level" ||
							definition.trigger == "upgrade_auto" ||
							definition.trigger == "upgrade_power") &&
							// The quest condition trigger can't react to each unit level up,
							// so it is treated like a continous value
							context.Satisfies(definition, content, profile, parameters)) {
							progressValue = context.value;
						} else if (definition.trigger == "gift" || definition.trigger == "battle_end") {
							// handles the case where context value is the count of things we want to accumulate, e.g. how many units are hired, or how long is battle
							int result = string.IsNullOrEmpty(definition.contextExpression) ? 1 : (int)context.EvalExpression(definition.contextExpression);
							if (progressRecord != null) {
								progressRecord.Add(result);
							}
							progressValue += result;
						} else if (context.Satisfies(definition, content, profile, parameters)) {
							if (progressRecord != null) {
								progressRecord.Add(context.value);
							}
							progressValue += context.value;
						}
						if (progressRecord != null) {
							// only latest 10 results
							progressRecord = progressRecord.Skip(Math.Max(0, progressRecord.Count - 10)).ToList();
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends an analytics event for a completed stage. The remaining cooldown is computed when
		/// the event is sent, from the server time the tracking client provides. This uses the
		/// global Lanes.Content instead of a parser passed in.
		/// </summary>
		static void TrackCompleteStage(PlayerProfileData profile, QuestProgress q, int i)
		{
			var questDef = Lanes.Content.Quests.Keys.Contains(q.id) ? Lanes.Content.Quests[q.id] : null;
			if (questDef != null) {
				TrackingClient.trackTimedCustomEvent("achieve_mission_goal",
					(serverTime) => {
						var remainingTime = InGame.Utils.Utils.GetRemainingTime(questDef.timeNext, q.timestamp, serverTime);
						return new Dictionary<string, string>() {
							{ "mission_id", q.id },
							{ "user_level", Model.Profile.GetLevel(profile, Lanes.Content.Parser).ToString() },
							{ "goal_id", i.ToString() },
							{ "mission_timer", ((int)remainingTime.TotalSeconds).ToString() },
						};
					});
			}
		}

		/// <summary>
		/// With eval_last = 0 the total counter is returned. Otherwise the newest eval_last results
		/// are summed, stopping at the first one that fails takeWhile. Example: results [2, 0, 4,
		/// 5] with eval_last = 3 are reversed to [5, 4, 0, 2], cut to [5, 4, 0], and stop before
		/// the 0, which gives 9.
		/// </summary>
		public static int GetQuestScore(int eval_last, ConditionProgress p, System.Func<int, bool> takeWhile)
		{
			return eval_last != 0 ?
				Enumerable.Reverse(p.results).Take(Math.Min(eval_last, p.results.Count)).TakeWhile(takeWhile).Sum() :
				p.value;
		}

		/// <summary>
		/// The default scoring counts only the unbroken run of non-zero results, newest first.
		/// </summary>
		public static int GetQuestScore(int eval_last, ConditionProgress p)
		{
			return GetQuestScore(eval_last, p, n => n != 0);
		}

		/// <summary>
		/// A stage is complete when all of its conditions are complete. A stage with no conditions
		/// is therefore complete as soon as it is checked.
		/// </summary>
		static bool StageCompleted(QuestStage stage, MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			foreach (var condition in stage.conditions) {
				if (!ConditionComplete(condition, content, profile, parameters)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// With eval_last = 0 the total counter must reach repeat. Otherwise the sum of the last
		/// eval_last results must reach it. Example: results [2, 0, 4, 5], eval_last = 3 and repeat
		/// = 8 give 0 + 4 + 5 = 9, which is &gt;= 8, so the condition is complete. An unknown
		/// condition id counts as complete.
		/// </summary>
		static bool ConditionComplete(ConditionProgress condition, MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			var definition = content.conditions.Keys.Contains(condition.id) ? content.conditions[condition.id] : null;
			if (definition != null) {
				definition = definition.Instantiate(content, profile, parameters);
				int eval_last = definition.eval_last;
				int repeat = definition.repeat;
				if (definition.eval_last == 0) {
					return condition.value >= repeat;
				}
				int evalValue = condition.results.Skip(Math.Max(0, condition.results.Count - eval_last)).Sum();
				return evalValue >= repeat;
			}
			return true;
		}

		/// <summary>
		/// Filter rewrite for unit names: Tower and Minion are replaced with 999 before the general
		/// comparison rewrite.
		/// </summary>
		static string FilterModRuleName(string s)
		{
			s = s.Replace("Tower", "999").Replace("Minion", "999");
			return FilterModRule(s);
		}

		/// <summary>
		/// Filter rewrite for categories, after spaces are removed. A Tower, Minion or None
		/// comparison such as "Tower&gt;=2" becomes "1", and a bare name becomes 999. Dps, Tank and
		/// Support are wrapped as "(X $min 3)". Example: "Dps" becomes "(Dps $min 3)".
		/// </summary>
		static string FilterModRuleCategory(string s)
		{
			s = s.RemoveChars(' ');
			s = Regex.Replace(s, @"Tower[<=>]+[0-9]+", "1").Replace("Tower", "999");
			s = Regex.Replace(s, @"Minion[<=>]+[0-9]+", "1").Replace("Minion", "999");
			s = Regex.Replace(s, @"None[<=>]+[0-9]+", "1").Replace("None", "999");

			s = s.Replace("Dps", "(Dps $min 3)");
			s = s.Replace("Tank", "(Tank $min 3)");
			s = s.Replace("Support", "(Support $min 3)");

			return FilterModRule(s);
		}

		static string FilterModRule(string s)
		{
			s = s.RemoveChars(' ');

			// I don't want to worry about orders of filters
			// so I don't want to blatantly replace every >=10 with >9
			// At the same time you don't want Con>=1 turned into Con>9 which is always false

			// Change all comparisons towards >= for simplicity of this algorithm
			// Need this weird chain because of special cases & orderings, replacing >= first will turn back <= into the original
			s = s.Replace(">=", "{GE}");
			// Each operator goes to a placeholder first so that later replacements cannot match
			// characters inside earlier results. Example: "Con<=3" is left alone by the ">=" and
			// ">" steps, becomes "Con{LE}3", and ends as "Con>3".
			s = s.Replace(">", "{GT}");
			s = s.Replace("<=", "{LE}");
			s = s.Replace("<", "{LT}");
			s = s.Replace("!=", "{NE}");
			s = s.Replace("=", "{EQ}");

			// Replace temporary comparison operators with >=
			s = s.Replace("{GE}", ">=");
			s = s.Replace("{GT}", ">");
			// Final mapping: >= and > stay as they are, <= becomes >, and <, = and != become >=.
			s = s.Replace("{LE}", ">");
			s = s.Replace("{LT}", ">=");
			s = s.Replace("{EQ}", ">=");
			s = s.Replace("{NE}", ">=");

			// No negative filters for now
			s = s.Replace("-", "+");
			return s;
		}

		/// <summary>
		/// Picks a random available quest for the slot, preferring the First pool when it is not
		/// empty. Each pick is removed from its list and kept only if FilterQuest accepts it for
		/// the player's units. Null is returned, with an error logged, once the list in use is
		/// empty.
		/// </summary>
		static QuestProgress CreateQuestForSlot(MetaContentParser content, int slot, System.Random random, PlayerProfileData profile, out Quest quest, bool giveFirst = false, IEnumerable<string> exclude = null)
		{
			// AvailableQuests is lazy. Each enumeration calls CreateQuest and CanComplete again,
			// so available and firstAvailable hold separately created progress objects with their
			// own random parameters.
			var availableQuests = AvailableQuests(content, slot, random, profile, giveFirst, exclude);
			var available = availableQuests.ToList();
			var firstAvailable = availableQuests.Where(q => q.Key.obtain == Quest.Obtain.First).ToList();
			var units = TriggerContext.UnitsFromProfile(profile, content, TriggerContext.Team.Player, with: false);
			QuestProgress result = null;
			do {
				if (available.Count == 0) {
					Common.Logger.LogError("No missions available");
					quest = null;
					return null;
				}
				// After the First pool runs out, picking moves to the full list, which still
				// contains separately created First entries.
				var pickList = firstAvailable.Count > 0 ? firstAvailable : available;
				var index = random.Next() % pickList.Count;
				var kv = pickList.ElementAt(index);
				quest = kv.Key;
				pickList.RemoveAt(index);
				result = FilterQuest(quest, content, units, profile, kv.Value.parameters) ? kv.Value : null;
			}
			while (result == null);
			return result;
		}

		/// <summary>
		/// Offers each definition for this slot (slot &gt;= 0) that is not already in a filled slot
		/// or in exclude, is not Never, and is First only when giveFirst is set. Each one is
		/// instantiated with random parameters. Entries are then dropped if parameters could not be
		/// made, if the player could already complete the quest, or if a Once/First instance with
		/// the same parametrized id is in questRegister.
		/// </summary>
		public static IEnumerable<KeyValuePair<Quest, QuestProgress>> AvailableQuests(MetaContentParser content, int slot, System.Random random, PlayerProfileData profile, bool giveFirst = false, IEnumerable<string> exclude = null)
		{
			exclude = exclude ?? Enumerable.Empty<string>();
			var availableQuests = content.quests.Values
				.Where(q => q.slot == slot && q.slot >= 0 &&
					// mission not used already
					!profile.quests.Where(pq => pq != null).Select(pq => pq.id).Union(exclude).Any(id => id == q.id) &&
					// mission not "never"
					q.obtain != Quest.Obtain.Never &&
					// first track only if :giveFirst flag
					(q.obtain != Quest.Obtain.First || giveFirst == true))
				.Select(q => new KeyValuePair<Quest, QuestProgress>(q, CreateQuest(q, content, profile, random)))
				.Where(kv => kv.Value != null &&
						// filter completable
						(!CanComplete(content, profile, kv.Key, kv.Value)) &&
						// not "once" or register doesn't contain the instance
						!((kv.Key.obtain == Quest.Obtain.Once || kv.Key.obtain == Quest.Obtain.First) &&
							profile.questRegister.Contains(kv.Key.ParametrizedId(kv.Value.parameters)))
				);
			return availableQuests;
		}

		/// <summary>
		/// Checks whether a candidate would be completed at once by the player's current upgrade
		/// state. For the replay, profile.quests is swapped for a copy of the candidate alone and
		/// achievements for an empty list, so that EvaluateCurrentState changes nothing real. Both
		/// lists are put back afterwards. Example: a "reach level 5" candidate with a unit already
		/// at level 5 is completable and is therefore rejected.
		/// </summary>
		public static bool CanComplete(MetaContentParser metacontent, PlayerProfileData profile, Quest quest, QuestProgress questProgress)
		{
			List<QuestProgress> questProgresses = profile.quests;
			profile.quests = new List<QuestProgress>() { questProgress.Copy() };
			var achievements = profile.achievements;
			profile.achievements = new List<ServiceMessages.Achievement>();
			EvaluateCurrentState(profile, metacontent);
			bool completable = !(from q in profile.quests from s in q.stages where !s.completed select s).Any();
			profile.quests = questProgresses;
			profile.achievements = achievements;
			return completable;
		}

		/// <summary>
		/// Gathers the quest's own filter and every condition's with/without filter, ignoring empty
		/// names and names not in content. Only filters whose by_team is "Player" are matched
		/// against the player's units, using the relaxed rewrites above. The loop stops at the
		/// first filter that fails.
		/// </summary>
		static bool FilterQuest(Quest quest, MetaContentParser content, List<TriggerContext.Unit> units, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			var mods = new TriggerContext.FilterMods() {
				team = new TriggerContext.FilterMod(FilterModRule),
				category = new TriggerContext.FilterMod(FilterModRuleCategory),
				token = new TriggerContext.FilterMod(FilterModRule),
				element = new TriggerContext.FilterMod(FilterModRule),
				name = new TriggerContext.FilterMod(FilterModRuleName),
				level = new TriggerContext.FilterMod(FilterModRule),
				auto_level = new TriggerContext.FilterMod(FilterModRule),
				power_level = new TriggerContext.FilterMod(FilterModRule)
			};
			bool result = true;
			foreach (var filterName in new []{quest.filter}.Union(quest.stages.SelectMany(s =>
					s.conditions.Select(c => c.with).Union(s.conditions.Select(c => c.without))))) {
				if (!string.IsNullOrEmpty(filterName) && content.unitFilters.Keys.Contains(filterName)) {
					var filter = content.unitFilters[filterName];
					if (filter.by_team == "Player") {
						result &= TriggerContext.FilterMatch(filter, content, profile, parameters, units, mods);
						if (!result) {
							break;
						}
					}
				}
			}
			return result;
		}

		public static QuestProgress CreateQuest(MetaContentParser metaContent, string id, PlayerProfileData profile, System.Random random)
		{
			var definition = metaContent.quests.Keys.Contains(id) ? metaContent.quests[id] : null;
			return definition != null ? CreateQuest(definition, metaContent, profile, random) : null;
		}

		/// <summary>
		/// Builds empty progress that mirrors the definition's stages and conditions, then creates
		/// one parameter per parameter type. If any parameter cannot be created, null is returned
		/// and callers treat the quest as unavailable.
		/// </summary>
		static QuestProgress CreateQuest(Quest quest, MetaContentParser metaContent, PlayerProfileData profile, System.Random random)
		{
			var response = new QuestProgress();
			response.id = quest.id;
			foreach (var stage in quest.stages) {
				var qStage = new QuestStage();
				foreach (var condition in stage.conditions) {
					var progress = new ConditionProgress();
					progress.id = condition.id;
					qStage.conditions.Add(progress);
				}
				response.stages.Add(qStage);
			}
			response.parameters = quest.parameters.Select(type => QuestParameters.Create(type, metaContent, profile, random)).ToList();
			return !response.parameters.Any(p => p == null) ? response : null;
		}

		/// <summary>
		/// Timestamps are stored as UTC strings. Every elapsed-time check parses them back with
		/// StringDate.
		/// </summary>
		public static string Now()
		{
			return StringDate.String(DateTime.UtcNow);
		}

		/// <summary>
		/// The price is based on the seconds left in the timeNext cooldown. Example: timeNext = 4
		/// and a claim 1 hour ago leave 3 hours, so 10800 seconds go to Economy.Cost with the
		/// multiplier and exponent from globals.
		/// </summary>
		public static int CostToGetNext(MetaContentParser content, int slot, PlayerProfileData profile, DateTime now)
		{
			var progress = profile.quests[slot];
			var elapsed = now - StringDate.DateTime(progress.timestamp);
			var totalSeconds = (TimeSpan.FromHours(content.quests[progress.id].timeNext) - elapsed).TotalSeconds;
			return Economy.Cost((int)totalSeconds, content.Globals.GetFloat("TIME_COST_QUEST_MULTIPLIER"), content.Globals.GetFloat("TIME_COST_QUEST_EXPONENT"));
		}

		/// <summary>
		/// Charges the cost and then back-dates the timestamp by exactly timeNext hours. CanGetNext
		/// at the same now then measures elapsed == timeNext, which passes its &gt;= check. Nothing
		/// changes unless the slot is claimed, the player has enough gems and the definition
		/// exists.
		/// </summary>
		public static void PayToGetNext(MetaContentParser content, int slot, PlayerProfileData profile, DateTime now)
		{
			var q = profile.quests[slot];
			int cost = CostToGetNext(content, slot, profile, now);
			if (q.locked && profile.gems >= cost && content.quests.Keys.Contains(q.id)) {
				float timePass = content.quests[q.id].timeNext;
				var timestamp = now.AddHours(-timePass);
				q.locked = true;
				q.timestamp = StringDate.String(timestamp);
				Model.Profile.SubstractGems(profile, cost, "Spend_SkipMission_" + q.id);
			}
		}

		/// <summary>
		/// Stores whether the player has seen that the next quest in this slot is ready.
		/// </summary>
		static internal void MarkAsSeenNextReady(PlayerProfileData profile, int slot, bool seen)
		{
			profile.quests[slot].seenNextReady = seen;
		}
	}
}
