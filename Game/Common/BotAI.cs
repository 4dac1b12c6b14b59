/*
 * Rule-based bot AI that waits a skill-based number of calls between decisions. When a decision is
 * due it may idle at random; otherwise it spawns a random unit key in the lane under most enemy
 * pressure. It switches the button to Powerup when a standing unit has a ready powerup with a
 * target. The frame and nextDecisionFrame fields carry the wait across calls to Evaluate, so
 * delays are counted in calls.
 */
using System;
using Messages;
using System.Collections.Generic;
using InGame.Utils;
using System.Linq;

namespace Common
{
	public class BotAI : IBotAI
	{
		private Messages.PlayerCommand command;
		private LanePlayer bot;
		private Random random;
		private int skill;
		private int nextDecisionFrame;
		private int frame;

		public BotAI(LanePlayer bot, Random random, int skill)
		{
			this.bot = bot;
			this.random = random;
			// Clamping keeps (10 - skill) between 1 and 10, so the delay range is never empty or
			// negative.
			this.skill = InGame.Utils.Utils.Clamp(skill, 0, 9);
			// The first decision comes after 0 to 24 calls.
			this.nextDecisionFrame = random.Next(25);
		}

		public PlayerCommand Evaluate(Simulation simulation)
		{
			this.frame++;
			if (this.frame < this.nextDecisionFrame)
			{
				return null;
			}
			this.frame = 0;
			// Example: skill 9 gives a wait of 15 to 24 calls, and skill 0 gives 150 to 249,
			// because the upper bound of Next is excluded.
			int minDelay = (10 - this.skill) * 15;
			int maxDelay = (10 - this.skill) * 25;
			this.nextDecisionFrame = this.random.Next(minDelay, maxDelay);
			command = null;
			int laneCount = 2;
			int idleChancePercent = 30;
			int maxAllyObjects = 50;
			// The wait has already been reset, so a 30% idle roll still costs a full delay.
			if (this.random.Next(100) < idleChancePercent)
			{
				return null;
			}
			// Without its own invoker on the field the bot issues nothing.
			GameObject masterInvoker = simulation.GetObjectsByType(GameObjectType.Invoker, bot.GetTeam()).FirstOrDefault(o => o.SummonerComponent.playerId == this.bot.GetId());
			if (masterInvoker == null)
			{
				return null;
			}
			PlayerTeam team = bot.GetTeam();
			IEnumerable<GameObject> allyUnits = simulation.GetObjectsOfTeam(team);
			// No spawning once the team has 50 or more objects.
			if (allyUnits.Count() >= maxAllyObjects)
			{
				return null;
			}
			IEnumerable<GameObject> enemyObjects = simulation.GetObjectsOfDifferentTeam(bot.GetTeam());
			IEnumerable<GameObject> neutralObjects = simulation.GetObjects().Where(o => o.team == PlayerTeam.None && o.BonusComponent != null);
			int[] lanePressure = new int[laneCount];
			for (int laneId = 0; laneId < laneCount; laneId++)
			{
				// Objects in the common zone count toward every lane.
				IEnumerable<GameObject> enemiesInLane = from o in enemyObjects
					where o.lane == laneId || o.commonZone
					select o;
				IEnumerable<GameObject> alliesInLane = from o in allyUnits
					where o.lane == laneId || o.commonZone
					select o;
				IEnumerable<GameObject> neutralsInLane = from o in neutralObjects
					where o.lane == laneId || o.commonZone
					select o;
				int enemyDps = enemiesInLane.Sum((GameObject o) => o.Stats.dps);
				int allyDps = alliesInLane.Sum((GameObject o) => o.Stats.dps);
				float enemyHealth = enemiesInLane.Sum((GameObject o) => o.health);
				float allyHealth = alliesInLane.Sum((GameObject o) => o.health);
				// Example: enemy dps 30 against ally 10, enemy health 200 against 150, 3 enemies,
				// 2 allies and 1 neutral give 20 + 50 + (3 - 2 + 2) * 10 = 100. Neutral bonus
				// objects add pressure and draw the bot to that lane.
				lanePressure[laneId] = (enemyDps - allyDps) + (int)(enemyHealth - allyHealth) + (enemiesInLane.Count() - alliesInLane.Count() + neutralsInLane.Count() * 2) * 10;
			}
			this.command = new PlayerCommand();
			this.command.frame = simulation.GetFrame();
			this.command.playerId = this.bot.GetId();
			int maxPressure = lanePressure.Max();
			// On ties IndexOf picks the lower lane.
			this.command.laneId = lanePressure.ToList().IndexOf(maxPressure);
			this.command.buttonId = GameButton.SpawnUnit;
			// The key is a random 0 to 3.
			this.command.key = this.random.Next(0, 4);
			IEnumerable<GameObject> objectsByType = simulation.GetObjectsByType(GameObjectType.Unit, bot.GetTeam());
			foreach (GameObject gameObject in objectsByType)
			{
				PowerupComponent powerupComponent = gameObject.PowerupComponent;
				UnitPower activePowerup = powerupComponent.GetActivePowerup();
				MoveComponent moveComponent = gameObject.MoveComponent;
				// The lane and key chosen for spawning stay set when the button changes to
				// Powerup.
				if (activePowerup != null && powerupComponent.GetCooldown() <= 0f && moveComponent != null && !moveComponent.Walking && this.PowerupHasTarget(activePowerup, powerupComponent))
				{
					this.command.buttonId = GameButton.Powerup;
				}
			}
			return this.command;
		}

		private bool PowerupHasTarget(UnitPower power, PowerupComponent powerComponent)
		{
			if (power == null)
			{
				return false;
			}
			if (powerComponent == null)
			{
				return false;
			}
			int chainIndex = 0;
			// Checks each link of the power's chain and stops at the first index that has targets.
			while (chainIndex < power.GetChain(new Func<UnitPower, UnitPower>(p => p.chainPower)).Count<UnitPower>())
			{
				if (powerComponent.HasTargets(chainIndex))
				{
					return true;
				}
				chainIndex++;
			}
			return false;
		}
	}
}
