/*
 * Defines per-object simulation components that each advance their own timers in Update and copy
 * their fields to and from a GameObjectState through GetState and SetState. LivingComponent holds
 * health, stun, evasion, stun immunity and an optional lifetime, and filters incoming attacks and
 * stat modifiers. ManaComponent fills a capped mana pool and a supercharge pool, both fed by kill
 * and damage callbacks. MinionSpawnerComponent refills a minion pool by tier and releases the
 * whole pool into a lane. MoveComponent walks, retreats, rides or shoves a unit along the lane,
 * reading LivingComponent-driven stun through gameObject.stunCooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Messages;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Common
{
	#region Living component
	/// <summary>
	/// Each timer counts down by deltaTime in Update and is clamped at zero, so a zero value means
	/// the effect is inactive.
	/// </summary>
	public class LivingComponent : Component
	{
		public const float
			HP_REGEN_MESSAGE_FREQUENCY = .5f;
		private GameObject gameObject;
		private Simulation simulation;
		public float health;
		public float evasionTime;		// Time of magic immunity and invulnerability to spells; set to zero if negative time passed
		public float unstoppableTime;	// Time of stun immunity; set to zero if negative time passed
		public UnitType unitType;		// Type of invoker's unit

		public float stunCooldown;      // Time left till the end of stun

		/// <summary>
		/// Only a positive value counts down; the default of -1 and zero both mean no lifetime
		/// limit.
		/// </summary>
		public float lifeTime = -1;     // Time of invoker magnet action (time left)
		public int hpRegenFrameStart;	// Used to count HP regen frequency

		public LivingComponent(GameObject gameObject, Simulation simulation, float health = 0, float lifeTime = -1, UnitType unitType = UnitType.None)
		{
			this.health = health;
			this.unitType = unitType;
			this.gameObject = gameObject;
			this.simulation = simulation;
			this.lifeTime = lifeTime;
		}

		/// <summary>
		/// The end-of-stun view event is raised here too, so a state restore that clears a running
		/// stun still tells the view, the same way Update does when the timer runs out.
		/// </summary>
		public override void SetState(GameObjectState s)
		{
			health = s.livingState.health;
			if (stunCooldown > 0 && s.livingState.stunCooldown <= 0)
			{
				gameObject.DispatchEvent("OnViewStunnedEnd", gameObject);
			}
			stunCooldown = s.livingState.stunCooldown;
			evasionTime = s.livingState.evasionTime;
			unstoppableTime = s.livingState.unstoppableTime;
			lifeTime = s.livingState.lifeTime;
		}

		public override void GetState(GameObjectState s) {
			s.livingState = new LivingComponentState();
			s.livingState.health = health;
			s.livingState.stunCooldown = stunCooldown;
			s.livingState.evasionTime = evasionTime;
			s.livingState.unstoppableTime = unstoppableTime;
			s.livingState.lifeTime = lifeTime;
		}

		/// <summary>
		/// Frame step used only to turn HP_REGEN_MESSAGE_FREQUENCY into a frame count: 0.5 / (1/25)
		/// truncates to 12 frames.
		/// </summary>
		private const float dt = 1.0f / 25;

		/// <summary>
		/// Empty hit passed when the lifetime expires, so the death is reported without an
		/// attacker.
		/// </summary>
		private static readonly HitParams hitDeadByLifetime = new HitParams();

		public override void Update(float deltaTime)
		{
			// Captured before the stun timer is changed so a stun that ends this frame still
			// reaches the end-event branch.
			bool wasStunned = stunCooldown > 0;
			// kill invoker if timer expired (invoker magnet)
			if (lifeTime > 0)
			{
				// Clamped to zero after firing so the death callback runs once; the next frame
				// fails the lifeTime > 0 test.
				if ((lifeTime -= deltaTime) <= 0)
				{
					lifeTime = 0;
					GameUtils.OnUnitDied(new AttackContext(null, gameObject, simulation, hitDeadByLifetime, null));
				};
			}
			if (evasionTime > 0)
			{
				evasionTime = Math.Max(0, evasionTime - deltaTime);
				if (evasionTime <= 0) {
					DispatchEvasionEnd ();
				}
			}
			if (unstoppableTime > 0)
			{
				unstoppableTime = Math.Max(0, unstoppableTime - deltaTime);
			}
			if (wasStunned)
			{
				stunCooldown -= deltaTime;
				if (stunCooldown <= 0)
				{
					stunCooldown = 0;
					gameObject.DispatchEvent ("OnViewStunnedEnd", gameObject);
				}
			}
			Messages.UnitStats stats = gameObject.Stats;
			// Regen runs only on living units; a negative rate keeps burning even at full health,
			// while a positive rate stops once health reaches stats.hp.
			if (health > 0 && (stats.hp_regen < 0 || (health < stats.hp && stats.hp_regen > 0)))
			{
				// calculate new health after regen per frame
				float regenDelta = stats.hp_regen * deltaTime;
				Logger.Log(string.Format("[#{3}] Unit {0} {2} for {1} HP", gameObject.gameObjectId, regenDelta, regenDelta > 0 ? "regenerated" : "burns", simulation.GetFrame()), Logger.Level.Medium);
				// apply regen to unit health (no damage to shields)
				HitParams hit = new HitParams();
				if (regenDelta > 0) hit.heal = regenDelta;
				else
				{
					// Actually - currently it has  hit.shield_piercing = false;  same as default value.
					hit.shield_piercing = false;
					hit.damage = -regenDelta;
				}
				// Regen goes through the normal attack path as a self-inflicted hit with a null
				// attacker, so evasion and other attack handling in AttackUnit apply to it.
				GameUtils.AttackUnit(new AttackContext(null, gameObject, simulation, hit, null), true);
				// Dispatch received or burned HP to view every 0.5 sec (every 12 frames)
				if ((simulation.GetFrame () - hpRegenFrameStart + 1) % (int)(HP_REGEN_MESSAGE_FREQUENCY / dt) == 0) {
					float shield = (gameObject.ShieldComponent != null) ? gameObject.ShieldComponent.shield : 0;
					GameUtils.SendDamageEventWithDeltas (simulation, gameObject, gameObject, shield <= 0 ? stats.hp_regen * HP_REGEN_MESSAGE_FREQUENCY : 0, shield > 0 ? stats.hp_regen * HP_REGEN_MESSAGE_FREQUENCY : 0);
				}
			}
		}

		/// <summary>
		/// A new stun never shortens a longer one still running, but the begin event always carries
		/// the new time and the unit's current action is interrupted either way.
		/// </summary>
		public void Stun(float time, GameObject byWho, bool shove)
		{
			stunCooldown = Math.Max(stunCooldown, time);
			gameObject.Interrupt();
			var evt = new ViewEventArgs
			{
				type = "OnViewStunnedBegin",
				target = byWho,
				parameters = new Dictionary<string, float>()
			};
			evt.parameters["shove"] = shove ? 1 : 0;
			evt.parameters["time"] = time;
			gameObject.DispatchEvent(evt);
		}

		/// <summary>
		/// Only runs when this unit is the target; it rewrites the hit in place, so it must be
		/// called before the hit is applied.
		/// </summary>
		internal void OnAttacked(AttackContext context)
		{
			if (context.enemy == gameObject)
			{
				if (unstoppableTime > 0)
				{
					context.hitParams.stun_time = 0;
					context.hitParams.shove_speed = 0;
				}
				// Evasion is spent on the first harmful hit: the timer resets to zero, and damage,
				// magic damage, stun and shove are all cancelled for that one hit.
				if (evasionTime > 0 && IsHarmful(context))
				{
					evasionTime = 0;
					DispatchEvasionEnd();
					context.hitParams.damage = 0;
					context.hitParams.magic_damage = 0;
					context.hitParams.stun_time = 0;
					context.hitParams.shove_speed = 0;
					Logger.Log(string.Format("{0}({1}) evaded a harmful attack", gameObject.Stats.name, gameObject.gameObjectId), Logger.Level.Medium);
				}
			}
		}

		/// <summary>
		/// Returns whether any modifier was harmful; it does not drop the modifiers itself. Evasion
		/// is cleared, and for each harmful modifier in the list the end event is sent and a log
		/// line is written, not just for the first.
		/// </summary>
		internal bool EvadeModifiers(IEnumerable<StatModifier> modifiers)
		{
			bool attackEvaded = false;
			if (evasionTime > 0)
			{
				foreach (var mod in modifiers)
				{
					if (IsHarmful(mod))
					{
						evasionTime = 0;
						DispatchEvasionEnd();
						Logger.Log(string.Format("{0}({1}) evaded an attack with bad {2}", gameObject.Stats.name, gameObject.gameObjectId, string.Format(mod.sum > 0 ? "{0}:{2}%" : "{0}:{1}", mod.field, mod.sum, mod.factor)), Logger.Level.Medium);
						attackEvaded = true;
					}
				}
			}
			return attackEvaded;
		}

		private void DispatchEvasionEnd()
		{
			var evt = new ViewEventArgs
			{
				type = "OnViewEvadeEnd"
			};
			gameObject.DispatchEvent(evt);
		}

		private bool IsHarmful(StatModifier mod)
		{
			// For every field but attack_speed a negative sum or factor counts as harmful; for
			// attack_speed the test is inverted and a non-negative modifier counts as harmful.
			bool baddy = mod.sum < 0 || mod.factor < 0;
			return mod.field == "attack_speed" ? !baddy : baddy;
		}

		/// <summary>
		/// Magic damage counts only while magic_resistance is below 1, and a shove counts only when
		/// it has positive speed and either an amount or a to-distance flag.
		/// </summary>
		private bool IsHarmful(AttackContext context)
		{
			return context.hitParams.damage > 0 || (context.hitParams.magic_damage > 0 && gameObject.Stats.magic_resistance < 1) || context.hitParams.stun_time > 0 || ((context.hitParams.shove_amount != 0 || context.hitParams.shove_to_distance) && context.hitParams.shove_speed > 0);
		}

		/// <summary>
		/// Like Stun and Evade, takes the larger of the current and new time so overlapping grants
		/// never cut the immunity short.
		/// </summary>
		internal void Unstoppable(float time, GameObject byWho)
		{
			unstoppableTime = Math.Max(unstoppableTime, time);
		}

		internal void Evade(float time, GameObject byWho)
		{
			evasionTime = Math.Max(evasionTime, time);
			DispatchEvasionBegin(time, byWho);
		}

		private void DispatchEvasionBegin(float time, GameObject byWho)
		{
			var evt = new ViewEventArgs
			{
				type = "OnViewEvadeBegin",
				target = byWho,
				parameters = new Dictionary<string, float>()
			};
			evt.parameters["time"] = time;
			gameObject.DispatchEvent(evt);
		}

	}
	#endregion
	#region Mana component
	/// <summary>
	/// Mana is capped at MAX_MANA; supercharge is capped at the cost of the unit's active ability
	/// and grows only while SuperChargeEnabled holds.
	/// </summary>
	public class ManaComponent : Component
	{
		private const float MAX_MANA = 4;

		// component's data
		private float manaReloadMultiplier = 1;
		private Simulation simulation;
		private GameObject gameObject;
		private float mana = 0;
		private float maxSuperCharge;
		private float superCharge = 0;

		public ManaComponent(Simulation simulation, GameObject gameObject, UnitDescription description)
		{
			this.simulation = simulation;
			this.gameObject = gameObject;

			// No active ability gives a cap of zero, so supercharge can never grow.
			maxSuperCharge = description.active != null ? description.active.cost : 0;
		}

		public override void Update(float deltaTime)
		{
			if (mana < MAX_MANA)
			{
				// The reload rate is the sum of mana_reload_rate over every object of the team
				// that has stats; for example rates 0.1 and 0.2 with multiplier 1 over 0.04 s add
				// 0.012 mana.
				var reload = simulation.GetObjectsOfTeam(gameObject.team).Where(u => u.Stats != null).Sum(u => u.Stats.mana_reload_rate);
				IncreaseMana(reload * manaReloadMultiplier * deltaTime);
			}
		}

		public override void SetState(GameObjectState s)
		{
			mana = s.manaState.mana;
			superCharge = s.manaState.superCharge;
			manaReloadMultiplier = s.manaState.manaReloadMultiplier;
		}

		public override void GetState(GameObjectState s)
		{
			s.manaState = new ManaComponentState();
			s.manaState.mana = mana;
			s.manaState.superCharge = superCharge;
			s.manaState.manaReloadMultiplier = manaReloadMultiplier;
		}

		public float Mana { get { return mana; } }
		public float SuperCharge { get { return superCharge; } }

		/// <summary>
		/// Has and Drain select the pool by fromSuperCharge; Drain is all or nothing and returns
		/// false without touching the pool when the amount is larger.
		/// </summary>
		internal bool Has(float amount, bool fromSuperCharge = false)
		{
			return amount <= (fromSuperCharge ? superCharge : mana);
		}

		internal bool Drain(float amount, bool fromSuperCharge = false)
		{
			return fromSuperCharge ? DrainSuperCharge(amount) : DrainMana(amount);
		}

		internal bool DrainMana(float amount)
		{
			if (amount > mana) return false;
			mana = Math.Max(0, mana - amount);
			return true;
		}

		internal bool DrainSuperCharge(float amount)
		{
			if (amount > superCharge) return false;
			superCharge = Math.Max(0, superCharge - amount);
			return true;
		}

		public void IncreaseMana(float amount)
		{
			mana = Math.Min(MAX_MANA, mana + amount);
		}

		private void IncreaseSuperCharge(float amount)
		{
			if (SuperChargeEnabled)
			{
				superCharge = Math.Min(maxSuperCharge, superCharge + amount);
				Logger.LogInfo(string.Format("[#{3,0000}] Team {2} got {0} supercharge -> {1}", amount, superCharge, gameObject.team, simulation.GetFrame()), Logger.Level.Medium);
			}
		}

		internal void SetReloadMultiplier(float manaReloadMultiplier)
		{
			this.manaReloadMultiplier = manaReloadMultiplier;
		}

		/// <summary>
		/// prevHP is the health before the hit. With hp 1000 a tenth is 100: going from 350 to 180
		/// health drops from tenth 3 to tenth 1, granting 2 times
		/// MANA_ON_INVOKER_TENTH_FRACTION_DESTROY.
		/// </summary>
		internal void OnDamagedEnemyUnit(AttackContext context, float prevHP)
		{
			var livin = context.enemy.LivingComponent;
			if (context.enemy.type == GameObjectType.Invoker && livin != null)
			{
				int tenth = context.enemy.Stats.hp / 10;
				int tenthNow = (int) (livin.health / tenth);
				int tenthBefore = (int) (prevHP / tenth);
				if (tenthBefore > tenthNow)
				{
					IncreaseMana((tenthBefore - tenthNow) * context.simulation.globals.Get("MANA_ON_INVOKER_TENTH_FRACTION_DESTROY"));
				}
			}
		}

		/// <summary>
		/// Rewards depend on the destroyed object's type; any type without a case gives nothing. A
		/// Unit4 unit uses the TITAN keys.
		/// </summary>
		internal void OnDestroyEnemyUnit(AttackContext context)
		{
			switch (context.enemy.type)
			{
			case GameObjectType.Minion:
				IncreaseMana(context.simulation.globals.Get("MANA_ON_MINION_DESTROY"));
				IncreaseSuperCharge(context.simulation.globals.Get("SUPERCHARGE_ON_KILL_MINION"));
				break;
			case GameObjectType.Tower:
				IncreaseMana(context.simulation.globals.Get("MANA_ON_TOWER_DESTROY"));
				IncreaseSuperCharge(context.simulation.globals.Get("SUPERCHARGE_ON_KILL_TOWER"));
				break;
			case GameObjectType.Unit:
				bool titan = context.enemy.unitType == UnitType.Unit4;
				IncreaseMana(context.simulation.globals.Get(titan ? "MANA_ON_TITAN_DESTROY" : "MANA_ON_UNIT_DESTROY"));
				IncreaseSuperCharge(context.simulation.globals.Get(titan ? "SUPERCHARGE_ON_KILL_TITAN" : "SUPERCHARGE_ON_KILL_UNIT"));
				// Extra supercharge: over every same-team invoker with a summoner component, each
				// UnitType for which HasCooldown is true adds one, and the total is multiplied by
				// SUPERCHARGE_EXTRA_PER_DEAD.
				if (superCharge < maxSuperCharge && SuperChargeEnabled)
				{
					int dead = 0;
					foreach (var invoker in simulation.GetObjects().Where(o => o.unitType == UnitType.Invoker && o.team == gameObject.team && o.SummonerComponent != null).Select(i => i.SummonerComponent))
					{
						foreach (UnitType type in Enum.GetValues(typeof(UnitType)))
						{
							if (invoker.HasCooldown(type))
							{
								dead++;
							}
						}
					}
					IncreaseSuperCharge(dead * context.simulation.globals.Get("SUPERCHARGE_EXTRA_PER_DEAD"));
				}
				break;
			}
		}

		public bool SuperChargeEnabled
		{
			get
			{
				return gameObject.PowerupComponent != null && gameObject.PowerupComponent.CanDeployActive();
			}
		}
	}
	#endregion
	#region MinionSpawner component
	/// <summary>
	/// The pool fills over time up to the tier's pool size and is emptied all at once by Spawn,
	/// either when the auto timer runs out or on an explicit Spawn(lane) call.
	/// </summary>
	public class MinionSpawnerComponent : Component
	{
		private int playerId = -1;
		/// <summary>
		/// Not set by the constructor; Spawn passes it unchanged to SpawnUnit.
		/// </summary>
		internal GameObjectFactory factory;
		private Simulation simulation;
		private List<Tier> tiers;
		private int tierNum = 0;

		internal UnitDescription minion;

		private int lane = 0;

		private float autoCooldown = 0;
		private int poolAmount = 0;
		private float poolCooldown = 5;

		public MinionSpawnerComponent(Simulation simulation, UnitDescription minion, List<Tier> tiers, int playerId, PlayerTeam team, MinionSpawnInitialize init)
		{
			this.simulation = simulation;
			this.minion = minion;
			this.tiers = tiers;
			this.playerId = playerId;

			tierNum = 0;
			var tier = Tier;
			poolCooldown = tier.spawnMinionPoolCooldown;

			autoCooldown = init.startingAutoCooldown;
			poolAmount = init.startingPoolAmount;
			lane = init.startingLane;
		}

		public Tier Tier { get { return tiers[tierNum]; } }
		public int PoolAmount { get { return poolAmount; } }
		public int PoolCap { get { return Tier.spawnMinionPoolSize; } }
		public float PoolCooldown { get { return poolCooldown; } }

		public override void Update(float deltaTime)
		{
			var tier = Tier;
			// A positive pool cooldown adds spawnMinionPoolStep every cooldown period, capped by
			// AddMinions; a zero cooldown fills the pool right away; a negative one adds nothing.
			if (tier.spawnMinionPoolCooldown > 0 && poolAmount < tier.spawnMinionPoolSize)
			{
				if ((poolCooldown -= deltaTime) <= 0)
				{
					poolCooldown = tier.spawnMinionPoolCooldown;
					AddMinions(tier.spawnMinionPoolStep);
				}
			}
			else if (tier.spawnMinionPoolCooldown == 0 && poolAmount < tier.spawnMinionPoolSize)
			{
				poolAmount = tier.spawnMinionPoolSize;
			}
			// The auto timer is only decremented while the tier has a positive auto cooldown, and
			// Spawn resets it.
			if (tier.spawnMinionAutoCooldown > 0 && (autoCooldown -= deltaTime) <= 0)
			{
				Spawn();
			}
		}

		private void AddMinions(int amount)
		{
			poolAmount += amount;
			if (poolAmount > Tier.spawnMinionPoolSize) poolAmount = Tier.spawnMinionPoolSize;
		}

		private void Spawn()
		{
			// The loop index goes to SpawnUnit with each minion, and the lane is reduced to 0 or
			// 1.
			for (int i = 0; i < poolAmount; i++)
			{
				simulation.SpawnUnit(minion, factory, lane % 2, GameButton.ServerCreateMinion, playerId, i);
			}
			poolAmount = 0;
			autoCooldown = Tier.spawnMinionAutoCooldown;
		}

		public override void SetState(GameObjectState s)
		{
			var state = s.minionSpawnerState;
			tierNum = state.tierNum;
			lane = state.lane;
			autoCooldown = state.autoCooldown;
			poolCooldown = state.poolCooldown;
			poolAmount = state.poolAmount;
		}

		public override void GetState(GameObjectState s)
		{
			s.minionSpawnerState = new MinionSpawnerState();
			s.minionSpawnerState.tierNum = tierNum;
			s.minionSpawnerState.lane = lane;
			s.minionSpawnerState.autoCooldown = autoCooldown;
			s.minionSpawnerState.poolCooldown = poolCooldown;
			s.minionSpawnerState.poolAmount = poolAmount;
		}

		/// <summary>
		/// Keeps the time already elapsed on the pool timer across a tier change: old cooldown 5
		/// with 2 left means 3 passed, so a new cooldown of 8 leaves 5.
		/// </summary>
		public void SetTier(int tierNum)
		{
			float passed = Tier.spawnMinionPoolCooldown - poolCooldown;
			this.tierNum = tierNum;
			var tier = Tier;
			poolCooldown = tier.spawnMinionPoolCooldown - passed;
		}

		internal void SetLane(int lane)
		{
			this.lane = lane;
		}

		internal void Spawn(int lane)
		{
			SetLane (lane);
			Spawn ();
		}

		/// <summary>
		/// The reward key includes the current pool size, for example a pool of 3 looks up
		/// MINIONS_ON_UNIT_LOSE_WITH_3 and falls back to the DEFAULT key when that global is
		/// missing. Only Unit-type objects count.
		/// </summary>
		internal void OnDestroyOwnUnit(AttackContext context)
		{
			var sim = context.simulation;
			var attacker = context.enemy;
			switch (attacker.type)
			{
			case GameObjectType.Unit:
				var g = sim.globals;
				var stat = "MINIONS_ON_UNIT_LOSE_WITH_" + poolAmount;
				if (!g.Has(stat)) stat = "MINIONS_ON_UNIT_LOSE_DEFAULT";
				AddMinions((int)g.Get(stat));
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Same lookup as for own losses, with the DESTROY keys.
		/// </summary>
		internal void OnDestroyEnemyUnit(AttackContext context)
		{
			var sim = context.simulation;
			var attacker = context.enemy;
			switch (attacker.type)
			{
			case GameObjectType.Unit:
				var g = sim.globals;
				var stat = "MINIONS_ON_UNIT_DESTROY_WITH_" + poolAmount;
				if (!g.Has(stat)) stat = "MINIONS_ON_UNIT_DESTROY_DEFAULT";
				AddMinions((int)g.Get(stat));
				break;
			default:
				break;
			}
		}
	}
	#endregion
	#region Move component
	/// <summary>
	/// Update gives riding first priority, then an active shove, then retreat or normal walking, so
	/// a shove or ride suppresses all walking for its duration.
	/// </summary>
	public class MoveComponent : Component
	{
		public enum State
		{
			Idle,
			Walking,
			Shoved,
			Riding
		}

		/// <summary>
		/// Shove durations are rounded to a whole number of these steps.
		/// </summary>
		const float TIMESTEP = 1f / 25;

		public bool Retreating { get; private set; }
		public bool Walking
		{
			get
			{
				return state == State.Walking;
			}
		}

		PowerupComponent powerup;
		AttackComponent attack;

		private State state = State.Idle;
		public float wait = 0;
		private float colFactor = 0.95f;
		private GameObject gameObject;
		private Simulation simulation;
		private ShoveState shoveState;

		public MoveComponent(GameObject gameObject, Simulation simulation)
		{
			this.gameObject = gameObject;
			this.simulation = simulation;
		}

		public override void Start()
		{
			powerup = gameObject.PowerupComponent;
			attack = gameObject.AttackComponent;
		}

		public void SetWait(float t)
		{
			wait = t;
		}

		/// <summary>
		/// Mana is spent per unit of time retreated, so the cost scales with deltaTime.
		/// </summary>
		static internal float GetRetreatCost(Simulation world, float deltaTime)
		{
			return world.globals.Get("RETREAT_COST") * deltaTime;
		}

		public override void Update(float deltaTime)
		{
			var Stats = gameObject.Stats;
			CheckTurnAround (Stats);

			// Riding ends once the projectile component is gone or no longer reports a ridden
			// projectile; movement itself is left to that projectile.
			if (state == State.Riding)
			{
				var projCom = gameObject.ProjectileComponent;
				if (projCom == null || !projCom.RidingProjectileId.HasValue)
				{
					state = State.Idle;
				}
			}
			else if (shoveState != null)
			{
				UpdateShove(deltaTime);
			}
			else
			{
				bool notHalted = true;
				// no move when halted by the current power
				if (powerup != null && attack != null && powerup.Attacking)
				{
					// While a power is attacking, the unit may still move only if the power does
					// not halt it and it has no attack target.
					notHalted &= !powerup.CurrentPowerHalts && attack.Enemy == null;
				}
				// No way to walk when stunned
				if (gameObject.stunCooldown > 0)
				{
					notHalted = false; // no move when stunned
				}
				// retreat backwards, paid with the owner's invoker mana
				if (Retreating && notHalted && (powerup == null || !powerup.Halting))
				{
					// Retreat is paid for by the invoker with the same owner; with no such invoker
					// or too little mana the unit stays put for this frame and state is left
					// unchanged.
					var invoker = simulation.GetObjectsByType(GameObjectType.Invoker, gameObject.team).Where(o => o.owner == gameObject.owner).FirstOrDefault();
					if (invoker == null) return;
					var mana = invoker.ManaComponent;
					if (mana == null || !mana.DrainMana(GetRetreatCost(simulation, deltaTime))) return;
					// Red units retreat toward negative x and Blue toward positive x, at the
					// absolute value of their speed.
					float retreatPos = gameObject.posx - Math.Abs(Stats.speed) * deltaTime * (gameObject.team == PlayerTeam.Red ? 1 : -1);
					float halfLane = simulation.globals.laneLength / 2;
					// A step that would leave the lane is skipped entirely rather than clamped to
					// the lane edge.
					if (!(retreatPos < -halfLane) && !(retreatPos > halfLane))
					{
						gameObject.posx = retreatPos;
					}
					return;
				}
				// No way to walk when attacking enemy unit
				notHalted &= attack == null || !attack.HasEnemy;
				if (notHalted)
				{
					state = State.Idle;

					// next position
					float partDistance = Stats.speed * deltaTime;
					float nextPos = gameObject.posx + partDistance;
					int direction = Math.Sign(partDistance);
					float overstepDistance = 0;
					// MoveCollides reports how far the next position overlaps an obstacle; an
					// overlap larger than this frame's step is ignored.
					notHalted = !GameUtils.MoveCollides(simulation, nextPos, direction, gameObject, out overstepDistance, colFactor);
					if (Math.Abs(partDistance) < overstepDistance)
					{
						overstepDistance = 0;
					}
					if (notHalted || overstepDistance != 0)
					{
						// Steps back by the overlap so the unit ends touching, not inside, the
						// wall or barrier; a blocked move still happens when there is overlap to
						// undo.
						gameObject.posx = nextPos - direction * overstepDistance; // move away from walls and barrier
						var prevState = state;
						state = State.Walking;
						if (prevState != State.Walking)
						{
							gameObject.DispatchEvent("OnViewWalk", gameObject);
						}
					}
				}
				// stop walking when halted (attacking, stopped, stunned)
				if (!notHalted) state = State.Idle;
			}
		}

		/// <summary>
		/// Past the barrier, which sits invokerOffset inside the lane end, a forward-moving unit
		/// gets a factor -2 modifier on INTERNAL_MVT_SPEED under the Internal-TurnAround key; once
		/// it moves back inside, that key is removed.
		/// </summary>
		private void CheckTurnAround(UnitStats stats)
		{
			var barrier = simulation.globals.laneLength / 2 - simulation.globals.invokerOffset;
			if ((gameObject.team == PlayerTeam.Red && stats.speed > 0 && gameObject.posx > barrier)
				|| (gameObject.team == PlayerTeam.Blue && stats.speed < 0 && gameObject.posx < -barrier))
			{
				Logger.Log(string.Format("[#{0}] Minion {1}({2}) went behind of enemy invoker and turned back.", simulation.GetFrame(), stats.name, gameObject.gameObjectId), Logger.Level.Medium);
				var speedMod = new StatModifier();
				speedMod.factor = -2;
				speedMod.field = "INTERNAL_MVT_SPEED";

				gameObject.AddModifiers(new[] { speedMod }, "Internal-TurnAround", true);
			}
			else if ((gameObject.team == PlayerTeam.Red && stats.speed < 0 && gameObject.posx < barrier)
				|| (gameObject.team == PlayerTeam.Blue && stats.speed > 0 && gameObject.posx > -barrier))
			{
				Logger.Log(string.Format("[#{0}] Minion {1}({2}) went back ahead of enemy invoker and turned back.", simulation.GetFrame(), stats.name, gameObject.gameObjectId), Logger.Level.Medium);
				gameObject.StatsComponent.RemoveModifiers("Internal-TurnAround");
			}
		}

		public override void SetState(GameObjectState state)
		{
			// When a restored state clears a running shove, the end event is sent here so the view
			// does not keep showing the shove.
			if (shoveState != null && shoveState.time > 0 && (state.moveState.shoveState == null || state.moveState.shoveState.time <= 0))
			{
				shoveState = null;
				this.state = State.Idle;
				gameObject.DispatchEvent("OnViewShovedEnd", gameObject);
			}
			// The shove state is copied so later UpdateShove calls do not change the state object
			// passed in.
			shoveState = state.moveState.shoveState != null ? state.moveState.shoveState.Copy() : null;
			this.state = state.moveState.state;
			Retreating = state.moveState.retreating;
		}

		public override void GetState(GameObjectState s)
		{
			s.moveState = new MoveComponentState();
			s.moveState.state = state;
			s.moveState.retreating = Retreating;
			if (shoveState != null)
			{
				s.moveState.shoveState = new ShoveState
					{
						time = shoveState.time,
						speed = shoveState.speed,
						shover = shoveState.shover
					};
			}
		}

		public void Shove(float speed, float time, GameObject shover)
		{
			shoveState = new ShoveState();
			// Rounding keeps the travelled distance: time 0.1 is 2.5 steps, rounded to 2, so the
			// shove lasts 0.08 s and speed is scaled by 0.1/0.08 = 1.25. At least one step is
			// always used.
			int timestepsNeeded = Math.Max (1, (int)Math.Round(Math.Abs(time) / TIMESTEP));
			shoveState.shover = shover != null ? shover.gameObjectId : -1;
			shoveState.time = TIMESTEP * timestepsNeeded;
			shoveState.speed = speed * (time / shoveState.time);
			state = State.Shoved;

			var args = new ViewEventArgs()
			{
				type = "OnViewShovedBegin",
				target = shover,
				position = gameObject.posx + shoveState.speed * shoveState.time,
				lane = gameObject.lane,
				parameters = new Dictionary<string, float>()
			};
			args.parameters.Add("speed", shoveState.speed);
			args.parameters.Add("time", shoveState.time);
			gameObject.DispatchEvent(args);
		}

		private void UpdateShove(float deltaTime)
		{
			shoveState.time -= deltaTime;
			if (shoveState.time < 0)
			{
				// On the last frame only the remaining time is applied, so the total distance is
				// speed times the rounded duration.
				deltaTime += shoveState.time;
			}
			float posx = gameObject.posx + shoveState.speed * deltaTime;
			GameUtils.ClampToBounds(simulation.globals, ref posx, gameObject.Stats, colFactor);
			gameObject.posx = posx;

			// The small margin ends the shove even when float rounding leaves a tiny positive
			// remainder.
			if (shoveState.time - 0.001f <= 0)
			{
				EndShove();
			}
		}

		private void EndShove()
		{
			if (shoveState != null)
			{
				state = State.Idle;
				// A shover id of -1 means no shover; otherwise the shover's power is told the
				// shove finished, if the shover still exists.
				if(shoveState.shover >= 0)
				{
					GameObject shover = simulation.GetObjectById(shoveState.shover);
					if (shover != null && shover.PowerupComponent != null)
					{
						shover.PowerupComponent.OnShoveFinished();
					}
				}
				shoveState = null;
				gameObject.DispatchEvent("OnViewShovedEnd", gameObject);
			}
		}

		/// <summary>
		/// Retreating persists until CancelRetreat; Update does the actual movement and mana drain
		/// each frame.
		/// </summary>
		public void Retreat()
		{
			if (!Retreating)
			{
				Retreating = true;
				if (state == State.Idle)
				{
					state = State.Walking;
					gameObject.DispatchEvent("OnViewWalk", gameObject);
				}
			}
		}

		public void CancelRetreat()
		{
			if (Retreating)
			{
				Retreating = false;
				if (state == State.Walking)
				{
					state = State.Idle;
					gameObject.DispatchEvent("OnViewIdle", gameObject);
				}
			}
		}

		internal void OnProjectileRiddenDeath()
		{
			if (state == State.Riding) state = State.Idle;
		}

		internal void StartRiding()
		{
			state = State.Riding;
		}

		/// <summary>
		/// Ends any running shove so the shover is notified and the view gets the shove end event
		/// when the unit dies.
		/// </summary>
		internal void OnUnitDied()
		{
			EndShove();
		}
	}
	#endregion
}
