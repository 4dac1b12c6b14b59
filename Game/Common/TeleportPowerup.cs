/*
 * Moves each affected object to a destination computed from the power's parameters, optionally
 * spawning a unit at the spot it left. It then cancels attacks aimed at the moved object and
 * dispatches a view event. Charge computes the affected set through InfluenceHelper around the
 * deploying unit.
 */
using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
    public static class TeleportPowerup
    {
        public const float TELEPORT_SAFE_POSITION_STEP = 0.5f;
        public struct Parameters
        {
            public DestinationUtils.Parameters destination;
            public bool spawn;
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower powerup, PowerType powerType, 
            IEnumerable<GameObject> affected, int playerId, int depth)
        {
            Charge(simulation, gameObject, powerup);
            var parameters = ContentParser.ParseTeleportParameters(powerup.parameters);

            foreach (var obj in affected)
            {
                // If AddModifiers returns false, the object is skipped entirely: it is not moved,
                // nothing is spawned and no event is sent.
                if (!obj.AddModifiers(StatsComponent.ParseModifiers(powerup.parameters), powerup.id))
                    continue;

                // The source lane and position are captured before the move, so the optional spawn
                // happens where the object was.
                var srcLane = obj.lane;
                var originalPosx = obj.posx;
                var destination = DestinationUtils.CalculateDestination(simulation.globals, parameters.destination, obj);
                
                obj.lane = destination.lane;
                obj.posx = destination.posx;

                if (parameters.spawn)
                {
                    SpawnPowerup.Spawn(simulation, obj, powerup, powerType, srcLane, originalPosx, playerId);
                }

                // interrupt any attacks focused on the target
                for (int i = 0; i < simulation.Count(); i++)
                {
                    var go = simulation.GetObjectAt(i);
                    var refAttackComponent = go.AttackComponent;
                    var refPowerupComponent = go.PowerupComponent;
                    
                    // An object whose powerup is attacking and lists the deploying unit among its
                    // targets loses that target, and the regular-attack check is skipped for it.
                    if (refPowerupComponent != null && refPowerupComponent.Attacking && refPowerupComponent.GetDeployTargets().Contains(gameObject))
                    {
                        refPowerupComponent.RemoveTarget(gameObject);
                        continue;
                    }
                    
                    // only interrupt for non-powerups
                    if (refAttackComponent == null || !refAttackComponent.Attacking || refAttackComponent.Enemy != obj) continue;
                    // A regular attack is interrupted only when its enemy is the moved object.
                    go.Interrupt();
                }
                    
                // The view receives the destination lane and position along with the power type.
                var e = new ViewEventArgs();
                e.type = "OnViewTeleport";
                e.target = obj;
                e.position = destination.posx;
                e.lane = destination.lane;
                e.powerType = powerType;
                obj.DispatchEvent(e);
            }
            return PowerupComponent.State.Recovering;
        }

        public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, UnitPower powerup)
        {
            // Uses the deployer's own team, position, lane and Stats.speed, with no explicit
            // target object.
            return InfluenceHelper.Affected(simulation, gameObject, gameObject.team, gameObject.posx, gameObject.lane, 
                gameObject.Stats.speed, powerup.influence, null);
        }
    }
}
