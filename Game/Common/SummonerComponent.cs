/*
 * Controls when one team's player may summon its special units. A summon is blocked by the invoker
 * tower's tier, by a per-unit-type respawn cooldown, or by a unit of that type still alive. The
 * component listens to simulation events: when one of its team's units is destroyed, it starts
 * that type's cooldown using the current tier. It also holds Infect-flagged stat modifiers with
 * their own timers. Spawn frames, tier and modifiers are saved to and restored from the state
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using UnityEngine;

namespace Common
{
	public class SummonerComponent : Component
	{
		public int playerId;
	    public string player_public_id;
		private Simulation simulation;
		private int tier;
		/// <summary>
		/// Maps each unit type to the first frame at which it may spawn again. A missing key means
		/// no cooldown.
		/// </summary>
		private Dictionary<UnitType, int> nextFrameSpawn = new Dictionary<UnitType, int>();
		public GameObjectFactory factory;

	    private PlayerTeam team;

		/// <summary>
		/// Only modifiers carrying the Infect flag are stored here. Their timers are ticked in
		/// Update.
		/// </summary>
		List<StatModifier> modifiers = new List<StatModifier>();

		internal List<StatModifier> Modifiers
		{
			get
			{
				return modifiers;
			}
		}

		public SummonerComponent(PlayerTeam team, Simulation simulation,GameObject gameObject)
		{
			this.team = team;
			simulation.OnEvent += OnSimulationEvent;
			this.simulation = simulation;
		}

		public override void Update(float deltaTime)
		{
			modifiers.Update(deltaTime);
		}

		public override void GetState(GameObjectState state)
		{
			SummonerComponentState summonerComponentState = state.summonerState = new SummonerComponentState();
			// Always writes exactly four entries, in Unit1 to Unit4 order, with 0 for types that
			// have no entry. SetState reads them back by index, so both sides must keep this
			// order.
			summonerComponentState.nextFrameSpawn.Add(!nextFrameSpawn.ContainsKey(UnitType.Unit1) ? 0 : nextFrameSpawn[UnitType.Unit1]);
			summonerComponentState.nextFrameSpawn.Add(!nextFrameSpawn.ContainsKey(UnitType.Unit2) ? 0 : nextFrameSpawn[UnitType.Unit2]);
			summonerComponentState.nextFrameSpawn.Add(!nextFrameSpawn.ContainsKey(UnitType.Unit3) ? 0 : nextFrameSpawn[UnitType.Unit3]);
			summonerComponentState.nextFrameSpawn.Add(!nextFrameSpawn.ContainsKey(UnitType.Unit4) ? 0 : nextFrameSpawn[UnitType.Unit4]);
			summonerComponentState.tier = tier;
			modifiers.ForEach(x => summonerComponentState.modifiers.Add(x.Copy()));
		}

		public override void SetState(GameObjectState s)
		{
			nextFrameSpawn[UnitType.Unit1] = s.summonerState.nextFrameSpawn[0];
			nextFrameSpawn[UnitType.Unit2] = s.summonerState.nextFrameSpawn[1];
			nextFrameSpawn[UnitType.Unit3] = s.summonerState.nextFrameSpawn[2];
			nextFrameSpawn[UnitType.Unit4] = s.summonerState.nextFrameSpawn[3];
			tier = s.summonerState.tier;
			modifiers.Clear();
			s.summonerState.modifiers.ForEach(x => modifiers.Add(x.Copy()));
		}

		public void AddModifiers(IEnumerable<StatModifier> mods, string powerId = null)
		{
            modifiers.AddRange(mods.Where(m => (m.flags & StatModifierFlags.Infect) > 0).CopiesWithId(powerId));
		}

		public bool Invoke(UnitDescription unitDescription, int lane, GameButton buttonId, int playerId, UnitType unitType)
		{
			// The tier and cooldown checks apply only when the team has an invoker tower. Without
			// one, no tier gating happens here and only the alive-unit and cooldown checks below
			// apply.
			GameObject invokerTower = simulation.GetObjectsByType(GameObjectType.Invoker, team).FirstOrDefault();

			if(invokerTower != null)
			{
				TierComponent tierComponent = invokerTower.TierComponent;
				int currentTier = tierComponent == null ? 0 : tierComponent.GetCurrentTier();
				if(!TierActive(currentTier, unitType) || HasCooldown(unitType))
				{
					return false;
				}
			}

			// is one unit of that type is still alive ?
			if(simulation.GetObjects().Where(o => o.type == GameObjectType.Unit && o.team == team && o.unitType == unitDescription.unitType).Any())
			{
				return false;
			}

			if(HasCooldown(unitDescription.unitType))
			{
				return false;
			}
		
			simulation.SpawnUnit(unitDescription, factory, lane, buttonId, playerId, (int)unitType, 0, -1, float.MinValue);
			return true;
		}

		public bool HasCooldown(UnitType unitType)
		{
			if(nextFrameSpawn.ContainsKey(unitType))
			{
				int f = nextFrameSpawn[unitType];
				return f > simulation.GetFrame();
			}
			return false;
		}

		public static bool TierActive(int tier, UnitType unitType)
		{
			// A unit type is unlocked when its enum number is no greater than the tier number.
			return (int)unitType <= tier;
		}


		public float GetCooldown(UnitType unitType)
		{
			if(nextFrameSpawn.ContainsKey(unitType))
			{
				int f = nextFrameSpawn[unitType];
				// Remaining frames are converted to seconds at 0.04 seconds per frame, and never
				// go below zero. For example, spawn frame 150 at frame 100 gives 2.0 seconds.
				float t = (f - simulation.GetFrame()) * 0.04f;
				t = Math.Max(0, t);
				return t;
			}
			return 0;
		}

		void OnSimulationEvent(object sender, SimulationEvent args)
		{
			// The cooldown entry is set only when the stats list has an entry for the current
			// tier.
			if(args != null && args.type == "UnitDestroyed"
			   && args.target != null && args.target.team == team && args.target.StatsComponent != null
			   && args.target.Stats.tier_cooldowns.Count > tier)
			{
				// The tier's cooldown in seconds becomes a target frame. For example, 10 seconds
				// at frame 500 gives frame 750.
				nextFrameSpawn[args.target.unitType] = (int)(simulation.GetFrame() + (args.target.Stats.tier_cooldowns[tier] / 0.04f));
			}
		}

		public void SetTier(int tier)
		{
			this.tier = tier;
		}
	}
}
