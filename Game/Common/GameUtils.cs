/*
 * Static helpers for a lane-based battle simulation: attack resolution, facing and collision
 * tests, position mapping, army stat totals and end-of-battle scoring. AttackUnit is the central
 * path. It splits a hit into rounds, applies the element bonus and lets attacker and enemy
 * components react. On the first round it applies evade, unstoppable, stun and shove, then damage,
 * invoker notifications, heal, shield and leech, and queues any remaining round on the simulation.
 * A lethal hit reaches OnUnitDied, which can call AttackUnit again for collateral invoker damage
 * and recurses over a dead invoker's team. DeployAttack runs AttackUnit for each target a power
 * affects and sends damage and view events around it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Messages;
using ServiceMessages;

namespace Common
{
  public class GameUtils
  {
    /// <summary>
    /// Returns the sign of the current speed (-1, 0 or 1). When current speed is 0 it falls back to
    /// the sign of the original speed, so a halted unit still reports the direction it faces; the
    /// result is 0 only if both are 0.
    /// </summary>
    public static int SpeedFactor(GameObject minion)
    {
      int movementFrom = Math.Sign(minion.Stats.speed);
      if (movementFrom == 0)
      {
        movementFrom = Math.Sign(minion.StatsComponent.Original.speed);
      }
      return movementFrom;
    }

    /// <summary>
    /// Direction as drawn for a given viewer: unchanged for Red, negated for any other team, and
    /// negated again when useRetreat is set and the unit is retreating. Example: Blue viewer,
    /// positive speed, retreating gives -1 then 1.
    /// </summary>
    public static int ViewSpeedFactor(GameObject minion, PlayerTeam playerTeam, bool useRetreat = false)
    {
      int viewTeamFactor = playerTeam == PlayerTeam.Red ? SpeedFactor(minion) : -SpeedFactor(minion);
      if (useRetreat && minion.MoveComponent != null && minion.MoveComponent.Retreating)
      {
        viewTeamFactor = -viewTeamFactor;
      }
      return viewTeamFactor;
    }

    /// <summary>
    /// Like ViewSpeedFactor but returns the signed current speed itself, with no fallback to the
    /// original speed when it is 0.
    /// </summary>
    public static float ViewSpeed(GameObject minion, PlayerTeam playerTeam, bool useRetreat = false)
    {
      float viewTeamFactor = playerTeam == PlayerTeam.Red ? minion.Stats.speed : -minion.Stats.speed;
      if (useRetreat && minion.MoveComponent != null && minion.MoveComponent.Retreating)
      {
        viewTeamFactor = -viewTeamFactor;
      }
      return viewTeamFactor;
    }

    public static float GetNormalizedPosition(Globals globals, float posx)
    {
      // The result is the unclamped value forced into the range 0 to 1, so positions beyond either
      // lane end read as the nearer end.
      float normalizedPosition = GetNormalizedPositionUnclamped(globals, posx);
      if (normalizedPosition < 0.0f)
      {
        normalizedPosition = 0.0f;
      }
      if (normalizedPosition > 1.0f)
      {
        normalizedPosition = 1.0f;
      }
      return normalizedPosition;
    }

    public static float GetNormalizedPositionUnclamped(Globals globals, float posx)
    {
      // Lane coordinates run from -laneLength/2 to +laneLength/2 with 0 at the centre. With
      // laneLength 200, posx -50 maps to (-50 + 100) / 200 = 0.25, and posx 150 maps to 1.25.
      return (posx + globals.laneLength / 2.0f) / globals.laneLength;
    }

    /// <summary>
    /// Works on a copy of _context, so the caller's amounts stay whole and every queued round is
    /// rebuilt from the undivided values. Returns true only when another round was scheduled.
    /// </summary>
    public static bool AttackUnit(AttackContext _context, bool firstRound = true)
    {
      var context = new AttackContext(_context);
      // A fraction below 1 counts as one round. With fraction 4 and damage 20, each round deals 5,
      // and four rounds run unless the enemy dies first.
      float timesToAttack = Math.Max(1,context.hitParams.fraction);
      context.hitParams.damage /= timesToAttack;
      context.hitParams.magic_damage /= timesToAttack;
      context.hitParams.heal /= timesToAttack;
      context.hitParams.shield /= timesToAttack;
      // currentRound counts rounds done, including this one; it is compared with timesToAttack at
      // the end.
      context.currentRound += 1;
      UnitStats enemyStats = context.enemy.Stats;
      UnitStats attackerStats = context.attacker == null ? null : context.attacker.Stats;
      if (context.hitParams.damage > 0)
      {
        var attackElement = context.element;
        var enemyElement = enemyStats.element;
        // Element triangle: water beats fire, fire beats nature, nature beats water. Only physical
        // damage is multiplied, and only when positive. TRICIRCLE_BONUS comes from Globals.Get,
        // which yields 0 for a name it does not hold.
        if ((attackElement == Element.Water && enemyElement == Element.Fire) ||
            (attackElement == Element.Fire && enemyElement == Element.Nature) ||
            (attackElement == Element.Nature && enemyElement == Element.Water))
        {
          context.hitParams.damage *= context.simulation.globals.Get("TRICIRCLE_BONUS");
        }
      }

      // These hooks run after the split and the element bonus but before any effect or damage is
      // applied, so they see this round's amounts.
      if (context.attacker != null)
      {
        if (context.attacker.AutomaticComponent != null)
        {
          context.attacker.AutomaticComponent.OnAttack(context);
        }
      }

      if (context.enemy != null)
      {
        if (context.enemy.LivingComponent != null)
        {
          context.enemy.LivingComponent.OnAttacked(context);
        }
        if (context.enemy.ShieldComponent != null)
        {
          context.enemy.ShieldComponent.OnAttacked(context);
        }
        if (context.enemy.AutomaticComponent != null)
        {
          context.enemy.AutomaticComponent.OnAttack(context);
        }
        if (context.enemy.PowerupComponent != null)
        {
          context.enemy.PowerupComponent.OnAttacked(context);
        }
      }

      var enemyLiving = context.enemy.LivingComponent;
      // Health is captured before damage so the invoker handlers below receive the enemy's pre-hit
      // value.
      var health = context.enemy.health;

      if (enemyLiving != null)
      {
        // Evade, unstoppable, stun and shove are applied only when firstRound is true.
        if (firstRound)
        {
          if (context.hitParams.evade > 0)
          {
            enemyLiving.Evade(context.hitParams.evade, context.attacker);
          }
          if (context.hitParams.unstoppable > 0)
          {
            enemyLiving.Unstoppable(context.hitParams.unstoppable, context.attacker);
          }
        }


        // Evaluated before the stun so Stun can be told whether a shove accompanies it.
        bool shoves = Shoves(context.hitParams);

        if (firstRound)
        {
          if (context.hitParams.stun_time > 0)
          {
            enemyLiving.Stun(context.hitParams.stun_time, context.attacker, shoves);
          }
        }

        if (firstRound)
        {
          if (shoves)
          {
            float shoveTime;

            float shoveSpeed = context.hitParams.shove_speed;

            // Distance mode: shove_amount is a distance measured from the attacker along its
            // facing, or from the enemy against its own facing when there is no attacker. Example:
            // attacker at 10 facing +1, amount 20, enemy at 15, speed 5 gives target 30, distance
            // 15, time 3. With the enemy at 40, time is -2, so time becomes 2 and speed becomes
            // -5, pushing it back toward 30.
            if (context.hitParams.shove_to_distance)
            {
              int attackFrom = context.attacker == null ? -GameUtils.SpeedFactor(context.enemy) : GameUtils.SpeedFactor(context.attacker);
              float src = context.attacker == null ? context.enemy.posx : context.attacker.posx;
              float target = src + (context.hitParams.shove_amount * attackFrom);
              float distance = target - context.enemy.posx;
              shoveTime = distance / shoveSpeed;
              if (shoveTime < 0)
              {
                shoveTime = -shoveTime;
                shoveSpeed = -shoveSpeed;
              }
            }
            else
            {
              // Duration mode: shove_amount is the shove time, and the speed is signed by the
              // attacker's facing, or by the reverse of the enemy's facing when there is no
              // attacker.
              shoveSpeed *= context.attacker == null ? -GameUtils.SpeedFactor(context.enemy) : GameUtils.SpeedFactor(context.attacker);
              shoveTime = context.hitParams.shove_amount;
            }

            MoveComponent move = context.enemy.MoveComponent;
            if (move != null)
            {
              move.Shove(shoveSpeed, shoveTime, context.attacker);
            }
            // Extends the stun to cover the whole shove when the shove outlasts stun_time.
            if (shoveTime > context.hitParams.stun_time)
            {
              enemyLiving.Stun(shoveTime, context.attacker, true);
            }
          }
        }
      }

      float damageDone;
      float magicDamageDone;
      // Fills the physical and magic amounts actually removed, which DoLeech needs below.
      DoDamage(context, enemyStats, out damageDone, out magicDamageDone);

      if (enemyLiving != null)
      {
        // Selects invokers not on the enemy's team. They are told of the hit with the pre-damage
        // health, even when the hit removed nothing.
        Func<GameObject, bool> TwoDefensesOneOffense = (GameObject o) =>
          o.type == GameObjectType.Invoker &&
          !(o.team == context.enemy.team);

        var invokers = context.simulation.GetObjects().Where(TwoDefensesOneOffense);

        foreach (var invoker in invokers)
        {
          if (invoker.ManaComponent != null)
          {
            invoker.ManaComponent.OnDamagedEnemyUnit(context, health);
          }
          if (invoker.ScoreComponent != null)
          {
            invoker.ScoreComponent.OnDamagedEnemyUnit(context, health);
          }
        }
      }

      DoHeal(context, enemyStats);
      DoShieldHeal(context);


      float hpLeeched;
      float spLeeched;
      // Leech is based on damage actually done, so overkill never adds to it.
      DoLeech(context, attackerStats, damageDone, magicDamageDone, out hpLeeched, out spLeeched);

      // The next round is scheduled only while rounds remain and the enemy is still alive. It
      // copies the original _context again, so that round splits the full amounts the same way,
      // and it is delayed by fractionCooldown.
      if (context.currentRound < timesToAttack && context.enemy.health > 0)
      {
        var next = new AttackContext(_context);
        next.currentRound = context.currentRound;
        context.simulation.AddFractionedAttack(next, context.hitParams.fractionCooldown);
        return true;
      }

      return false;
    }

    public static bool Shoves(HitParams hitParams)
    {
      // A shove needs a positive speed and either a non-zero amount or distance mode.
      return (hitParams.shove_amount != 0 || hitParams.shove_to_distance) && hitParams.shove_speed > 0;
    }

    public static void DoShieldHeal(AttackContext context)
    {
      // Shield from a hit is added without any upper limit.
      if (context.hitParams.shield > 0)
      {
        var shield = context.enemy.ShieldComponent;
        if (shield != null)
        {
          shield.shield += context.hitParams.shield;
        }
      }
    }

    static void DoHeal(AttackContext context, UnitStats enemyStats)
    {
      var living = context.enemy.LivingComponent;
      if (living != null && context.hitParams.heal > 0)
      {
        // Heal is capped at the unit's current stats hp.
        living.health += context.hitParams.heal;
        if (living.health > enemyStats.hp)
        {
          living.health = enemyStats.hp;
        }
      }
    }

    static void DoLeech(AttackContext context, UnitStats attackerStats, float damageDone,
        float magicDamageDone, out float hpLeeched, out float spLeeched)
    {
      // Leeched amounts are ratios of the total damage done. Example: 30 physical plus 10 magic
      // with health_leech 0.25 gives 10 hp. Health is capped at the attacker's hp; shield is not
      // capped.
      float sumOfDamages = damageDone + magicDamageDone;
      hpLeeched = context.hitParams.health_leech * sumOfDamages;
      spLeeched = context.hitParams.shield_leech * sumOfDamages;
      if (context.attacker != null)
      {
        LivingComponent living = context.attacker.LivingComponent;
        if (hpLeeched > 0 && attackerStats != null)
        {
          living.health += hpLeeched;
          if (living.health > attackerStats.hp)
          {
            living.health = attackerStats.hp;
          }
        }
        if (spLeeched > 0)
        {
          var shield = context.attacker.ShieldComponent;
          if (shield != null)
          {
            shield.shield += spLeeched;
          }
        }
      }
    }

    internal delegate void OnDeath(AttackContext context);

    /// <summary>
    /// Applies damage to the LivingComponent health by reference, with OnUnitDied as the death
    /// callback. When a BonusComponent exists, its OnAttacked call supplies the reported amounts
    /// instead.
    /// </summary>
    static void DoDamage(AttackContext context, UnitStats enemyStats, out float damageDone, out float magicDamageDone)
    {
      damageDone = 0;
      magicDamageDone = 0;

      if (context.enemy.LivingComponent != null)
      {
        DoDamage(context, enemyStats.resistance, enemyStats.magic_resistance,
          ref context.enemy.LivingComponent.health, out damageDone, out magicDamageDone, OnUnitDied);
      }

      if (context.enemy.BonusComponent != null)
      {
        context.enemy.BonusComponent.OnAttacked(context, out damageDone, out magicDamageDone);
      }

    }

    /// <summary>
    /// Physical damage lands first, and magic damage only if the target survives it. Resistance is
    /// a fraction: damage 50 at resistance 0.2 removes 40. Reported amounts exclude overkill: hp 30
    /// hit for 40 ends at -10 and reports 30. A target already at or below 0 takes nothing and
    /// onDeath is not called again.
    /// </summary>
    internal static void DoDamage(AttackContext context, float resistance, float magicResistance,
      ref float hp, out float damageDone, out float magicDamageDone, OnDeath onDeath)
    {
      if (hp > 0f)
      {
        float damage = context.hitParams.damage * (1f - resistance);
        hp -= damage;
        if (hp <= 0)
        {
          damageDone = damage + hp;
          magicDamageDone = 0;
          onDeath(context);
        }
        else
        {
          damageDone = damage;
          float magicDamage = context.hitParams.magic_damage * (1f - magicResistance);
          hp -= magicDamage;
          if (hp <= 0)
          {
            magicDamageDone = magicDamage + hp;
            onDeath(context);
          }
          else
          {
            magicDamageDone = magicDamage;
          }
        }
      }
      else
      {
        damageDone = 0;
        magicDamageDone = 0;
      }
    }

    /*
     * Power uses
     */
    public static void DeployAttack(AttackDeployContext deploy, IEnumerable<GameObject> affected, int? powerupDepth = null, bool dispatchViewEvent = true)
    {
      // A target is processed only when the power has parameters and AddModifiers on that target
      // returns true. Life is snapshotted before AttackUnit so the damage event carries this hit's
      // delta. Rounds queued for later are not part of that delta.
      foreach (var other in affected)
      {
        // Add modifiers to every target this power affects
        if (deploy.parameters != null && other.AddModifiers(StatsComponent.ParseModifiers(deploy.parameters), deploy.id))
        {
          float prevHealth;
          float prevShield;
          var context = new AttackContext(deploy.attacker, other, deploy.simulation, deploy.hitParams, deploy.parameters);
          GetCurrentLife(other, out prevHealth, out prevShield);
          AttackUnit(context, true);
          SendDamageEvent(deploy.simulation, deploy.attacker, other, prevHealth, prevShield);
          if (deploy.attacker != null)
          {
            var viewEvent = new ViewEventArgs();
            viewEvent.type = "OnViewAttack";
            viewEvent.powerType = deploy.powerType;
            viewEvent.position = deploy.attacker.posx;
            viewEvent.target = other;
            viewEvent.lane = other.lane;
            viewEvent.powerId = deploy.id;
            if (powerupDepth.HasValue)
              viewEvent.parameters = new Dictionary<string, float>() { { "depth", (float)powerupDepth.Value } };
            deploy.attacker.DispatchEvent(viewEvent);
          }
        }
      }
      // The deploy event carries elasticTarget as 1 when the influence has the ElasticTarget flag
      // and 0 otherwise.
      if (dispatchViewEvent && deploy.attacker != null)
      {
        // Show animation once
        var viewEvent = new ViewEventArgs();
        viewEvent.type = "OnViewDeploy";
        viewEvent.powerType = deploy.powerType;
        viewEvent.position = deploy.attacker.posx;
        viewEvent.target = deploy.attacker;
        viewEvent.lane = deploy.lane;
        viewEvent.powerId = deploy.id;
        viewEvent.parameters = new Dictionary<string, float>
        {
          { "elasticTarget",  (deploy.influence.flags & InfluenceFlags.ElasticTarget) == 0 ? 0 : 1 }
        };
        if (powerupDepth.HasValue)
          viewEvent.parameters.Add("depth", (float)powerupDepth.Value);
        deploy.attacker.DispatchEvent(viewEvent);
      }
    }

    public static void OnUnitDied(AttackContext context)
    {
      // Logs the frame and both ids, using -1 as the attacker id when there is none.
      Logger.Log(string.Format("[#{0}] KILL {1} -> {2}", context.simulation.GetFrame(),
        context.attacker == null ? -1 : context.attacker.gameObjectId, context.enemy.gameObjectId), Logger.Level.Medium);

      if (context.enemy.LivingComponent != null)
      {
        context.enemy.LivingComponent.health = 0;
      }
      // Set by Interrupt and also by the AutomaticComponent hook. With a PowerupComponent, it
      // defers the death: the unit is flagged and a destroyed view event is sent. Invoker
      // notifications and KillUnit are skipped in that case.
      bool mustDieAfterPowerup;
      context.enemy.Interrupt(out mustDieAfterPowerup);
      if (context.enemy.AutomaticComponent != null)
        mustDieAfterPowerup |= context.enemy.AutomaticComponent.OnUnitDied();
      if (context.enemy.MoveComponent != null)
        context.enemy.MoveComponent.OnUnitDied();
      if (mustDieAfterPowerup && context.enemy.PowerupComponent != null)
      {
        context.enemy.PowerupComponent.mustDieAfterPowerup = true;
        context.enemy.DispatchEvent("OnViewDestroyed", context.enemy);
      }
      else
      {
      // Invokers on the dead unit's team take collateral damage and a spawner notice. Invokers on
      // other teams get mana, score and spawner credit. Collateral damage goes through AttackUnit,
      // so it can kill that invoker and re-enter this method.
      foreach (var invoker in context.simulation.GetObjectsByType(GameObjectType.Invoker).Where(i => i != null))
      {
        if (invoker.team == context.enemy.team)
        {
          CollateralInvokerDamage(context, invoker);

          if (invoker.MinionSpawnerComponent != null)
          {
            invoker.MinionSpawnerComponent.OnDestroyOwnUnit(context);
          }
        }
        else
        {
          if (invoker.ManaComponent != null)
          {
            invoker.ManaComponent.OnDestroyEnemyUnit(context);
          }
          if (invoker.ScoreComponent != null)
          {
            invoker.ScoreComponent.OnDestroyEnemyUnit(context);
          }
          if (invoker.MinionSpawnerComponent != null)
          {
            invoker.MinionSpawnerComponent.OnDestroyEnemyUnit(context);
          }
        }
      }

      context.simulation.KillUnit(context.attacker, context.enemy);

        // When an invoker dies, every other object of its team is put through OnUnitDied. The
        // shared context has no attacker and empty HitParams, and its enemy field is replaced on
        // each pass.
        if (context.enemy.type == GameObjectType.Invoker)
        {
          AttackContext auxContext = new AttackContext(null, null, context.simulation, new HitParams(), context.parameters);

          foreach (var other in auxContext.simulation.GetObjectsOfTeam(context.enemy.team).Where((o) => !ReferenceEquals(o, context.enemy)))
          {
            auxContext.enemy = other;
            OnUnitDied(auxContext);
          }
        }
      }
    }

    static void CollateralInvokerDamage(AttackContext context, GameObject invoker)
    {
      // Only towers and units cause collateral damage; any other type leaves it at 0 and nothing
      // happens. For towers, with invoker hp 1000, a percentage of 30 and 3 starting towers, each
      // tower lost costs 1000 * 0.3 / 3 = 100.
      var damage = 0f;

      switch (context.enemy.type)
      {
        case GameObjectType.Tower:
          damage = invoker.Stats.hp * (context.simulation.globals.Get("INVOKER_HEALTH_DROP_BY_TOWERS_PERCENTAGE") / 100) /
              context.simulation.NumTowersAtStart;
          break;
        case GameObjectType.Unit:
          damage = invoker.Stats.hp * (context.simulation.globals.Get("INVOKER_HEALTH_DROP_BY_UNIT_PERCENTAGE") / 100);
          break;
      }

      if (damage > 0)
      {
        Logger.LogInfo("Collateral damage to invoker", Logger.Level.Medium);

        var hitParams = new HitParams();
        hitParams.damage = damage;
        // shield_piercing is copied from the killing hit; everything else in this hit is default
        // except its damage.
        hitParams.shield_piercing = context.hitParams.shield_piercing;

        float prevHealth;
        float prevShield;
        GetCurrentLife(invoker, out prevHealth, out prevShield);

        AttackUnit(new AttackContext(context.attacker, invoker, context.simulation, hitParams, context.parameters));

        SendDamageEvent(context.simulation, context.attacker, invoker, prevHealth, prevShield);
      }
    }

    //// Collisions

    public static bool ClampToBounds(Globals globals, ref float pos, UnitStats stats, float colFactor = 0.95f)
    {
      // With laneLength 200 and colFactor 0.95, offset is 98.1. A unit moving in the positive
      // direction stops at 98.1, one moving in the negative direction stops at -98.1, and a unit
      // with speed 0 is clamped only to the lane ends at ±100. Returns true when pos was changed.
      var offset = globals.laneLength / 2 - 2 * colFactor;
      if (stats.speed > 0 && pos > offset)
      {
        pos = offset;
        return true;
      }
      else if (stats.speed < 0 && pos < -offset)
      {
        pos = -offset;
        return true;
      }
      else if (pos > globals.laneLength / 2)
      {
        pos = globals.laneLength / 2;
        return true;
      }
      else if (pos < -globals.laneLength / 2)
      {
        pos = -globals.laneLength / 2;
        return true;
      }
      return false;
    }

    public static bool OutOfBounds(Globals globals, float pos, UnitStats stats, float colFactor = 0.95f)
    {
      var offset = globals.laneLength / 2 - 2 * colFactor;
      // Same test as the first two branches of ClampToBounds, without moving the position.
      return stats.speed > 0 && pos > offset || stats.speed < 0 && pos < -offset;
    }

    public static bool Collides(Simulation simulation, float pos, GameObject unit, float colFactor = 0.95f)
    {
      // Blocked at the far bound, or by any other object in the same lane or flagged as in the
      // common zone whose overlap distance pos falls within. The test counts only if pos is also
      // nearer to that object than the current posx, so moving out of an existing overlap is never
      // blocked.
      var stats = unit.Stats;

      // Stop at level opposite bounds
      if (OutOfBounds(simulation.globals, pos, stats, colFactor))
      {
        return true;
      }
      // Collision with any other object in the same lane
      // or in the common zone
      for (int idx = 0; idx < simulation.Count(); idx++)
      {
        var other = simulation.GetObjectAt(idx);
        if (other.gameObjectId != unit.gameObjectId && (other.lane == unit.lane || other.commonZone))
        {
          var distance = (other.Stats.radius + stats.radius) * colFactor;
          var absDist = Math.Abs(other.posx - pos);
          // check unit not stuck
          if (absDist < distance && absDist < Math.Abs(other.posx - unit.posx))
          {
            return true;
          }
        }
      }

      return false;
    }

    public static bool CommonZone(Globals globals, float ax, float bx)
    {
      // True when both positions lie in the same end zone. With laneLength 200 and commonZone 60,
      // offset is 40, and the zones are x < -40 and x > 40, with strict bounds.
      var offset = globals.laneLength / 2 - globals.commonZone;
      var zoneStart = -offset;
      return (ax < zoneStart && bx < zoneStart) || (ax > offset && bx > offset);
    }

    public static bool CommonZone(Globals globals, float ax)
    {
      var offset = globals.laneLength / 2 - globals.commonZone;
      var zoneStart = -offset;
      // Single-position form, with inclusive bounds: x equal to ±40 counts as in the zone here.
      return (ax <= zoneStart) || (ax >= offset);
    }

    public static GameObject FindCloser(Globals globals, List<GameObject> objects, float from, int lane)
    {
      // Candidates are objects in the given lane, objects flagged as in the common zone, or
      // objects sharing an end zone with from. They are ranked by absolute distance from from.
      return LinqEx.FirstInOrder(objects.Where((o) => o.lane == lane || o.commonZone || GameUtils.CommonZone(globals, o.posx, from)), (GameObject o) => Math.Abs(o.posx - from));
    }

    public static bool IsEnemyInRange(Globals globals, GameObject o, GameObject from, float radius, bool anyLane, float distance = 0)
    {
      // Range is measured from a point distance ahead of from in its facing. Example: posx 10,
      // distance 5, facing -1 gives 5. The target must be on another team and pass the targeting
      // and lane rules.
      bool ret = o.team != from.team && InfluenceHelper.CanTarget(from, o) &&
        InfluenceHelper.RangeRule(false, radius, from.posx + distance * GameUtils.SpeedFactor(from), o) &&
        InfluenceHelper.LaneRule(globals, from.lane, false, from.posx, o, anyLane, false);

      return ret;
    }

    public static IEnumerable<GameObject> FindEnemiesInRange(Globals globals, IEnumerable<GameObject> objects, GameObject from, float radius, bool anyLane, float distance = 0)
    {
      return objects.Where((o) => IsEnemyInRange(globals, o, from, radius, anyLane, distance));
    }

    public static bool MoveCollides(Simulation simulation, float pos, float direction,
      GameObject unit, out float approximation, float colFactor = 0.95f)
    {
      // approximation is the smallest overlap among the blocking objects. Example: radii 2 and 3,
      // colFactor 1, other 4 ahead gives an overlap of 1. direction's sign selects which side is
      // ahead, so objects behind pos are ignored.
      approximation = 0;
      var stats = unit.Stats;

      // Stop at level opposite bounds
      if (OutOfBounds(simulation.globals, pos, stats, colFactor))
      {
        return true;
      }

      // Mines don't stop
      if (unit.type == GameObjectType.Mine)
      {
        return false;
      }

      var collides = false;

      // check all possible other targets
      var objects = simulation.GetObjects();
      foreach (var other in objects)
      {
        // Skips mines, other lanes, itself, group members, control bonuses and teammates. Minions
        // also pass through units.
        if (other.type == GameObjectType.Mine ||
            other.lane != unit.lane || // only units in same lane
            other.gameObjectId == unit.gameObjectId || // not itself
            (unit.groupId >= 0 && unit.groupId == other.groupId) || // must not collide with group members (ignore if grouped off)
            other.type == GameObjectType.ControlBonus || // no physical presence
            other.team == unit.team || // not friendly object / teammate
            (unit.type == GameObjectType.Minion && other.type == GameObjectType.Unit)) // Special case: minions are not blocked by units
        {
          continue;
        }
        var otherStats = other.Stats;
        // if it is behind the unit, don't care
        var distance = (other.posx - pos) * direction;
        if (distance < 0)
        {
          continue;
        }
        var colliderDist = distance - (otherStats.radius + stats.radius) * colFactor;
        if (colliderDist < 0)
        {
          approximation = collides ? Math.Min(approximation, -colliderDist) : - colliderDist;
          collides = true;
        }
      }

      return collides;
    }

    private static bool UnitIsControlBonusCustodian(GameObject control, GameObject unit)
    {
      // True only when the control bonus currently names this exact object as its custodian.
      var custodian = (control.BonusComponent as ControlBonus).Custodian;
      return custodian != null && ReferenceEquals(custodian, unit);
    }

    public static void GetTeamStats(PlayerProfileData profile, ContentParser content, out int damage, out int hitPoints, out int levels)
    {
      // For each hero id in the current army, dps, magic dps and hp are added when content knows
      // the id. The highest level found among available units with that name is added even when
      // content lacks the id. A repeated id counts once per occurrence.
      damage = 0;
      hitPoints = 0;
      levels = 0;
      foreach (var unitId in profile.armies[profile.currentArmy].heroes)
      {
        if (content.units.ContainsKey(unitId))
        {
          damage += content.units[unitId].stats.dps;
          damage += content.units[unitId].stats.magic_dps;
          hitPoints += content.units[unitId].stats.hp;
        }
        var unitData = profile.AllAvailableUnits().Where(unit => unit.name == unitId).LastInOrder(unit => unit.level);
        if (unitData != null)
        {
          levels += unitData.level;
        }
      }
    }

    public static string GetTeamUnitAt(PlayerProfileData profile, int index)
    {
      var heroes = profile.armies[profile.currentArmy].heroes;
      // An index past the end of the hero list returns an empty string instead of failing.
      return index >= heroes.Count ? string.Empty : heroes[index];
    }

    public static int GetTeamUnitLevelAt(PlayerProfileData profile, int index)
    {
      var unitId = GetTeamUnitAt(profile, index);
      // Picks the highest-level available unit with that name; returns 0 when none matches.
      Unit unitData = profile.AllAvailableUnits().Where((o) => o.name == unitId).LastInOrder((u) => u.level);
      if (unitData != null)
      {
        return unitData.level;
      }
      return 0;
    }

    public static int GetTeamDamage(PlayerProfileData profile, ContentParser content)
    {
      var damage = 0;
      // Same damage total as GetTeamStats, without hp or levels.
      foreach (var unitId in profile.armies[profile.currentArmy].heroes)
      {
        if (content.units.ContainsKey(unitId))
        {
          damage += content.units[unitId].stats.dps;
          damage += content.units[unitId].stats.magic_dps;
        }
      }
      return damage;
    }

    internal static float GetAttackRateFactor(GameObject model, float attack_rate)
    {
      StatsComponent stats = model.StatsComponent;
      // Ratio of the given rate to the original; rate 1.5 against original 1.0 gives 1.5.
      return attack_rate / stats.Original.attack_rate;
    }

    internal static float GetAttackRateFactor(GameObject model)
    {
      StatsComponent stats = model.StatsComponent;
      return stats.GetStats().attack_rate / stats.Original.attack_rate;
    }

    internal static int OtherLane(int lane)
    {
      // Swaps between lanes 0 and 1.
      return (lane + 1) % 2;
    }

    public static double ComputeBattleEpicness(Simulation simulation)
    {
      // totalTime is the game duration divided by 0.04. timePercentage is the current frame over
      // that, clamped to 0 to 1.
      int totalTime = (int)(simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / 0.04f);
      float timePercentage = InGame.Utils.Utils.Clamp((float)simulation.GetFrame() / totalTime, 0f, 1f);

      // Invokers are gathered from both the active objects and the pool. The health factor is the
      // share of total invoker original hp that has been lost, and it is computed before the count
      // check.
      var invokers = simulation.GetObjectsByType(GameObjectType.Invoker).Union(simulation.GetPool().Where((o) => o.type == GameObjectType.Invoker));
      float totemsHealthFactor = InGame.Utils.Utils.Clamp(1 - (invokers.Sum((i) => i.LivingComponent.health) / invokers.Sum((i) => i.StatsComponent.Original.hp)), 0f, 1f);

      if (invokers.Count() < 2)
      {
        return 0;
      }
      var score1 = invokers.ElementAt(0).ScoreComponent.GetScore();
      var score2 = invokers.ElementAt(1).ScoreComponent.GetScore();

      // Scores 80 and 100 give 1 - 20/100 = 0.8. The Max with 1 keeps the divisor at least 1 when
      // both scores are 0.
      float scoreSimilarityPercentage = InGame.Utils.Utils.Clamp(1 - (float)Math.Abs(score1 - score2) / Math.Max(1, Math.Max(score1, score2)), 0f, 1f);

      var weights = new Dictionary<string, float>
      {
        { "WEIGHT_TIME", 40 },
        { "WEIGHT_TOTEM_HEALTH", 50 },
        { "WEIGHT_SCORE_SIMILAR", 10 },
      };

      // Weighted mean with weights summing to 100. Example: time 0.5, health lost 0.6 and
      // similarity 0.8 give (20 + 30 + 8) / 100 = 0.58.
      var epicness = ((timePercentage * weights["WEIGHT_TIME"]) + (totemsHealthFactor * weights["WEIGHT_TOTEM_HEALTH"]) +
        (scoreSimilarityPercentage * weights["WEIGHT_SCORE_SIMILAR"])) / weights.Values.Sum();

      return epicness;
    }

    public static double BattleScore(Simulation simulation, PlayerTeam side)
    {
      // teamSide is the opponent of side: Blue for Red, Red otherwise. With epicness 0.58, the
      // result is 0.71 unless the opponent won, and 0.29 if it did. A more epic battle pulls the
      // result toward 0.5.
      var teamSide = side != PlayerTeam.Red ? PlayerTeam.Red : PlayerTeam.Blue;

        double epicness = ComputeBattleEpicness(simulation);

      var score = 1d - epicness;

      // 0.5 neutral
      // 1.0 very good
      // 0.0 very bad

      if (simulation.GetWinner() == teamSide)
      {
        score *= -1;
      }

      return 0.5 + (score / 2);
    }

    /*
     * DAMAGE EVENT
     */

    internal static void SendDamageEvent(Simulation simulation, GameObject attacker, GameObject enemy, float prevHealth, float prevShield)
    {
      float curHealth, curShield;
      GetCurrentLife(enemy, out curHealth, out curShield);
      // Deltas are current minus previous, so damage gives negative values.
      SendDamageEventWithDeltas(simulation, attacker, enemy, curHealth - prevHealth, curShield - prevShield);
    }

    internal static void SendDamageEventWithDeltas(Simulation simulation, GameObject attacker, GameObject enemy, float hpDelta, float spDelta)
    {
      // Show view feedback once
      var viewEvent = new ViewEventArgs();
      viewEvent.type = "OnViewDamaged";
      // The attacker is the event's target, while the event is dispatched on the damaged object.
      viewEvent.target = attacker;
      viewEvent.parameters = new Dictionary<string, float>
      {
        { "hpDelta",  hpDelta  },
        { "spDelta",  spDelta  },
      };
      enemy.DispatchEvent(viewEvent);
    }

    public static void GetCurrentLife(GameObject enemy, out float health, out float shield)
    {
      health = enemy.health;
      // Objects without a ShieldComponent report a shield of 0.
      shield = enemy.ShieldComponent == null ? 0 : enemy.ShieldComponent.shield;
    }

  }
}
