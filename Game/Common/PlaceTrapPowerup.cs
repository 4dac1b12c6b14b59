/*
 * Places a trap rather than hitting units directly. Charge computes a destination from the
 * powerup's destination parameters and the caster, and reports no affected units. Deploy expects
 * that destination and builds a Trap description there. The description holds the parsed hit
 * parameters, the influence, and the trap's hit count and cooldown, and Deploy hands it to the
 * simulation together with the launch_now option.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Messages;
using Common;
using InGame;

namespace Common
{
  public static class PlaceTrapPowerup {
    public struct Parameters {
      public int hits;
      public float cooldown;
      public bool launch_now;
    }

    public static IEnumerable<GameObject> Charge (Simulation simulation, GameObject gameObject, Messages.UnitPower powerup, out Messages.Destination destination) {
      destination = DestinationUtils.CalculateDestination (
        simulation.globals,
        ContentParser.ParseDestinationParameters (powerup.parameters),
        gameObject
      );

      // No units are affected at charge time; only the destination in the out parameter matters to
      // Deploy.
      return Enumerable.Empty<GameObject> ();
    }

    public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup, PowerType powerType, int depth, Messages.Destination destination) {
      var hitParams = ContentParser.ParseHitParams (powerup.parameters);
      var projectileParams = ContentParser.ParsePlaceTrapParams (powerup.parameters);

      // Team, attacker speed and depth are taken from the caster when Deploy runs, not when Charge
      // ran.
      var @params = new GameObjectContainer.Trap {
        simulation = simulation,
        attacker = gameObject,
        posx = destination.posx,
        lane = destination.lane,
        attackerSpeed = gameObject.Stats.speed,
        hitParams = hitParams,
        influence = powerup.influence,
        statModifiers = powerup.parameters,
        hits_left = projectileParams.hits,
        hit_cooldown = projectileParams.cooldown,
        powerId = powerup.id,
        powerType = powerType,
        team = gameObject.team,
        depth = depth,
      };

      simulation.SetTrap (@params, projectileParams.launch_now);

      return PowerupComponent.State.Recovering;
    }
  }
}
