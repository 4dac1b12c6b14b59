/*
 * Drives a computer opponent on randomly spaced decision frames. On each one it weighs a threat
 * score from enemies near its invoker, plus the best desire score among deploy and powerup moves,
 * against a threshold that decays after its last command. Evaluate refreshes the shared
 * GameSummary first, because ThreatLevel, the desire scorers and AdaptiveSkill all read it.
 * DesireLevel must fill moveScores before ActionCommand picks from them. Weights come from a
 * string-keyed parameter dictionary that PopulatePrimalDNA fills with defaults, and when no action
 * is taken AdaptiveSkill sets how much longer the bot waits.
 */
using System;
using System.Collections.Generic;
using Messages;
using System.Linq;
using InGame.Utils;

namespace Common
{
	/// <summary>
	/// Snapshot of the match that UpdateGameSummary refreshes on each decision frame and that
	/// AdaptiveSkill and the scoring methods read.
	/// </summary>
	class GameSummary
	{
		//Note: Only allies and enemies data is updated. Invoker may get invalidated (e.g. in replays). Up on getting invalidated, it is re-capture.
		public IEnumerable<GameObject> allies, enemies, bonuses;
		public GameObject allyInvoker, enemyInvoker;
	}

	/// <summary>
	/// Turns the balance between the two armies into a skill level from min to max; the weaker the
	/// bot's side, the higher the skill.
	/// </summary>
	class AdaptiveSkill
	{
		private int min;
		private int max;
		internal AdaptiveSkill (int min, int max)
		{
			this.min = min;
			this.max = max;
		}

		/// <returns>(min..max] range</returns>
		internal int GetSkill (LanePlayer bot, GameSummary summary)
		{
			// Each side is scored relative to its own invoker, and a missing invoker gives that
			// side a score of zero.
			float allyArmyScore = GetScore (summary.allies, summary.allyInvoker);
			float enemyArmyScore = GetScore (summary.enemies, summary.enemyInvoker);

			float maxArmyScore = Math.Max (allyArmyScore, enemyArmyScore);
			// Dividing by the larger score puts the stronger side at 1 and the other somewhere in
			// 0..1.
			allyArmyScore /= maxArmyScore;
			enemyArmyScore /= maxArmyScore;
			// Maps the difference to 0..1 with 0.5 for equal armies, then triples the distance
			// from 0.5 and clamps. Example: ally 1 and enemy 0.8 give 0.4, then 0.2; with min 0
			// and max 9 the skill is (int)(0.5 + 1.8) = 2.
			float diff = (enemyArmyScore - allyArmyScore + 1) / 2;
			diff = (float)(0.5 + (diff - 0.5) * 3);
			diff = Utils.Clamp (diff, 0f, 1f);
			// Adding 0.5 before the cast rounds to the nearest step, so diff 0 yields min and diff
			// 1 yields max.
			var skill = min + (int)(0.5f + (max - min) * diff);
			// Logged only for the red team and only when the range allows any variation.
			if (bot.GetTeam () == PlayerTeam.Red && min != max) {
				Console.WriteLine ("Skill: " + skill);
			}
			return skill;
		}

		/// <summary>
		/// For each unit, (dps + magic_dps) * hp / 50 is scaled up by distance from the invoker: a
		/// unit with 10 dps and 100 hp is worth 20 at the invoker and 40 at 200 units away.
		/// </summary>
		private float GetScore (IEnumerable<GameObject> units, GameObject invoker)
		{
			float score = 0;
			if (invoker == null) {
				return 0;
			}
			foreach (var unit in units) {
				float dps_score = (unit.Stats.dps + unit.Stats.magic_dps) * unit.Stats.hp / 50;
				float dist = Math.Abs (unit.posx - invoker.posx);
				score += dps_score * (1 + dist / 200);
			}
			return Math.Max (0, score);
		}
	}

	internal class BotSmartAI : IBotAI
	{
		/// <summary>
		/// Not a constant: the constructor replaces it with the WORST_BOT_DELAY global, 30 by
		/// default; it is the extra wait, in seconds, of a bot at skill 0.
		/// </summary>
		private float WORST_BOT_DELAY = 10;
		private const float MIN_DECISION_TIME = 1;
		private const float MAX_DECISION_TIME = 2;

		GameSummary summary = new GameSummary ();

		/// <summary>
		/// Frames to count before the next decision; frame counts up from zero and is reset at each
		/// decision.
		/// </summary>
		int nextDecisionFrame;
		int frame = 0;
		float threat = 0;
		float desire = 0;
		/// <summary>
		/// Match time of the last issued command; the threshold decays from this moment.
		/// </summary>
		float threshold_time = 0;
		System.Random random;
		LanePlayer bot;
		/// <summary>
		/// Reused list of the twelve candidate moves that DesireLevel fills on each decision frame.
		/// </summary>
		readonly List<MoveScore> moveScores = new List<MoveScore> ();

		/// <summary>
		/// Names of the global weights; each name's ToString is its key in parameters.
		/// </summary>
		public enum AI
		{
			THRESHOLD_DECAY,
			THREAT_BY_DPS_FACTOR,
			THREAT_BY_DPS_DECAY,
			THREAT_BY_HP_FACTOR,
			THREAT_BY_HP_DECAY,
			THREAT_BY_RANGE_FACTOR,
			THREAT_BY_RANGE_DECAY,
			THREAT_BY_SPEED_FACTOR,
			THREAT_BY_SPEED_DECAY,
			THREAT_BY_SHIELD_FACTOR,
			THREAT_BY_SHIELD_DECAY,
		}

		/// <summary>
		/// lane is set only for SpawnUnit moves, so powerup moves keep the default 0.
		/// </summary>
		struct MoveScore
		{
			public UnitType unitType;
			public int lane;
			public float score;
			// if button is PowerUp then it's PowerUp move, if button is SpawnUnit then it's SpawnUnit move
			public GameButton button;
		}

		AdaptiveSkill skill;
		Dictionary<string, float> parameters;

		public BotSmartAI (System.Random random, LanePlayer bot, int skill_mn, int skill_mx, Dictionary<string, float> parameters, Lanes.MetaContentParser metacontent)
		{
			this.random = random;
			this.bot = bot;
			this.skill = new AdaptiveSkill (skill_mn, skill_mx);
			this.parameters = parameters;
			// The first decision comes 25 to 124 frames into the match, since Random.Next excludes
			// its upper bound.
			nextDecisionFrame = random.Next (25, 125);
			PopulatePrimalDNA (metacontent, parameters);
			WORST_BOT_DELAY = metacontent.Globals.GetFloat ("WORST_BOT_DELAY", 30);
		}

		/// <summary>
		/// Adds missing defaults to the shared dictionary without overwriting values already
		/// present: 1 for every AI weight, and 24 keys for every unit id.
		/// </summary>
		public static void PopulatePrimalDNA (Lanes.MetaContentParser metacontent, Dictionary<string, float> parameters)
		{
			foreach (AI ai in Enum.GetValues(typeof(AI)).Cast<AI>()) {
				if (!parameters.ContainsKey(ai.ToString())) {
					parameters[ai.ToString()] = 1;
				}
			} // foreach

			foreach (var key in metacontent.unitsData.Keys)
			{
				var data = metacontent.unitsData[key];
				foreach (var group in new string[] { "DEPLOY", "POWERUP" })
				foreach (var power in new string[] { "DPS", "HP", "UNITS" })
				foreach (var ad in new string[] { "MULT", "DECAY" })
				foreach (var line in new string[] { "ENEMY", "ALLY" })
				{
					// Keys look like id + "DEPLOY_HP_MULT_ALLY", the same shape getMetric builds;
					// every HP entry, MULT and DECAY alike, defaults to 0.05, and DPS and UNITS
					// entries default to 1.
					var key1 = data.id + group + "_" + power + "_" + ad + "_" + line;
					if (!parameters.ContainsKey(key1))
					{
						parameters.Add(key1, power == "HP" ? 0.05f : 1);
					}
				}
			}
		}

		public PlayerCommand Evaluate (Simulation simulation)
		{
			// The bot only thinks every 25 to 49 frames, plus any delay added below; other frames
			// return no command.
			if (!isDecisionFrame ())
				return null;

			// Must run first, because threat, desire and skill all read the summary it refreshes.
			UpdateGameSummary (simulation);

			threat = ThreatLevel ();
			desire = DesireLevel (simulation);

			var threshold = ThresholdLevel (simulation);
			// Example: two seconds after the last command with THRESHOLD_DECAY 1, the threshold is
			// e^-2, about 0.14, so a small combined score is enough; right after a command it is
			// 1.
			if (threat + desire > threshold) {
				return ActionCommand (simulation);
			} else {
				// A skill of 9 adds no delay. With WORST_BOT_DELAY 30, skill 6 gives a ratio of
				// 1/3 and about 250 extra frames (10 s at 0.04 s per frame).
				float delayRatio = (9 - skill.GetSkill (bot, summary)) / (float)9;
				int nextDelay = (int)(delayRatio * (WORST_BOT_DELAY / 0.04f)); //Time delay is set according to the skill of the bot.
				nextDecisionFrame += nextDelay;
			}

			return null;
		}

		/// <summary>
		/// Finds the first object of the bot's team with this unit type and reports whether any
		/// link of its active powerup's chain, indexed from 0, has targets.
		/// </summary>
		private bool PowerupHasTarget (Simulation simulation, UnitType unitType)
		{
			GameObject unit = simulation.GetObjects ().FirstOrDefault (
				o => o.unitType == unitType 
				&& o.team == bot.GetTeam());

			if (unit == null)
				return false;

			PowerupComponent pow = unit.PowerupComponent;

			if (pow == null)
				return false;
					
			UnitPower power = pow.GetActivePowerup ();
			if (power == null)
				return false;

			int i = 0;
			foreach (var chained in power.GetChain (p => p.chainPower)) {
				if (pow.HasTargets (i))
					return true;
				i++;
			}

			return false;
		}

		private PlayerCommand ActionCommand (Simulation simulation)
		{
			// Reuses the scores DesireLevel just computed in this same Evaluate call.
			var bestMove = BestMove ();
			// A non-positive best score means every move was blocked or worthless. Returning null
			// leaves threshold_time unchanged, and the next decision comes 25 to 49 frames later
			// with no skill delay.
			if (bestMove.score <= 0
			   || (bestMove.button == GameButton.Powerup && !PowerupHasTarget (simulation, bestMove.unitType)))
				return null;

			var commandMessage = new Messages.PlayerCommand ();
			commandMessage.frame = simulation.GetFrame ();
			commandMessage.playerId = bot.GetId ();
			commandMessage.laneId = bestMove.lane;
			commandMessage.buttonId = bestMove.button;
			// The key carries the unit type as its integer value.
			commandMessage.key = (int)bestMove.unitType;

			// Resets the threshold to its maximum of 1 for later decisions.
			threshold_time = CurrentTime (simulation);
			return commandMessage;
		}

		private float ThresholdLevel (Simulation simulation)
		{
			// The threshold is e^(-elapsed * THRESHOLD_DECAY), falling from 1 toward 0 after the
			// last command, or after match start before any command.
			float T = CurrentTime (simulation);
			float T_delta = T - threshold_time;
			float threshold = Decay (T_delta, parameters [AI.THRESHOLD_DECAY.ToString ()]);
			return threshold;
		}

		// returns time in seconds from the beginning of the match
		private float CurrentTime (Simulation simulation)
		{
			// 0.04 s per frame means 25 frames make one second.
			return simulation.GetFrame () * 0.04f;
		}

		private float DesireLevel (Simulation simulation)
		{
			// Twelve moves in all: two lane deployments and one powerup per unit type.
			moveScores.Clear ();
			AddMovesScore (simulation, UnitType.Unit1);
			AddMovesScore (simulation, UnitType.Unit2);
			AddMovesScore (simulation, UnitType.Unit3);
			AddMovesScore (simulation, UnitType.Unit4);

			return BestMove ().score;
		}

		private MoveScore BestMove ()
		{
			// OrderBy is stable, so among equal scores the one added last wins; the list is not
			// empty here because DesireLevel fills it first.
			return moveScores.OrderBy (m => m.score).Last ();
		}

		private void AddMovesScore (Simulation simulation, UnitType unitType)
		{
			AddMoveScoreToDeployInLane (simulation, unitType, 0);
			AddMoveScoreToDeployInLane (simulation, unitType, 1);

			MoveScore moveScore = new MoveScore
			{
				button = GameButton.Powerup,
				unitType = unitType,
				score = DesireToDeployPowerup (simulation, unitType)
			};

			moveScores.Add (moveScore);
		}

		private void AddMoveScoreToDeployInLane (Simulation simulation, UnitType unitType, int lane)
		{
			MoveScore moveScore = new MoveScore
			{
				button = GameButton.SpawnUnit,
				unitType = unitType,
				lane = lane,
				score = DesireToDeployHeroInLane (simulation, unitType, lane)
			};

			moveScores.Add (moveScore);
		}

		/// <summary>
		/// Returns -1 when blocked; otherwise it returns the strongest weighted metric, which is
		/// never negative.
		/// </summary>
		private float DesireToDeployHeroInLane (Simulation simulation, UnitType unitType, int lane)
		{
			//Do not deploy the same unit twice, because of the limit
			if (summary.allies.Where(a => a.unitType == unitType).Any()) {
				return -1;
			}

			//Do not deploy if target tier is not unlocked
			if (summary.allyInvoker == null || !SummonerComponent.TierActive (
				    summary.allyInvoker.TierComponent.GetCurrentTier (), unitType)) {
				return -1;
			}
			//Cannot deploy a hero that is in the cool down.
			if (summary.allyInvoker.SummonerComponent.HasCooldown (unitType)) {
				return -1;
			}

			// Distances for deploy moves are measured from the ally invoker's position.
			return GetMaxScoreForAction (simulation, unitType, lane, "DEPLOY", summary.allyInvoker.posx);
		}

		/// <summary>
		/// Returns 0 when the powerup cannot be used; otherwise it scores the lane the unit is in,
		/// measured from the unit's position.
		/// </summary>
		private float DesireToDeployPowerup (Simulation simulation, UnitType unitType)
		{
			//Do not activate if there is no instance of the unit
			GameObject unit = summary.allies.Where (u => u.unitType == unitType).FirstOrDefault ();
			if (unit == null) {
				return 0;
			}
			//Do not activate a powerup, if it is not ready
			if (!unit.PowerupComponent.CanDeployActive ()) {
				return 0;
			}
			//Do not activate a powerup, if there is no mana left
			if (summary.allyInvoker == null || summary.allyInvoker.ManaComponent.Mana < 1) {
				return 0;
			}

			return GetMaxScoreForAction (simulation, unitType, unit.lane, "POWERUP", unit.posx);
		}

		private float GetMaxScoreForAction (Simulation simulation, UnitType unitType, int lane, string action, float fromPosition)
		{
			// The index is offset by one from the unit type value, and the resulting name is the
			// id part of the parameter keys.
			string armyUnit = bot.GetArmy ().heroes [1 + (int)unitType];

			ScoreMetrics allyMetric = getMetric (simulation, armyUnit, lane, true, action, fromPosition);
			ScoreMetrics enemyMetric = getMetric (simulation, armyUnit, lane, false, action, fromPosition);

			// Starting at 0 keeps the result non-negative; the move's score is its single
			// strongest metric among the six, not their sum.
			float maxScore = 0;

			maxScore = Math.Max (maxScore, allyMetric.DPSScore);
			maxScore = Math.Max (maxScore, allyMetric.HPScore);
			maxScore = Math.Max (maxScore, allyMetric.unitsScore);

			maxScore = Math.Max (maxScore, enemyMetric.DPSScore);
			maxScore = Math.Max (maxScore, enemyMetric.HPScore);
			maxScore = Math.Max (maxScore, enemyMetric.unitsScore);

			return maxScore;
		}

		public struct ScoreMetrics
		{
			public float DPSScore, HPScore, unitsScore;
		}

		/// <summary>
		/// Sums, over units and minions of one side in the lane, each stat times MULT times
		/// distance decay. Example: 10 dps with MULT 1 and DECAY 0.01 at 100 units away adds 10 *
		/// e^-1, about 3.7. A key absent from parameters makes the dictionary indexer throw.
		/// </summary>
		private ScoreMetrics getMetric (Simulation simulation, string unit, int lane, bool ally, string prefix, float fromPosition)
		{
			ScoreMetrics metric = new ScoreMetrics ();

			var units = simulation.GetObjectsOfTeam (ally ? bot.GetTeam () : OpponentTeam ())
                .Where (u => u.lane == lane)
                .Where (u => u.type == GameObjectType.Unit || u.type == GameObjectType.Minion);
            string suffix = ally ? "_ALLY" : "_ENEMY";
			foreach (var u in units) {
				var dist = Math.Abs (u.posx - fromPosition); 

				metric.DPSScore += (u.Stats.dps + u.Stats.magic_dps) * parameters [unit + prefix + "_DPS_MULT" + suffix] * Decay (dist, parameters [unit + prefix + "_DPS_DECAY" + suffix]);
				metric.HPScore += u.Stats.hp * parameters [unit + prefix + "_HP_MULT" + suffix] * Decay (dist, parameters [unit + prefix + "_HP_DECAY" + suffix]);
				// unitsScore counts units, each weighted only by MULT and distance.
				metric.unitsScore += parameters [unit + prefix + "_UNITS_MULT" + suffix] * Decay (dist, parameters [unit + prefix + "_UNITS_DECAY" + suffix]);
			}

			return metric;
		}

		private PlayerTeam OpponentTeam ()
		{
			// Any team other than Red is treated as opposing Red.
			return bot.GetTeam () == PlayerTeam.Red ? PlayerTeam.Blue : PlayerTeam.Red;
		}

		private void UpdateGameSummary (Simulation simulation)
		{
			// Invokers are looked up only while unset and then cached; allies, enemies and bonuses
			// are replaced on every call.
			if (summary.allyInvoker == null) {
				summary.allyInvoker = simulation.GetObjectsByType (GameObjectType.Invoker, bot.GetTeam ()).FirstOrDefault (o => o.SummonerComponent.playerId == bot.GetId ());
				if (summary.allyInvoker == null) {
					Logger.LogErrorFormat("No ally invokers were not found out from the summoner list, bot id: {0}, team: {1}", bot.GetId(), bot.GetTeam());
				}
			}
			if (summary.enemyInvoker == null) {
				summary.enemyInvoker = simulation.GetObjectsByType (GameObjectType.Invoker, OpponentTeam ()).FirstOrDefault (o => o.SummonerComponent.playerId != bot.GetId ());
				if (summary.enemyInvoker == null) {
					Logger.LogErrorFormat("No enemy invokers were not found out from the summoner list, bot id: {0}, team: {1}", bot.GetId(), OpponentTeam());
				}
			}
			summary.allies = simulation.GetObjectsOfTeam (bot.GetTeam ());
			summary.enemies = simulation.GetObjectsOfTeam (OpponentTeam ());

			// A deferred LINQ query: it is evaluated each time it is enumerated, not here.
			summary.bonuses = simulation.GetObjects().Where(o => o.team == PlayerTeam.None && o.BonusComponent != null);
		}

		private bool isDecisionFrame ()
		{
			frame++;
			if (frame < nextDecisionFrame)
				return false;

			frame = 0;
			int min = 25;
			int max = 50;
			// Random.Next excludes max, so decisions are 25 to 49 frames apart before any skill
			// delay.
			nextDecisionFrame = random.Next (min, max);

			return true;
		}

		/// <summary>
		/// For every enemy object, adds dps, hp, range, speed and shield, each scaled by its factor
		/// and by decay over distance to the ally invoker. An enemy at the invoker with all factors
		/// 1 contributes the plain sum of those stats.
		/// </summary>
		private float ThreatLevel ()
		{
			float res = 0;
			if (summary.allyInvoker == null) {
				Logger.LogError("BotSmartAI::Ally invoker received as null");
				return res;
			}

			foreach (var enemy in summary.enemies) {
				float dist = Math.Abs (summary.allyInvoker.posx - enemy.posx);
				res += enemy.Stats.dps * Decay (dist, parameters [AI.THREAT_BY_DPS_DECAY.ToString ()]) * parameters [AI.THREAT_BY_DPS_FACTOR.ToString ()];
				res += enemy.Stats.hp * Decay (dist, parameters [AI.THREAT_BY_HP_DECAY.ToString ()]) * parameters [AI.THREAT_BY_HP_FACTOR.ToString ()];
				res += enemy.Stats.range * Decay (dist, parameters [AI.THREAT_BY_RANGE_DECAY.ToString ()]) * parameters [AI.THREAT_BY_RANGE_FACTOR.ToString ()];
				res += enemy.Stats.speed * Decay (dist, parameters [AI.THREAT_BY_SPEED_DECAY.ToString ()]) * parameters [AI.THREAT_BY_SPEED_FACTOR.ToString ()];
				res += enemy.Stats.shield * Decay (dist, parameters [AI.THREAT_BY_SHIELD_DECAY.ToString ()]) * parameters [AI.THREAT_BY_SHIELD_FACTOR.ToString ()];
			}

			return res;
		}

		float Decay (float x, float decay)
		{
			// e^(-x * decay) is 1 at distance 0 or with decay 0, and about 0.37 when x * decay is
			// 1.
			return (float)Math.Pow (Math.E, -x * decay);
		}
	}
}
