/*
 * Holds the data for an attack. AttackDeployContext describes one deployment of a power (who
 * launches it, which power, its influence, modifiers, hit parameters, type and lane) and can be
 * built from explicit values, a unit power, a projectile config or a trap. AttackContext describes
 * one hit from an attacker on an enemy, including the round number for multi-round attacks.
 * GetState saves it with object ids in place of object references, and the state constructor
 * rebuilds it by looking those ids up in the simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;

namespace Common
{
    // All parameters necessary to deploy an attack / power somewhere.
    // Used by the launcher (an object or a timed call from its launch queue).
    public class AttackDeployContext
    {
        public Simulation simulation;
        public GameObject attacker;
        public string id;
        public Messages.Influence influence;
        public List<string> parameters;
        public Messages.HitParams hitParams;
        public PowerType powerType;
        public int lane;

        public AttackDeployContext(Simulation simulation, GameObject attacker, int lane, string powerId, Messages.Influence influence, List<string> modifiers, PowerType powerType, Messages.HitParams hitParams)
        {
            this.simulation = simulation;
            this.attacker = attacker;
            this.hitParams = hitParams;
            this.id = powerId;
            this.influence = influence;
            this.powerType = powerType;
            this.parameters = modifiers;

            this.lane = lane;
        }

        public AttackDeployContext(Simulation simulation, GameObject attacker, Messages.UnitPower powerup, PowerType powerType, Messages.HitParams hitParams)
            : this(simulation, attacker, attacker.lane, powerup.id, powerup.influence, powerup.parameters, powerType, hitParams) { }

        public AttackDeployContext(Simulation simulation, GameObject attacker, ProjectileConfig config, float posx)
        {
            this.simulation = simulation;
            this.attacker = attacker;
            this.id = config.powerId;
            this.influence = config.influence;
            this.parameters = config.statModifiers;
            // Changes below go to the result of Copy(), not to config.hitParams itself.
            this.hitParams = config.hitParams.Copy();
            {
                if (config.shoveToTarget)
                {
                    // With no attacker, the shove is the distance from posx to the target, signed
                    // by the projectile speed: shoveTarget 10, posx 4, speed -3 gives (10 - 4) *
                    // -1 = -6. With an attacker, the distance is measured from attacker.posx and
                    // scaled by GameUtils.SpeedFactor instead.
                    this.hitParams.shove_amount = attacker == null
                        ? (config.shoveTarget - posx) * Math.Sign(config.parameters.speed)
                        : (config.shoveTarget - attacker.posx) * GameUtils.SpeedFactor(attacker);

                    // Marks shove_amount as a distance to cover rather than a plain amount.
                    this.hitParams.shove_to_distance = true;
                    Logger.Log(string.Format("[#{0}] Projectile has shoveToTarget={1} : impact at {2}, so shove_distance is {3}", simulation.GetFrame(), config.shoveTarget, config.ImpactPosition, this.hitParams.shove_amount), Logger.Level.Paranoid);
                }
            }
            this.powerType = config.powerType;

            // The lane comes from the projectile's target lane, not from the attacker's lane.
            this.lane = config.targetLane;
        }

        public AttackDeployContext(GameObjectContainer.Trap trap)
        {
            this.simulation = trap.simulation;
            this.attacker = trap.attacker;
            this.id = trap.powerId;
            this.influence = trap.influence;
            this.parameters = trap.statModifiers;
            this.hitParams = trap.hitParams;
            this.powerType = trap.powerType;

            this.lane = trap.lane;
        }
    }

    // Context of an attack from an object to another
    // Generic class, used by effects and pickups to compute their final effect
    public class AttackContext
    {
        public GameObject attacker;
        public GameObject enemy;

        public Simulation simulation;

        public Messages.HitParams hitParams;

        /// <summary>
        /// Starts at 0 through the public constructor. The state constructor restores it from the
        /// saved state.
        /// </summary>
        public int currentRound; // number of the current attack round, for fractioned or chained attacks

        public Element element;

        public List<string> parameters;

        AttackContext(GameObject attacker, GameObject enemy, Simulation simulation, Messages.HitParams hitParams, List<string> parameters, int currentRound = 0)
        {
            this.attacker = attacker;
            this.enemy = enemy;
            this.simulation = simulation;
            this.hitParams = hitParams;
            // An attack with no attacker gets the default Element.
            this.element = attacker != null ? attacker.Stats.element : default(Element);
            this.parameters = parameters;

            this.currentRound = currentRound;
        }

        public AttackContext(GameObject attacker, GameObject enemy, Simulation simulation, Messages.HitParams hitParams, List<string> parameters)
            : this(attacker, enemy, simulation, hitParams, parameters, 0)
        {

        }

        public AttackContext(AttackContext other)
        {
            this.attacker = other.attacker;
            this.enemy = other.enemy;
            this.simulation = other.simulation;
            // hitParams and parameters are copied through Copy() and Utils.Copy. Attacker, enemy
            // and simulation stay the same references as in the source context.
            this.hitParams = other.hitParams.Copy();
            this.element = other.element;
            this.currentRound = other.currentRound;
            this.parameters = other == null ? null : InGame.Utils.Utils.Copy(other.parameters);
        }

        public AttackContext(Messages.AttackContextState state, Simulation world)
        {
            // An id below zero is the -1 that GetState writes for a missing object, so it restores
            // to null.
            attacker = state.attackerId >= 0 ? world.GetObjectById(state.attackerId) : null;
            enemy = state.enemyId >= 0 ? world.GetObjectById(state.enemyId) : null;
            this.simulation = world;
            this.hitParams = state.hitParams;
            this.element = state.element;
            this.currentRound = state.currentRound;
            // Parameters are not restored. The element is taken from the saved state.
            this.parameters = new List<string>();
        }

        /// <summary>
        /// Object references become gameObjectId, or -1 when null. The parameters list is not
        /// saved, which is why the state constructor starts with an empty list.
        /// </summary>
        internal Messages.AttackContextState GetState()
        {
            Messages.AttackContextState state = new Messages.AttackContextState();

            state.attackerId = attacker != null ? attacker.gameObjectId : -1;
            state.enemyId = enemy != null ? enemy.gameObjectId : -1;
            state.hitParams = this.hitParams;
            state.element = this.element;
            state.currentRound = this.currentRound;

            return state;
        }

    }
}
