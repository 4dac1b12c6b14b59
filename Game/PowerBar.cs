/*
 * Fills a HUD bar for one unit's powerup chain, covering depths powerupChainFirst through
 * powerupChainLast. Initialize binds the unit and range, and MustShow decides visibility. Update
 * runs at most once per simulation frame and sets the fill and overlay colour. Units with a
 * lifetime show the lifetime left. For other units, the bar charges while earlier powerups and the
 * first one's charge run, then drains across the range's recover, later charges and repeat time.
 * GetPowerupTime sums those durations over a depth range.
 */
using System.Linq;
using Common;
using Messages;
using UnityEngine;

public class PowerBar : GenericBar
{
    public UISprite overlay;

    Common.GameObject model;

    /// <summary>
    /// Holds the last simulation frame processed. Starting at -1 lets frame 0 through.
    /// </summary>
    int lastFrameUpdated = -1;

    int powerupChainFirst;
    int powerupChainLast;

    public void Initialize(Common.GameObject model, int powerupChainNumber, int powerupChainLast)
    {
        this.model = model;
        this.powerupChainFirst = powerupChainNumber;
        // An end below the start is raised to it. For example, Initialize(m, 3, 1) gives the range
        // 3 to 3.
        this.powerupChainLast = powerupChainLast >= this.powerupChainFirst ? 
            powerupChainLast : this.powerupChainFirst;

        this.ResetValue();
        this.ResetMemory();
    }

    /// <summary>
    /// Empties the bar and restores the charge colour, as Initialize does for a new chain.
    /// </summary>
    public void ResetValue()
    {
        if (overlay)
        {
            overlay.color = ViewEffectsData.ColorData.PowerupBarCharge;
        }

        AdjustCurrentValue(0);
    }

    public bool MustShow()
    {
        if (model != null)
        {
            // A unit with a lifetime is shown for as long as it lives, whichever unit is selected.
            if (model.Stats.lifeTime > 0 && model.LivingComponent != null)
            {
                return true;
            }
            
            if (Hud_HeroDeploy.UnitSelected == model.unitType)
            {
                // Is the selected unit
                var powerComp = model.PowerupComponent;

                if (powerComp.Attacking)
                {
                    // The bar is visible while the chain is before or inside this range. Past
                    // powerupChainLast it stays hidden.
                    if (powerComp.Depth >= this.powerupChainFirst
                        && powerComp.Depth <= this.powerupChainLast)
                    {
                        if (powerComp.Depth == this.powerupChainLast)
                        {
                            switch (powerComp.CurrentState)
                            {
                                case PowerupComponent.State.Charging:
                                    return true;
                                case PowerupComponent.State.Deploying:
                                case PowerupComponent.State.Recovering:
                                    var powerup = powerComp.GetPowerup(PowerType.Active, this.powerupChainFirst);
                                    // The condition groups as powerup != null && ((no "repeat" &&
                                    // ("fraction" || elapsed <= ChargedPowerBarTime - charge)) ||
                                    // recover > ChargedPowerBarLongAttackTime). Here elapsed is
                                    // the first powerup's recover minus the current state's time
                                    // left, and all values come from the powerup at
                                    // powerupChainFirst.
                                    return
                                    powerup != null 
                                    && (!Parameter.Has(powerup.parameters, "repeat")
                                    && (Parameter.Has(powerup.parameters, "fraction") ||
                                        powerup.recover - powerComp.GetStateTimeLeft() 
                                        <= ViewEffectsData.ChargedPowerBarTime - powerup.charge)
                                    || powerup.recover > ViewEffectsData.ChargedPowerBarLongAttackTime);
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (powerComp.Depth < this.powerupChainFirst)
                    {
                        return true;
                    }
                }
            }
        }

        // Any other state at the last depth falls through to here, as does a unit that is not
        // attacking or not selected.
        return false;
    }

    void Update()
    {
        var gm = GameManager.Instance;
        if (!gm) return;
        int frame = gm.GetSimulation().GetFrame();
        // Update can run several times per simulation frame. This check skips work until the frame
        // number advances.
        if (frame <= lastFrameUpdated) return;

        lastFrameUpdated = frame;

        if (model != null)
        {
            float tLifeTime = model.Stats.lifeTime;
            if (model.Stats.lifeTime > 0 && model.LivingComponent != null)
            {
                var livingComponent = model.LivingComponent;
                if (overlay)
                {
                    overlay.color = ViewEffectsData.ColorData.PowerupBarDischarge;
                }
                
                // For example, 3 s left of a 10 s lifetime shows 0.3.
                AdjustCurrentValue(Mathf.Clamp01(livingComponent.lifeTime / tLifeTime));
            }
            else
            {
                var powerComp = model.PowerupComponent;
                if (powerComp != null)
                {
                    if (powerComp.Attacking)
                    {
                        var activePowerup = powerComp.GetPowerup(PowerType.Active,
                            powerComp.Depth); // Current powerup
                        var unitPower = powerComp.GetPowerup(PowerType.Active,
                            this.powerupChainFirst); // Powerup associated with this Bar

                        if (unitPower != null)
                        {
                            // This is the full charge, recover and repeat time of every powerup
                            // before the current depth. At depth 0 the range 0..-1 yields 0.
                            var powerDepthTime = GetPowerupTime(powerComp, 0,
                                powerComp.Depth - 1); // Bar progress before the current powerup of the chain
                            var affectedPowerTime = GetPowerupTime(powerComp,
                                powerComp.Depth, this.powerupChainFirst - 1); // Time while the current powerup of the chain is doing its thing
                            // Before the chain reaches the bar, powerDepthTime and
                            // affectedPowerTime together span depths 0 to powerupChainFirst - 1.
                            // The sum is then the time until the bar's first powerup finishes
                            // charging. From powerupChainFirst on, affectedPowerTime is 0.
                            var unitPowerTime = unitPower.charge + powerDepthTime + affectedPowerTime;

                            if (powerComp.Depth < this.powerupChainFirst)
                            {
                                var powerTime = 0f;
                                var commandPowerup = powerComp
                                        .GetPowerup(PowerType.Active, powerComp.Depth);
                                var powerStateTimeLeft = powerComp.GetStateTimeLeft();

                                switch (powerComp.CurrentState)
                                {
                                    case PowerupComponent.State.Charging:
                                        powerTime = commandPowerup.charge - powerStateTimeLeft;
                                        break;
                                    case PowerupComponent.State.Recovering:
                                        // The current charge is finished, so it joins the
                                        // completed time. This happens after unitPowerTime is
                                        // computed, which leaves the denominator unchanged.
                                        powerDepthTime += commandPowerup.charge;
                                        powerTime = commandPowerup.recover - powerStateTimeLeft;
                                        break;
                                    case PowerupComponent.State.Deploying:
                                        powerDepthTime += commandPowerup.charge;
                                        break;
                                }
                                
                                if (overlay)
                                {
                                    overlay.color = ViewEffectsData.ColorData.PowerupBarCharge;
                                }

                                // Example: depth 0 has charge 1 and recover 1, and the bar's
                                // powerup has charge 2. Then unitPowerTime is 2 + 0 + 2 = 4.
                                // Recovering with 0.5 s left gives 1 + 0.5 over 4, a fill of
                                // 0.375.
                                AdjustCurrentValue((powerTime + powerDepthTime) / unitPowerTime);
                            }
                            else if (activePowerup != null 
                                && powerComp.Depth >= this.powerupChainFirst
                                && powerComp.Depth <= this.powerupChainLast)
                            {
                                switch (powerComp.CurrentState)
                                {
                                    case PowerupComponent.State.Charging:
                                        // Any powerup past the first, or a repeat of the first,
                                        // counts as drain time.
                                        if (powerComp.Depth > this.powerupChainFirst
                                            || powerComp.RepeatCount > 0)
                                        {
                                            if (overlay)
                                            {
                                                overlay.color = ViewEffectsData.ColorData.PowerupBarDischarge;
                                            }
                                            // Case: Repeatable powerup
                                            float cooldown = Parameter.ParseFloat(activePowerup.parameters, "repeat_cooldown", 1f);
                                            // Subtracts the cooldowns already used by repeats
                                            // after the first, plus the elapsed part of the
                                            // current one, from the time banked for the rest of
                                            // the range.
                                            float bankedCooldown = cooldown * (powerComp.RepeatCount - 1);
                                            float cooldownLeft = cooldown - powerComp.GetStateTimeLeft();
                                            float totalTime = GetTotalDeployTime(powerComp);
                                            float bankedTime = GetPowerupTime(powerComp,
                                                powerComp.Depth, this.powerupChainLast, true, true);
                                            float remainingTime = bankedTime - (bankedCooldown + cooldownLeft);

                                            AdjustCurrentValue(remainingTime / totalTime);
                                        }
                                        else
                                        {
                                            if (overlay)
                                            {
                                                overlay.color = ViewEffectsData.ColorData.PowerupBarCharge;
                                            }
                                            // At powerupChainFirst, unitPowerTime equals this
                                            // charge plus powerDepthTime, so the bar reaches 1
                                            // just as the charge ends.
                                            AdjustCurrentValue((activePowerup.charge - powerComp.GetStateTimeLeft()
                                                + powerDepthTime) / unitPowerTime);
                                        }
                                        break;
                                    case PowerupComponent.State.Recovering:
                                        if (overlay)
                                        {
                                            overlay.color = ViewEffectsData.ColorData.PowerupBarDischarge;
                                        }
                                        if (powerComp.Depth == this.powerupChainLast)
                                        {
                                            // Last powerup of the chain
                                            if (Parameter.Has(activePowerup.parameters, "fraction"))
                                            {
                                                // With "fraction", the last recover is counted in
                                                // the deploy total, so its remainder is measured
                                                // against that total.
                                                AdjustCurrentValue(powerComp.GetStateTimeLeft()
                                                    / GetTotalDeployTime(powerComp));
                                            }
                                            else
                                            {
                                                AdjustCurrentValue(powerComp.GetStateTimeLeft()
                                                    / activePowerup.recover);
                                            }
                                        }
                                        else
                                        {
                                            float totalTime = GetTotalDeployTime(powerComp);
                                            // This is the rest of this recover plus every later
                                            // powerup in the range. The final recover is left out
                                            // unless it has "fraction".
                                            float bankedTime = powerComp.GetStateTimeLeft()
                                                + GetPowerupTime(powerComp, powerComp.Depth + 1,
                                                    this.powerupChainLast, true, true);

                                            AdjustCurrentValue(bankedTime / totalTime);
                                        }
                                        break;
                                    case PowerupComponent.State.Deploying:
                                        if (overlay)
                                        {
                                            overlay.color = ViewEffectsData.ColorData.PowerupBarDischarge;
                                        }
                                        // Deploying shows a full bar in the discharge colour.
                                        AdjustCurrentValue(1);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sums charge + recover + repeat_cooldown × repeat for each depth from from to to, inclusive.
    /// noFirstCharge drops the charge at from, and noLastRecover drops the recover at to unless
    /// that powerup has "fraction". For example, (charge 1, recover 2) then (charge 3, recover 4)
    /// with both flags give 2 + 3 = 5.
    /// </summary>
    float GetPowerupTime(PowerupComponent powerComp, int from, int to, bool noFirstCharge=false, bool noLastRecover=false)
    {
        if (from > to)
            return 0f;
        // An empty or out-of-range span gives 0, so callers may pass depth - 1 or
        // powerupChainFirst - 1 directly.
        if (from > powerComp.MaxActiveDepth || to > powerComp.MaxActiveDepth)
            return 0f;
        
        return Enumerable.Range(from, to - from + 1).Select(n =>
        {
            var power = powerComp.GetPowerup(PowerType.Active, n);
            var repeatTime = Parameter.ParseFloat(power.parameters, "repeat_cooldown", 0f) * Parameter.ParseInt(power.parameters, "repeat", 0);
            return (!noFirstCharge || n != from ? power.charge : 0f)
                   + (!noLastRecover || n != to || Parameter.Has(power.parameters, "fraction") ? power.recover : 0f)
                   + repeatTime;
        }).Sum();
    }

    float GetTotalDeployTime(PowerupComponent powerComp)
    {
        // This is the length of the drain phase: the range without its first charge, and without
        // its last recover unless "fraction" keeps it.
        return GetPowerupTime(powerComp, this.powerupChainFirst, this.powerupChainLast, true, true);
    }
}
