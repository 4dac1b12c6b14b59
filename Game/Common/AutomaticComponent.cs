/*
 * Decides when a unit's automatic power fires by turning its trigger string into a number. Known
 * tokens are replaced with current values formatted to two decimals, and MathEvaluator.Evaluate
 * must return a value above zero. There are three entry points: Update checks ordinary triggers
 * every tick, OnAutoAttack is polled by AttackComponent when its idle wait runs out and counts the
 * autoattack token as 1, and OnUnitDied counts onDied as 1, at most once. A deploy charges the
 * PowerupComponent with PowerType.Automatic and restarts the power's cooldown. OnAttack sets hit
 * flags that the next evaluation consumes.
 */
using System;
using Messages;
using UnityEngine;
using System.Linq;
using InGame.Utils;
using System.Globalization;

namespace Common
{
    public class AutomaticComponent : Component
    {
        /// <summary>
        /// Set by OnAttack when this unit hit or was hit. Both flags are cleared at the end of
        /// every trigger evaluation.
        /// </summary>
        bool attack;
        bool attacked;
        /// <summary>
        /// Limits the onDied deploy to at most one per unit.
        /// </summary>
        bool triggeredOnDeath;
        LivingComponent livingComponent;
        GameObject gameObject;
        Simulation simulation;
        PowerupComponent powerupComponent;
        AttackComponent attackComponent;
        UnitPower automatic;
        /// <summary>
        /// Seconds until the power may fire again; a deploy needs it strictly below zero.
        /// </summary>
        float cooldown;
        /// <summary>
        /// True when the trigger mentions autoattack. Such powers are checked from OnAutoAttack
        /// instead of Update.
        /// </summary>
        bool deployOnAutoAttack;
        float timeSinceLastAttack;
        MoveComponent moveComponent;
        /// <summary>
        /// Gates the countdown. For autoattack powers it is off at Start until the first
        /// OnAutoAttack call; for all others it is on from the start.
        /// </summary>
        bool cooldownActive;
        /// <summary>
        /// True after a deploy. The once token reads 1 only while this is false, and Interrupt
        /// clears it.
        /// </summary>
        bool once;

        /// <summary>
        /// Tokens matched case-sensitively in the trigger string; ONE and ZERO are what the boolean
        /// tokens become.
        /// </summary>
        const string AUTOATTACK = "autoattack";
        const string ON_DIED = "onDied";
        const string ONCE = "once";
        const string ON_ATTACK = "onAttack";
        const string ON_ATTACKED = "onAttacked";
        const string NOT_EVADING = "notEvading";
        const string HP = "hp";
        const string HP_FACTOR = "hpFactor";
        const string TIME_SINCE_LAST_ATTACK = "timeSinceLastAttack";
        const string TARGET_DISTANCE = "targetDistance";
        const string PROJECTILE_TARGET_DISTANCE = "projectileTargetDistance";
        const string BEST_TARGET_DISTANCE = "bestTargetDistance";
        const string BEST_PROJ_TARGET_DISTANCE = "bestProjectileTargetDistance";
        const string TARGET_DAMAGE = "targetDamage";
        const string PROJ_TARGET_DAMAGE = "projectileTargetDamage";
        const string BEST_PROJ_TARGET_DAMAGE = "bestProjectileTargetDamage";
        const string BEST_TARGET_DAMAGE = "bestTargetDamage";
        const string ONE = "1";
        const string ZERO = "0";
        const string FORMAT_2_DEC_PLACES = "0.00";

        public AutomaticComponent(GameObject gameObject, Simulation simulation, Messages.UnitPower automatic)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
            this.automatic = automatic;
        }
        public override void Start()
        {
            deployOnAutoAttack = automatic.trigger.ToLower().Contains(AUTOATTACK); ;
            cooldownActive = !deployOnAutoAttack;
            powerupComponent = gameObject.PowerupComponent;
            attackComponent = gameObject.AttackComponent;
            moveComponent = gameObject.MoveComponent;
            livingComponent = gameObject.LivingComponent;
            // The first deploy waits a full cooldown.
            cooldown = automatic.cooldown;
        }

        public override void Update(float deltaTime)
        {
            // The countdown runs only while cooldownActive is set.
            if (cooldownActive)
            {
                cooldown -= deltaTime;
            }

            // A unit without an AttackComponent counts as not attacking, so its
            // timeSinceLastAttack keeps growing.
            if (attackComponent == null || (!attackComponent.Attacking && !powerupComponent.Attacking))
            {
                timeSinceLastAttack += deltaTime;
            }
            else
            {
                timeSinceLastAttack = 0;
            }

            if (!(livingComponent != null && livingComponent.stunCooldown > 0))
            {
                // Because of short-circuiting, the trigger is evaluated, and the attack flags
                // cleared, only after every cheaper check passes. Autoattack powers are skipped
                // here.
                if (!(powerupComponent.Attacking || Retreating) && cooldown < 0 && !deployOnAutoAttack && TriggerConditionMeet(automatic.trigger))
                {
                    Deploy();
                }
            }
        }

        /// <summary>
        /// Flags stay set until the next evaluation, so a hit that lands between checks is not
        /// lost.
        /// </summary>
        public void OnAttack(AttackContext context)
        {
            if (context.attacker == this.gameObject)
            {
                attack = true;
            }
            if (context.enemy == this.gameObject)
            {
                attacked = true;
            }
        }

        /// <summary>
        /// Returning true tells AttackComponent to skip its own charge and restart its idle wait.
        /// The first call switches the countdown on even when the power cannot fire yet. The
        /// autoattack token becomes 1, so the rest of the expression decides.
        /// </summary>
        public bool OnAutoAttack()
        {
            if (!deployOnAutoAttack)
            {
                return false;
            }
            cooldownActive = true;
            if (livingComponent == null || livingComponent.stunCooldown <= 0)
            {
                if (cooldown < 0 && !Retreating)
                {
                    if (TriggerConditionMeet(automatic.trigger.Replace(AUTOATTACK, ONE)))
                    {
                        Deploy();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs an expired cooldown and no retreat, but does not check stun. onDied becomes 1, and
        /// triggeredOnDeath blocks a second death deploy.
        /// </summary>
        internal bool OnUnitDied()
        {
            if (cooldown < 0 && !Retreating && automatic.trigger.Contains(ON_DIED) && !triggeredOnDeath)
            {
                if (TriggerConditionMeet(automatic.trigger.Replace(ON_DIED, ONE)))
                {
                    triggeredOnDeath = true;
                    Deploy();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the power and restarts the full cooldown. Setting once makes the once token read
        /// 0 from now on.
        /// </summary>
        private void Deploy()
        {
            powerupComponent.Charge(PowerType.Automatic);
            cooldown = automatic.cooldown;
            once = true;
        }

        /// <summary>
        /// Replaces tokens in a fixed order and evaluates the result. Example: a trigger of
        /// targetDistance, with the target at 6 with radius 1 and this unit at 2, becomes 3.00.
        /// When a token's target lookup finds nothing, the token stays in the string as it is.
        /// </summary>
        public bool TriggerConditionMeet(string trigger)
        {
            // These locals cache lookups for one call, so a distance token and a damage token on
            // the same influence share one search.
            GameObject targetCondition = null;
            GameObject bestTarget = null;
            GameObject projTargetCondition = null;
            GameObject bestProjTarget = null;
            if (automatic.influence != null && trigger.Contains(TARGET_DISTANCE))
            {
                if (targetCondition == null)
                {
                    targetCondition = NearestTarget(automatic.influence);
                }
                if (targetCondition != null)
                {
                    // InvariantCulture keeps a dot as the decimal separator whatever the machine's
                    // locale, so the evaluator gets 3.00 rather than 3,00.
                    trigger = trigger.Replace(TARGET_DISTANCE, Distance(targetCondition).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            if (automatic.projectile_influence != null && trigger.Contains(PROJECTILE_TARGET_DISTANCE))
            {
                if (projTargetCondition == null)
                {
                    projTargetCondition = NearestTarget(automatic.projectile_influence);
                }
                if (projTargetCondition != null)
                {
                    trigger = trigger.Replace(PROJECTILE_TARGET_DISTANCE, Distance(projTargetCondition).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            if (automatic.influence != null && trigger.Contains(BEST_TARGET_DISTANCE))
            {
                if (bestTarget == null)
                {
                    bestTarget = BestTarget(automatic.influence);
                }
                if (bestTarget != null)
                {
                    trigger = trigger.Replace(BEST_TARGET_DISTANCE, Distance(bestTarget).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            if (automatic.projectile_influence != null && trigger.Contains(BEST_PROJ_TARGET_DISTANCE))
            {
                if (bestProjTarget == null)
                {
                    bestProjTarget = BestTarget(automatic.projectile_influence);
                }
                if (bestProjTarget != null)
                {
                    trigger = trigger.Replace(BEST_PROJ_TARGET_DISTANCE, Distance(bestProjTarget).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            if (automatic.influence != null && trigger.Contains(TARGET_DAMAGE))
            {
                if (targetCondition == null)
                {
                    targetCondition = NearestTarget(automatic.influence);
                }
                if (targetCondition != null)
                {
                    // targetDamage is the health lost, Stats.hp minus health; values of 100 and 70
                    // give 30.00.
                    trigger = trigger.Replace(TARGET_DAMAGE, (targetCondition.Stats.hp - targetCondition.health).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            // This is gated on projectile_influence, which it looks up.
            if (automatic.projectile_influence != null && trigger.Contains(PROJ_TARGET_DAMAGE))
            {
                if (projTargetCondition == null)
                {
                    projTargetCondition = NearestTarget(automatic.projectile_influence);
                }
                if (projTargetCondition != null)
                {
                    trigger = trigger.Replace(PROJ_TARGET_DAMAGE, (projTargetCondition.Stats.hp - projTargetCondition.health).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            if (automatic.influence != null && trigger.Contains(BEST_TARGET_DAMAGE))
            {
                if (bestTarget == null)
                {
                    bestTarget = BestTarget(automatic.influence);
                }
                if (bestTarget != null)
                {
                    trigger = trigger.Replace(BEST_TARGET_DAMAGE, (bestTarget.Stats.hp - bestTarget.health).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            if (automatic.projectile_influence != null && trigger.Contains(BEST_PROJ_TARGET_DAMAGE))
            {
                if (bestProjTarget == null)
                {
                    bestProjTarget = BestTarget(automatic.projectile_influence);
                }
                if (bestProjTarget != null)
                {
                    trigger = trigger.Replace(BEST_PROJ_TARGET_DAMAGE, (bestProjTarget.Stats.hp - bestProjTarget.health).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
                }
            }

            if (trigger.Contains(TIME_SINCE_LAST_ATTACK))
            {
                trigger = trigger.Replace(TIME_SINCE_LAST_ATTACK, timeSinceLastAttack.ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
            }
            // hpFactor must be replaced before hp, because hp is part of hpFactor and would
            // otherwise leave a number followed by Factor.
            if (trigger.Contains(HP_FACTOR))
            {
                trigger = trigger.Replace(HP_FACTOR, (gameObject.health / gameObject.Stats.hp).ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
            }
            // Any other occurrence of hp in the string is replaced as well.
            if (trigger.Contains(HP))
            {
                trigger = trigger.Replace(HP, gameObject.health.ToString(FORMAT_2_DEC_PLACES, CultureInfo.InvariantCulture));
            }
            if ((gameObject.LivingComponent != null) && trigger.Contains(NOT_EVADING))
            {
                // notEvading is 1 when evasionTime is zero or less. Without a LivingComponent the
                // token is left unreplaced.
                trigger = trigger.Replace(NOT_EVADING, !(gameObject.LivingComponent.evasionTime > 0) ? ONE : ZERO);
            }
            if (trigger.Contains(ONCE))
            {
                trigger = trigger.Replace(ONCE, !once ? ONE : ZERO);
            }
            // onAttacked is replaced before onAttack, which is its prefix, for the same reason as
            // hpFactor.
            if (trigger.Contains(ON_ATTACKED))
            {
                trigger = trigger.Replace(ON_ATTACKED, !attacked ? ZERO : ONE);
            }
            if (trigger.Contains(ON_ATTACK))
            {
                trigger = trigger.Replace(ON_ATTACK, !attack ? ZERO : ONE);
            }
            // Every evaluation consumes the flags, whether or not the trigger passes.
            attack = false;
            attacked = false;

            return InGame.Utils.MathEvaluator.Evaluate(trigger, true)>0;
        }

        GameObject ClosestTarget(Messages.Influence influence, System.Func<GameObject, float, float> distanceRule)
        {
            return InfluenceHelper.FindClosestTarget(simulation, influence, gameObject, distanceRule);
        }

        GameObject NearestTarget(Messages.Influence influence)
        {
            return ClosestTarget(influence, InfluenceHelper.Distance);
        }

        GameObject BestTarget(Messages.Influence influence)
        {
            // Returns the first object the influence would affect from this unit's position, lane
            // and speed, or null when there is none.
            return InfluenceHelper.Affected(simulation, gameObject, gameObject.team, gameObject.posx, gameObject.lane, gameObject.Stats.speed, influence).FirstOrDefault();
        }

        /// <summary>
        /// Gap along x minus the target's radius; returns float.MaxValue for null.
        /// </summary>
        private float Distance(GameObject closest)
        {
            return closest !=null ? Math.Abs(closest.posx - gameObject.posx) - closest.Stats.radius : float.MaxValue;
        }

        /// <summary>
        /// Restores every field GetState writes, so an automatic power resumes mid-cooldown with
        /// its flags intact.
        /// </summary>
        public override void SetState(Messages.GameObjectState state)
        {
            cooldown = state.automaticState.cooldown;
            timeSinceLastAttack = state.automaticState.timeSinceLastAttack;
            attacked = state.automaticState.attacked;
            attack = state.automaticState.attack;
            cooldownActive = state.automaticState.cooldownActive;
            once = state.automaticState.once;
            triggeredOnDeath = state.automaticState.triggeredOnDeath;
        }

        public override void GetState(Messages.GameObjectState s)
        {
            s.automaticState = new AutomaticComponentState();
            s.automaticState.cooldown = cooldown;
            s.automaticState.timeSinceLastAttack = timeSinceLastAttack;
            s.automaticState.attacked = attacked;
            s.automaticState.attack = attack;
            s.automaticState.cooldownActive = cooldownActive;
            s.automaticState.once = once;
            s.automaticState.triggeredOnDeath = triggeredOnDeath;
        }

        bool Retreating
        {
            get
            {
                // False when there is no MoveComponent.
                return moveComponent != null && moveComponent.Retreating;
            }
        }

        /// <summary>
        /// Clears once so that a trigger using the once token can pass again.
        /// </summary>
        internal void Interrupt()
        {
            once = false;
        }
    }
}
