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
			this.skill = InGame.Utils.Utils.Clamp(skill, 0, 9);
			// A random first delay of 0 to 24 frames keeps several bots from all acting on the
			// same frame.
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
			// The decision delay shrinks as skill rises: skill 0 waits 150 to 249 frames, skill 9
			// waits 15 to 24.
			int num = (10 - this.skill) * 15;
			int num2 = (10 - this.skill) * 25;
			int min = num;
			int max = num2;
			this.nextDecisionFrame = this.random.Next(min, max);
			command = null;
			int num3 = 2;
			int num4 = 30;
			int num5 = 50;
			// Even when a decision is due, 30% of decisions do nothing, and the new delay has
			// already been set.
			if (this.random.Next(100) < num4)
			{
				return null;
			}
			// Without this bot's own invoker on the field it cannot spawn.
			GameObject masterInvoker = simulation.GetObjectsByType(GameObjectType.Invoker, bot.GetTeam()).FirstOrDefault(o => o.SummonerComponent.playerId == this.bot.GetId());
			if (masterInvoker == null)
			{
				return null;
			}
			PlayerTeam team = bot.GetTeam();
			IEnumerable<GameObject> allyUnits = simulation.GetObjectsOfTeam(team);
			// Stops spawning at 50 objects on the bot's team.
			if (allyUnits.Count() >= num5)
			{
				return null;
			}
			IEnumerable<GameObject> enemyObjects = simulation.GetObjectsOfDifferentTeam(bot.GetTeam());
			IEnumerable<GameObject> neutralObjects = simulation.GetObjects().Where(o => o.team == PlayerTeam.None && o.BonusComponent != null);
			int[] array = new int[num3];
			for (int laneId = 0; laneId < num3; laneId++)
			{
				// Objects in the common zone count toward every lane.
				IEnumerable<GameObject> source = from o in enemyObjects
					where o.lane == laneId || o.commonZone
					select o;
				IEnumerable<GameObject> source2 = from o in allyUnits
					where o.lane == laneId || o.commonZone
					select o;
				IEnumerable<GameObject> source3 = from o in neutralObjects
					where o.lane == laneId || o.commonZone
					select o;
				int num6 = source.Sum((GameObject o) => o.Stats.dps);
				int num7 = source2.Sum((GameObject o) => o.Stats.dps);
				float num8 = source.Sum((GameObject o) => o.health);
				float num9 = source2.Sum((GameObject o) => o.health);
				// Lane pressure is enemy minus ally dps and health, plus 10 per unit of count
				// difference, with each neutral bonus object worth 20. The highest score is the
				// lane most in need.
				array[laneId] = 1 * (num6 - num7) + 1 * (int)(num8 - num9) + (source.Count() - source2.Count() + source3.Count() * 2) * 10;
			}
			this.command = new PlayerCommand();
			this.command.frame = simulation.GetFrame();
			this.command.playerId = this.bot.GetId();
			int laneIndex = array.Max();
			// On a tie, IndexOf picks the lowest lane id.
			this.command.laneId = array.ToList().IndexOf(laneIndex);
			this.command.buttonId = GameButton.SpawnUnit;
			int num10 = 0;
			// Key is a random value from 0 to 3.
			this.command.key = num10 + this.random.Next(0, 4);
			IEnumerable<GameObject> objectsByType = simulation.GetObjectsByType(GameObjectType.Unit, bot.GetTeam());
			foreach (GameObject gameObject in objectsByType)
			{
				PowerupComponent powerupComponent = gameObject.PowerupComponent;
				UnitPower activePowerup = powerupComponent.GetActivePowerup();
				MoveComponent moveComponent = gameObject.MoveComponent;
				// Any ready, standing unit with a powerup that has a target turns the spawn into a
				// powerup command, keeping the chosen lane and key.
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
			int num = 0;
			// Tries each power in the chain and stops at the first chain index that has targets.
			while (num < power.GetChain(new Func<UnitPower, UnitPower>(p => p.chainPower)).Count<UnitPower>())
			{
				if (powerComponent.HasTargets(num))
				{
					return true;
				}
				num++;
			}
			return false;
		}
	}
}
