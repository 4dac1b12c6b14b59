/*
 * Runs a unit's basic attack as a timed state machine driven by Update each tick. It first
 * reselects a target, then moves Idle → Charging → Recovering → Idle on the cooldown timer, or
 * stays in Continuous and deals damage every tick. A hit goes out as a projectile through the
 * ProjectileComponent, as an area strike on enemies near the target, or as a single hit through
 * GameUtils.AttackUnit, and each kind fires view events. A stun or an active powerup attack
 * cancels the cycle, and an AutomaticComponent can take over an idle slot. Snapshots keep only the
 * enemy's id, and PostLoad turns it back into an object reference.
 */
using System;
using Messages;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;

namespace Common
{
    public class AttackComponent : Component
    {
        /// <summary>
        /// Idle waits attack_idle, Charging waits charge before the hit, Recovering waits recover
        /// after it, and Continuous damages every tick while it has an enemy.
        /// </summary>
        public enum State
        {
            Idle, Charging, Recovering, Continuous
        }

        /// <summary>
        /// Set in Start; true only when an area attack with a positive radius is configured, which
        /// switches melee hits to AreaAttack.
        /// </summary>
        bool haveAreaAttack;
        GameObject gameObject;
        Simulation simulation;
        GameObject enemy;
        /// <summary>
        /// Id of the current enemy, or -1 when there is none; after SetState it is all that remains
        /// until PostLoad resolves it.
        /// </summary>
        int enemyID = -1;
        /// <summary>
        /// Seconds left in the current state. Update subtracts deltaTime first, so it can fall
        /// below zero while Idle with no enemy.
        /// </summary>
        float cooldown;
        State state;
        PowerupComponent powerup;
        AutomaticComponent automatic;
        /// <summary>
        /// The attack_rate the current cooldown was measured against; OnChangedAttackSpeed compares
        /// it with the new stat to rescale the cooldown.
        /// </summary>
        float attackRate;

        public AttackComponent(GameObject gameObject,  Simulation world)
        {
            this.gameObject = gameObject;
            simulation = world;
        }
        /// <summary>
        /// True in Charging, Recovering and Continuous.
        /// </summary>
        public bool Attacking
        {
            get { return state != State.Idle; }
        }
        public GameObject Enemy
        {
            get { return enemy; }
        }
        public bool HasEnemy
        {
            get
            {
                return Enemy != null;
            }
        }
        public override void Start()
        {
            var stats = gameObject.Stats;
            // A null areaAttack, or a radius of zero or less, keeps melee on single-target hits.
            haveAreaAttack = stats.areaAttack != null && stats.areaAttack.radius > 0;
            powerup = gameObject.PowerupComponent;
            automatic = gameObject.AutomaticComponent;
            attackRate = stats.attack_rate;
        }
        public override void GetState(Messages.GameObjectState s)
        {
            s.attackState = new AttackComponentState();
            s.attackState.cooldown = cooldown;
            s.attackState.attackRate = attackRate;
            s.attackState.state = state;
            // A dead enemy is written as -1, so a restored snapshot does not target it again.
            s.attackState.enemyID = enemy == null || enemy.health <= 0 ? -1 : enemy.gameObjectId;
        }
        public override void SetState(Messages.GameObjectState s)
        {
            cooldown = s.attackState.cooldown;
            state = s.attackState.state;
            enemyID = s.attackState.enemyID;
            attackRate = s.attackState.attackRate;
        }
        /// <summary>
        /// Runs after SetState. The saved id is turned into an object reference here, and if no
        /// object with that id exists the id falls back to -1.
        /// </summary>
        public override void PostLoad()
        {
            enemy = simulation.GetObjectById(enemyID);
            if (enemy == null)
            {
                enemyID = -1;
            }
        }
        /// <summary>
        /// Rescales the running cooldown when attack_rate changes. speedChange is the old rate over
        /// the new one; the remaining fraction is cooldown over the current state's delay times
        /// speedChange, clamped to 0..1, then applied to the plain delay. Example: a rate going
        /// from 1 to 2 gives 0.5, so Charging with charge 0.6 and cooldown 0.15 gives 0.6 × (0.15 /
        /// 0.3) = 0.3.
        /// </summary>
        public void OnChangedAttackSpeed()
        {
            var stats = gameObject.Stats;
            var speedChange = attackRate / stats.attack_rate;
            // When the rate is unchanged, both attackRate and cooldown are left alone.
            if (speedChange != 1)
            {
                attackRate = stats.attack_rate;
                float cooldownDelay;
                float oldCooldownDelay;
                switch (state)
                {
                    case State.Charging:
                        cooldownDelay = stats.charge * speedChange;
                        oldCooldownDelay = stats.charge;
                        break;
                    case State.Recovering:
                        cooldownDelay = stats.recover * speedChange;
                        oldCooldownDelay = stats.recover;
                        break;
                    case State.Idle:
                    // Continuous also falls through to here, so it is scaled against attack_idle.
                    default:
                        cooldownDelay = stats.attack_idle * speedChange;
                        oldCooldownDelay = stats.attack_idle;
                        break;
                }
                // The clamp keeps the result between zero and the full delay, even when cooldown
                // was negative or longer than the scaled delay.
                cooldown = oldCooldownDelay * Math.Max(0f, Math.Min(1f, cooldown / cooldownDelay));
            }
        }
        public override void Update(float deltaTime)
        {
            // Target selection runs every tick, even while stunned, so Enemy and enemyID stay
            // current when the attack is suspended.
            FindEnemy();

            // A stun or a powerup attack drops any attack in progress back to Idle. The timer is
            // also paused, because the return comes before cooldown is reduced.
            if (gameObject.stunCooldown > 0 || (powerup != null && powerup.Attacking))
            {
                AbortAttack();
                return;
            }

            var stats = gameObject.Stats;

            cooldown -= deltaTime;
            switch (state)
            {
                case State.Idle:
                    if (cooldown <= 0)
                    {
                        // An automatic power that fires on auto-attack uses this idle slot instead
                        // of a normal attack: the idle wait restarts and no charge begins.
                        if (automatic != null && automatic.OnAutoAttack())
                        {
                            cooldown = stats.attack_idle;
                        }
                        else if (enemy != null)
                        {
                            // With no enemy, Idle keeps waiting with cooldown already at or below
                            // zero, so charging starts on the first tick an enemy appears.
                            Charge();
                        }
                    }
                    break;

                case State.Continuous:
                    if (enemy != null)
                    {
                        ContinuousDamage();
                    }
                    else
                    {
                        AbortAttack();
                    }
                    // Continuous does not leave by itself. The timer just wraps to recover, and
                    // the state ends through AbortAttack, for example when the enemy is lost, or
                    // through Interrupt.
                    if (cooldown <= 0.0f)
                    {
                        cooldown = stats.recover;
                    }
                    break;

                case State.Charging:
                    if (cooldown <= 0)
                    {
                        // recover is set before the hit so that the switch to Recovering starts
                        // with the right wait. If the enemy is gone, the abort still leaves this
                        // recover time as the Idle wait.
                        cooldown = stats.recover;
                        if (enemy != null)
                        {
                            PerformAttack();
                        }
                        else
                        {
                            AbortAttack();
                        }
                    }
                    break;

                case State.Recovering:
                    if (cooldown <= 0)
                    {
                        // Finishing recovery restarts the attack_idle wait and tells the view the
                        // unit is idle.
                        state = State.Idle;
                        cooldown = stats.attack_idle;

                        gameObject.DispatchEvent(new ViewEventArgs { 
                            type = "OnViewAttackIdle",
                            powerType = PowerType.None,
                        });
                    }
                    break;
                
            }
        }
        /// <summary>
        /// Returns to Idle without touching cooldown. OnViewAttackIdle fires only when an attack
        /// was actually in progress, so repeated aborts during a stun send no repeated events.
        /// </summary>
        public void AbortAttack()
        {
            var s = state;
            state = State.Idle;
            if (s != State.Idle)
            {
                gameObject.DispatchEvent(new ViewEventArgs
                {
                    type = "OnViewAttackIdle",
                    target = null,
                    powerType = PowerType.None
                });
            }
        }
        /// <summary>
        /// While walking, range shrinks by hysteresis, so a moving unit needs its target closer
        /// than a standing one does. With range 5 and hysteresis 0.5 the result is 4.5 while
        /// walking and 5 otherwise.
        /// </summary>
        static float MoveRange(MoveComponent move, UnitStats stats)
        {
            return move == null || !move.Walking ? stats.range : stats.range - stats.hysteresis;
        }

        /// <summary>
        /// Projectile stats take priority over melee. Either way the state moves to Recovering,
        /// whose wait Update set just before the call.
        /// </summary>
        void PerformAttack()
        {
            UnitStats stats = gameObject.Stats;

            if (stats.projectile_params != null)
            {
                ProjectileAttack();
            }
            else
            {
                MeleeAttack();
            }

            state = State.Recovering;
        }

        /// <summary>
        /// Life is read before the hit so that SendDamageEvent gets the pre-hit hp and shield. The
        /// area strike is centred on the enemy's position.
        /// </summary>
        void MeleeAttack()
        {
            float currentHp, currentShield;
            GameUtils.GetCurrentLife(enemy, out currentHp, out currentShield);

            UnitStats stats = gameObject.Stats;

            if (haveAreaAttack)
            {
                AreaAttack(enemy.posx);
            }
            else
            {
                SingleAttack(stats);
            }

            GameUtils.SendDamageEvent(simulation, gameObject, enemy, currentHp, currentShield);

            gameObject.DispatchEvent(new ViewEventArgs { type = "OnViewAttack", target = enemy, position = enemy.posx, lane = enemy.lane, parameters = null });
            var deployEvent = new ViewEventArgs
            {
                type = "OnViewDeploy", position = gameObject.posx, target = gameObject, lane = gameObject.lane
            };
            gameObject.DispatchEvent(deployEvent);
            deployEvent.parameters = new Dictionary<string, float>
            {
                { "elasticTarget", 0 }
            };
        }

        /// <summary>
        /// Damage per hit is the attack_rate from the Original stats times the current dps; with
        /// rate 1.5 and dps 20 a hit deals 30.
        /// </summary>
        void SingleAttack(UnitStats stats)
        {
            var hitParams = stats.hitParams.Copy();
            hitParams.damage = gameObject.StatsComponent.Original.attack_rate * stats.dps;
            hitParams.magic_damage = gameObject.StatsComponent.Original.attack_rate * stats.magic_dps;

            AttackContext ctx = new AttackContext(gameObject, enemy, simulation, hitParams, null);
            GameUtils.AttackUnit(ctx, true);
        }

        /// <summary>
        /// Builds a ProjectileConfig from the stats and hands it to the ProjectileComponent, aimed
        /// at the current enemy. The config carries the same per-hit damage formula as melee, an
        /// influence tagged with the unit name plus Proj that targets enemies of all object types,
        /// and an optional shove target.
        /// </summary>
        void ProjectileAttack()
        {
            var stats = gameObject.Stats;

            ProjectileConfig config = default(ProjectileConfig);
            config.parameters = stats.projectile_params.Copy();
            config.hitParams = stats.hitParams.Copy();
            config.hitParams.damage = gameObject.StatsComponent.Original.attack_rate * stats.dps;
            config.hitParams.magic_damage = gameObject.StatsComponent.Original.attack_rate * stats.magic_dps;
            config.powerId = stats.name;
            config.statModifiers = stats.statModifiers;

            config.influence = new Influence();
            config.influence.id = stats.name + "Proj";
            config.influence.side = InfluenceSide.Enemy;
            config.influence.type = stats.areaAttack == null ? InfluenceType.PotentialTarget : InfluenceType.Area;
            config.influence.units = GameObjectType.All;

            if (config.hitParams.shove_to_distance)
            {
                config.shoveToTarget = true;
                // The shove point is the attacker's own position plus shove_amount scaled by
                // SpeedFactor; for example 10 + 1 × 3 = 13 when SpeedFactor is 1 and shove_amount
                // is 3.
                config.shoveTarget = gameObject.posx + GameUtils.SpeedFactor(gameObject) * config.hitParams.shove_amount;
            }
            else
            {
                config.shoveToTarget = false;
            }

            // An area attack sets the influence radius; otherwise the projectile affects one unit
            // within radius 1.
            if (stats.areaAttack != null)
            {
                config.influence.type = InfluenceType.Area;
                config.influence.radius = stats.areaAttack.radius;
            }
            else
            {
                config.influence.type = InfluenceType.Area;
                config.influence.count = 1;
                config.influence.radius = 1;
            }

            gameObject.ProjectileComponent.Attack(enemy, PowerType.None, config);
        }

        /// <summary>
        /// Hits every living enemy within areaAttack.radius of center, nearest to the attacker
        /// first. Base damage is truncated to an int, then the first target takes first percent and
        /// the rest take others percent. Rate 1.5 and dps 13 give 19; with first 100 and others 50,
        /// that is 19 for the first target, then 9.5 each.
        /// </summary>
        public void AreaAttack(float center)
        {
            UnitStats stats = gameObject.Stats;
            UnitStats originalStats = gameObject.StatsComponent.Original;
            // Sorting is by distance to the attacker, not to center, so the unit nearest the
            // attacker gets the first share.
            var targets = FindAreaEnemies(center).OrderBy(o => Math.Abs(o.posx - gameObject.posx)).ToList();
            int dmgFirstTarget = (int)(originalStats.attack_rate * stats.dps);
            int magicDmgFirstTarget = (int)(originalStats.attack_rate * stats.magic_dps);

            // targets is taken once as a list, so units that die during the loop do not shift the
            // indices of the others.
            for (int i = 0; i < targets.Count(); i++)
            {
                float dmgCurrentTarget = i == 0 ? dmgFirstTarget * (stats.areaAttack.first / 100.0f) : dmgFirstTarget * (stats.areaAttack.others / 100.0f);
                float magicDmgCurrentTarget = i == 0 ? magicDmgFirstTarget * (stats.areaAttack.first / 100.0f) : magicDmgFirstTarget * (stats.areaAttack.others / 100.0f);

                Messages.HitParams hitParams = stats.hitParams.Copy();
                hitParams.damage = dmgCurrentTarget;
                hitParams.magic_damage = magicDmgCurrentTarget;

                AttackContext ctx = new AttackContext(gameObject, targets.ElementAt(i), simulation, hitParams, null);
                GameUtils.AttackUnit(ctx, true);
            }
        }

        /// <summary>
        /// Deals dps per fixed simulation step rather than per deltaTime, so each call deals dps
        /// times Simulation.FIXED_DELTA. It runs once per Update while Continuous.
        /// </summary>
        void ContinuousDamage()
        {
            float currentHp, currentShield;
            GameUtils.GetCurrentLife(enemy, out currentHp,out currentShield);

            UnitStats stats = gameObject.Stats;

            Messages.HitParams hitParams = stats.hitParams.Copy();
            hitParams.damage = stats.dps * Simulation.FIXED_DELTA;
            hitParams.magic_damage = stats.magic_dps * Simulation.FIXED_DELTA;

            AttackContext ctx = new AttackContext(gameObject, enemy, simulation, hitParams, null);
            GameUtils.AttackUnit(ctx, true);

            GameUtils.SendDamageEvent(simulation, gameObject, enemy, currentHp, currentShield);

            gameObject.DispatchEvent(new ViewEventArgs { type = "OnViewAttack", target = enemy, position = enemy.posx, lane = enemy.lane, parameters = null });
        }
        /// <summary>
        /// Starts an attack on the current enemy. A continuous unit skips charging and deals damage
        /// from the next tick on. Both modes set cooldown to charge; in Continuous that only
        /// decides when the timer wraps to recover.
        /// </summary>
        void Charge()
        {
            var stats = gameObject.Stats;
            state = stats.continuous ? State.Continuous : State.Charging;
            cooldown = stats.charge;
            gameObject.DispatchEvent("OnViewCharge", enemy);
        }
        /// <summary>
        /// Keeps the current enemy while it is still in range and switches only to a strictly
        /// closer one by ClosestRule, so ties do not flip the target. Otherwise it picks the
        /// closest enemy in range, or null. Invokers pass true to ignore target blockers.
        /// </summary>
        void FindEnemy()
        {
            bool ignoreTargetBlockers = gameObject.type == GameObjectType.Invoker;
            float minEnemyRange, maxEnemyRange;
            // Order matters here: radius comes back as the max range and distance as the min
            // range.
            AttackRange(gameObject, out maxEnemyRange, out minEnemyRange);
            if (enemy != null && GameUtils.IsEnemyInRange(simulation.globals, enemy, gameObject, maxEnemyRange, ignoreTargetBlockers, minEnemyRange))
            {
                float closest = InfluenceHelper.ClosestRule(enemy, gameObject.posx), closest2;
                GameObject enemy2 = GameUtils.FindEnemiesInRange(simulation.globals, simulation.GetObjects(), gameObject, maxEnemyRange, ignoreTargetBlockers, minEnemyRange)
                    .FirstInOrder(o => InfluenceHelper.ClosestRule(o, gameObject.posx), out closest2);
                if (enemy2 != null && closest2 < closest)
                {
                    enemy = enemy2;
                }
            }
            else
            {
                enemy = GameUtils.FindEnemiesInRange(simulation.globals, simulation.GetObjects(), gameObject, maxEnemyRange, ignoreTargetBlockers, minEnemyRange)
                    .FirstInOrder(o => InfluenceHelper.ClosestRule(o, gameObject.posx));
            }
            enemyID = (enemy == null ? -1 : enemy.gameObjectId);
        }

        /// <summary>
        /// Invokers and towers get radius = range and distance 0; other units get range × 0.5 for
        /// both. With range 4, a tower yields 4 and 0, and another unit walking with hysteresis 1
        /// yields 1.5 and 1.5.
        /// </summary>
        public static void AttackRange(GameObject gameObject, out float radius, out float distance)
        {
            float range = MoveRange(gameObject.MoveComponent, gameObject.Stats);

            bool invokerOrTower = false;

            switch (gameObject.type)
            {
                case GameObjectType.Invoker:
                case GameObjectType.Tower:
                    invokerOrTower = true;
                    break;
            }

            radius = invokerOrTower ? range : range * 0.5f;
            distance = invokerOrTower ? 0 : range * 0.5f;
        }

        IEnumerable<GameObject> FindAreaEnemies(float center)
        {
            var potentialTargets = PotentialTargets();

            var affected = (from o in potentialTargets where Math.Abs(center - o.posx) <= gameObject.Stats.areaAttack.radius select o);

            return affected;
        }

        /// <summary>
        /// Returns any object on another team with health above zero, not only units. The filter
        /// runs when the result is enumerated; AreaAttack turns it into a list with ToList.
        /// </summary>
        IEnumerable<GameObject> PotentialTargets()
        {
            var units = from o in simulation.GetObjects()
                        where o.team != gameObject.team && o.health > 0
                        select o;
            return units;
        }

        /// <summary>
        /// Unlike AbortAttack, drops to Idle with no view event and reports whether an attack was
        /// cut off; cooldown is left as it was.
        /// </summary>
        internal bool Interrupt()
        {
            if (Attacking)
            {
                state = State.Idle;
                return true;
            }
            return false;
        }
    }
}
