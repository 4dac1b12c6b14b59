/*
 * Fires projectiles. Charge finds targets like the other powerups but forces the Sort flag on for
 * that one query. Deploy fires one projectile per target, plus possibly one aimed at a point on
 * the ground ahead of the caster. All target projectiles share one config built from the parsed
 * projectile and hit parameters. Deploy returns Deploying only when something was fired and the
 * parsed ride option is set, and Recovering otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Messages;
using Common;
using InGame;

namespace Common
{
  public static class ProjectilePowerup {
    public static IEnumerable<GameObject> Charge (Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
      // The full flag set is saved so that it can be restored after the query and the powerup's
      // stored influence keeps its flags.
      var existingSortFlag = powerup.influence.flags;
      powerup.influence.flags |= InfluenceFlags.Sort;
      var result = InfluenceHelper.Affected (
        simulation,
        gameObject,
        team: gameObject.team,
        pos: gameObject.posx,
        lane: gameObject.lane,
        attackerSpeed: gameObject.Stats.speed,
        influence: powerup.influence);
      powerup.influence.flags = existingSortFlag;

      return result;
    }

    public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup, PowerType powerType, System.Collections.Generic.IEnumerable<GameObject> affected, int depth) {
      var projectileParams = ContentParser.ParseProjectileParams (powerup.parameters);
      var hitParams = ContentParser.ParseHitParams (powerup.parameters);
      var targetsCount = affected.Count ();
      var projectileConfig = new ProjectileConfig {
        powerId = powerup.id,
        parameters = projectileParams,
        hitParams = hitParams,
        influence = powerup.projectile_influence,
        statModifiers = powerup.parameters,
        waitForShove = Parameter.ParseBool (powerup.parameters, "shove_wait", false),
      };
      if (hitParams.shove_to_distance) {
        projectileConfig.shoveToTarget = true;
        // The shove goal is an absolute position. Example: caster at 10, speed factor 1 and
        // shove_amount 5 give 15.
        projectileConfig.shoveTarget = gameObject.posx + GameUtils.SpeedFactor (gameObject) * hitParams.shove_amount;
      } else {
        projectileConfig.shoveToTarget = false;
      }
      bool didShoot = false;
      if( targetsCount > 0) {
        int count = 0;
        foreach (GameObject targetId in affected) {
          Logger.Log (string.Format ("[#{0}] ProjectilePowerup: {1}({2}) -> {3}({4})",
              simulation.GetFrame (),
              gameObject.Stats.name, gameObject.gameObjectId,
              targetId.Stats.name, targetId.gameObjectId), Logger.Level.Medium);
          // The last argument is true only for the final target and only when targetGround is off.
          // With three targets and no ground shot it goes false, false, true.
          gameObject.ProjectileComponent.Attack (targetId, powerType, projectileConfig, depth, (++count) == targetsCount && !projectileParams.targetGround);
          didShoot = true;
        }
      } 
      // && binds tighter than ||, so targetGround always allows a ground shot, while shootGround
      // allows one only when no target was shot.
      if (!didShoot && projectileParams.shootGround || projectileParams.targetGround) {
        // A groundTarget of 0 means radius plus distance is used instead; for example, radius 2
        // and distance 6 give 8. A resulting range of 0 fires nothing.
        float range = projectileParams.groundTarget == 0 ? powerup.influence.radius + powerup.influence.distance : projectileParams.groundTarget;
        var groundProjectileConfig = projectileConfig.Copy();
        // Emptying hit parameters and influence on the copy leaves the config already used for
        // target projectiles unchanged.
        if(Parameter.ParseBool (powerup.parameters, "ride", false)) {
          groundProjectileConfig.hitParams = new Messages.HitParams ();
          groundProjectileConfig.influence = new Messages.Influence ();
        }
        if( range != 0 ) {
          var target = gameObject.posx + range * GameUtils.SpeedFactor (gameObject);
          gameObject.ProjectileComponent.Attack (gameObject.lane, target, powerType, groundProjectileConfig, depth, true);
          didShoot = true;
        }
      }
      return didShoot && projectileParams.ride ? PowerupComponent.State.Deploying : PowerupComponent.State.Recovering;
    }
  }
}
