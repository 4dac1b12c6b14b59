/*
 * Charge collects the units reached by the powerup's influence from the caster's team, position,
 * lane and speed. Deploy parses hit parameters from the powerup's parameter strings and hands
 * them, with those units and the depth, to GameUtils.DeployAttack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Common
{
  public static class GenericPowerup
  {
    public static PowerupComponent.State Deploy (Simulation simulation, GameObject gameObject, Messages.UnitPower powerup, PowerType powerType, IEnumerable<GameObject> affected, int depth) {
      var hitParams = ContentParser.ParseHitParams (powerup.parameters);

      var parameters = new AttackDeployContext (
        simulation,
        gameObject,
        powerup,
        powerType,
        hitParams);

      GameUtils.DeployAttack (parameters, affected, depth);

      // Recovering is returned unconditionally, whatever DeployAttack did with the affected units.
      return PowerupComponent.State.Recovering;
    }

    public static IEnumerable<GameObject> Charge (Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
      return InfluenceHelper.Affected (
        simulation,
        gameObject,
        team: gameObject.team,
        pos: gameObject.posx,
        lane: gameObject.lane,
        attackerSpeed: gameObject.Stats.speed,
        influence: powerup.influence);
    }
  }
}
