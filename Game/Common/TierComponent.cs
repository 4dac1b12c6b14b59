/*
 * Moves a player object through a list of time-based tiers as the simulation runs. Each frame it
 * works out the tier from elapsed time. Only when the tier changes does it push the new tier to
 * the summoner and minion spawner, and set a mana reload multiplier. The object must have summoner
 * and mana components. The minion spawner is optional.
 */
using System;
using System.Collections.Generic;
using Messages;
using UnityEngine;

namespace Common
{
	public class TierComponent : Component
	{
	    private Simulation simulation;
	    /// <summary>
	    /// -1 means no tier applied yet, so the first check always applies the rules.
	    /// </summary>
	    int lastTier = -1;
	    List<Tier> tiers;
        GameObject gameObject;

        public TierComponent(Simulation simulation, List<Tier> tiers, GameObject gameObject)
        {
            this.simulation = simulation;
            this.tiers = tiers;
            this.gameObject = gameObject;
        }

        public override void PostLoad()
        {
            CheckTier();
        }

		public override void Update(float deltaTime)
		{
			CheckTier();
		}

		private void CheckTier()
		{
			int tier = CalculateCurrentTier();
			if(tier != lastTier)
			{
				lastTier = tier;
				ApplyTierRules(tier);
			}
		}

	    void ApplyTierRules(int tierNum)
	    {
	        // The index is clamped into the list, so values outside it apply the first or last
	        // tier.
	        if (tierNum < 0) tierNum = 0;
            if (tierNum > tiers.Count - 1) tierNum = tiers.Count - 1;

            Tier tierObj = tiers[tierNum];

            gameObject.SummonerComponent.SetTier(tierNum);
	        MinionSpawnerComponent mcomp = gameObject.MinionSpawnerComponent;
	        if (mcomp != null) mcomp.SetTier(tierNum);
            gameObject.ManaComponent.SetReloadMultiplier(tierObj.manaReloadMultiplier);
	    }

	    /// <summary>
	    /// Returns the highest tier index whose start time has been reached. For example, with
	    /// start times 0, 60 and 180 seconds, frame 2000 is 80 seconds in and gives tier 1.
	    /// </summary>
	    private int CalculateCurrentTier()
		{
			int lastTime = 0;
			for(int i = 0; i < tiers.Count; i++)
			{
				if(EvaluateTier(lastTime, i))
				{
                    lastTime = i;
                }
			}
			return lastTime;
		}

		private bool EvaluateTier(int currentTier, int i)
		{
			// Frames become whole seconds at 0.04 seconds per frame, rounded before comparing with
			// the tier's start time.
			return (int)Math.Round(simulation.GetFrame() * 0.04f, 0) >= tiers[i].time;
		}

	    public TimeSpan GetTierTimeLeft(int i)
	    {
	        // An index past the end counts as starting at 0 seconds, so the result is zero or
	        // negative.
	        int t = i >= tiers.Count ? 0 : tiers[i].time;
            TimeSpan needed = new TimeSpan(0,0, t);
            TimeSpan current = new TimeSpan(0, 0, 0, 0, (int)(1000 * simulation.GetFrame() * 0.04f));
            return needed - current;
	    }

	    public int GetCurrentTier()
	    {
	        return lastTier;
	    }

	    public override void SetState(GameObjectState s)
	    {
	        // Only restores the recorded tier. Tier rules are applied again only when a later
	        // check finds a different tier.
	        lastTier = s.tierState.lastTier;
	    }

	    public override void GetState(GameObjectState s)
	    {
            s.tierState = new TierComponentState();
            s.tierState.lastTier = lastTier;
	    }

	    public void DevelopmentForceApplyTier()
	    {
            // Applies the rules without updating lastTier, so the next CheckTier may apply them
            // again.
            ApplyTierRules(CalculateCurrentTier());
	    }

	    internal string GetSpawnModifier()
	    {
	        int currentTier = GetCurrentTier();
	        // An index past the end returns an empty string.
	        if (currentTier >= tiers.Count) return String.Empty;

	        return tiers[currentTier].spawnModifier;
	    }
	}
}
