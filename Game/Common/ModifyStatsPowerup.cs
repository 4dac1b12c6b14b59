/*
 * Applies a powerup's stat modifiers to the units that Charge collects through the same influence
 * lookup as the generic powerup. For each unit that accepts the modifiers, Deploy turns any shield
 * modifier into a shield heal and sends a damage event. It then dispatches an OnViewAttack event
 * aimed at that unit. After the loop, one OnViewDeploy event is dispatched at the caster, whether
 * or not any unit accepted. Both event kinds carry the same small dictionary with the
 * elastic-target flag as 1 or 0 and the depth.
 */
using Messages;
using System.Collections.Generic;

namespace Common
{
  public static class ModifyStatsPowerup
  {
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

    public static PowerupComponent.State Deploy (Simulation simulation, GameObject gameObject, Messages.UnitPower powerup, PowerType powerType, System.Collections.Generic.IEnumerable<GameObject> affected, int depth) {
      var elasticBonus = new Dictionary<string, float>();
      // The flag is stored as 1 or 0 because the dictionary only holds floats.
      elasticBonus.Add ("elasticTarget", (powerup.influence.flags & InfluenceFlags.ElasticTarget) != 0 ? 1 : 0);
      elasticBonus.Add ("depth", depth);
      // This one dictionary instance is attached to every event dispatched below, so a listener
      // that edits it changes what later events see.
      var argsView = elasticBonus;
      foreach (var affectedUnit in affected) {
        var parameters = StatsComponent.ParseModifiers (powerup.parameters);
        Logger.Log( "Frame: " + simulation.GetFrame() + ", ModifyStats: " + gameObject.gameObjectId + " -> " + affectedUnit.gameObjectId, Logger.Level.Medium);

        // When AddModifiers returns false, the unit gets no shield heal, no damage event and no
        // attack event.
        var modApplied = affectedUnit.AddModifiers(parameters, powerup.id);
        if (modApplied) {
          float currentLife, maxlife;
          // Life is read before the shield heal, and these earlier values are what SendDamageEvent
          // receives.
          GameUtils.GetCurrentLife(affectedUnit, out currentLife, out maxlife);

          //first apply shield effect and than send Damage with actually final shield
          var shieldParam = parameters.Find(o => o.field == "shield");
          if (shieldParam != null) {
            var shieldComponent = affectedUnit.ShieldComponent;
            var oldShield = shieldComponent != null ?  shieldComponent.shield : 0;
            var shield = oldShield;
            // The heal carries the difference Modify produces, truncated to int. Example: a shield
            // of 20 that Modify raises to 50 sends a heal of 30.
            StatsComponent.Modify(ref shield, oldShield, shieldParam, true);
            var shieldHealParams = new Messages.HitParams();
            shieldHealParams.shield = (int)(shield - oldShield);
            var context = new AttackContext(gameObject, affectedUnit, simulation, shieldHealParams, powerup.parameters);
            GameUtils.DoShieldHeal(context);
          }
          
          GameUtils.SendDamageEvent(simulation, gameObject, affectedUnit, currentLife, maxlife);

          var attackArgs = new ViewEventArgs ();
          attackArgs.type = "OnViewAttack";
          attackArgs.powerId = powerup.id;
          attackArgs.powerType = powerType;
          attackArgs.position = gameObject.posx;
          attackArgs.target = affectedUnit;
          attackArgs.lane = affectedUnit.lane;
          attackArgs.parameters = argsView;
          gameObject.DispatchEvent (attackArgs);
        }
      }
      var deploymentArgs = new ViewEventArgs ();
      deploymentArgs.type = "OnViewDeploy";
      deploymentArgs.powerId = powerup.id;
      deploymentArgs.powerType = powerType;
      deploymentArgs.position = gameObject.posx;
      deploymentArgs.lane = gameObject.lane;
      deploymentArgs.target = gameObject;
      deploymentArgs.parameters = argsView;
      gameObject.DispatchEvent (deploymentArgs);
      return PowerupComponent.State.Recovering;
    }
  }
}
