/*
 * Launches waves for a power: one in the unit's lane, one in the other lane, or both, as set by
 * Lanes. Deploy works out the span the wave travels. For area influences (no InfluenceFlags.All
 * bits set) that span is the influence radius around a point influenceDist ahead of the unit.
 * Otherwise it runs from the unit to the lane end in its facing direction. DeployWave fills a
 * WaveConfig and registers it with WaveManager under an id derived from the unit, the frame and
 * the wave index.
 */
using System.Collections.Generic;
using System.Linq;
using Messages;
using UnityEngine;

namespace Common
{
    using InGame.Utils;

    public static class WavePowerup
    {
        public struct Parameters
        {
            [System.Flags]
            public enum Lanes
            {
                Same = 1,
                Other = 2,
                /// <summary>
                /// Both equals Same | Other, and Deploy tests each bit separately.
                /// </summary>
                Both = 3
            }

            public Lanes lanes;
            public float speed;
            public bool useUnitRadius;
        }

        public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, UnitPower powerup)
        {
            return Enumerable.Empty<GameObject>();
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower powerup, PowerType powerType, int depth)
        {
            var parameters = ContentParser.ParseWaveParameters(powerup.parameters);

            var hitParam = ContentParser.ParseHitParams(powerup.parameters);
            // SpeedFactor supplies the facing sign that orients every offset below.
            var sign = GameUtils.SpeedFactor(gameObject);
            bool isArea = (powerup.influence.flags & InfluenceFlags.All) == 0;
            var influenceRadius = powerup.influence.radius;
            var influenceDist = powerup.influence.distance;

            if ((powerup.influence.flags & InfluenceFlags.RegularAttackRange) != 0)
            {
                // RegularAttackRange replaces the influence radius and distance with the unit's
                // attack range.
                AttackComponent.AttackRange(gameObject, out influenceRadius, out influenceDist);
            }

            // Area case: posx 2, sign +1, distance 3 and radius 1 give a centre of 5, min 4 and
            // max 6. With sign -1 they give a centre of -1, min 0 and max -2, so the wave still
            // runs from the near edge to the far edge. Non-area case: min is the unit's posx and
            // max is half the lane length on the facing side, for example 10 for a length of 20.
            var opposingPosx = gameObject.posx + sign * influenceDist;
            var opposingMin = isArea ? opposingPosx - influenceRadius * sign : gameObject.posx;
            var opposingMax = isArea ? opposingPosx + influenceRadius * sign : sign * simulation.globals.laneLength * 0.5f;
            // Incrementing waveId gives two waves launched in the same frame distinct ids.
            var waveId = 0;
            if ((parameters.lanes & WavePowerup.Parameters.Lanes.Same) != 0)
            {
                DeployWave(simulation, gameObject, powerup, powerType, depth, parameters, gameObject.lane, hitParam, opposingMin, opposingMax, waveId++);
            }
            if ((parameters.lanes & WavePowerup.Parameters.Lanes.Other) != 0)
            {
                DeployWave(simulation, gameObject, powerup, powerType, depth, parameters, GameUtils.OtherLane(gameObject.lane), hitParam, opposingMin, opposingMax, waveId++);
            }
            return PowerupComponent.State.Recovering;
        }

        static Parameters DeployWave(Simulation simulation, GameObject gameObject, UnitPower power,
            PowerType powerType, int depth, Parameters parameters, int lane, HitParams param, float originPosx, float targetPosx, int waveId)
        {
            var waveConfig = new WaveConfig
            {
                simulation = simulation,
                deployer = gameObject,
                team = gameObject.team,
                lane = lane,
                targettingInfluence = power.influence,
                deployInfluence = power.projectile_influence,
                hitParams = param,
                speed = parameters.speed,
                originPosx = originPosx,
                targetPosx = targetPosx
            };

            if (param.shove_to_distance)
            {
                waveConfig.shoveToTarget = true;
                // The shove is stored as an absolute point shove_amount ahead of the unit.
                // Wave.Impact converts it back into an amount for each hit.
                waveConfig.shoveTarget = gameObject.posx + GameUtils.SpeedFactor(gameObject)*param.shove_amount;
            }
            else
            {
                waveConfig.shoveToTarget = false;
            }

            if (parameters.useUnitRadius)
                waveConfig.radius = gameObject.Stats.radius;

            waveConfig.powerId = power.id;
            waveConfig.powerType = powerType;
            waveConfig.powerDepth = depth;
            waveConfig.modifiers = power.parameters;
            
            // The id is computed from the unit id, the frame and waveId, and CreateNew and
            // SetState match waves by that id.
            var id = Utils.Hash(gameObject.gameObjectId.GetHashCode(), simulation.GetFrame().GetHashCode(), waveId);
            simulation.WaveManager.CreateNew(waveConfig, id, gameObject);
            return parameters;
        }
    }
}
