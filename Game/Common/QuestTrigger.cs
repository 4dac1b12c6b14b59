/*
 * Turns battle outcomes and kills into trigger contexts and hands each one to both
 * Quests.OnTrigger and Achievements.OnTrigger for a single player profile. OnFinish builds a "win"
 * context from every object in the simulation and adds profile and score values. It then fires a
 * "team" context and, on a win, a "team_win" context, both built from the current army's heroes.
 * OnKill fires one "kill" context for each kill. Units are resolved by name against the profile's
 * available units through FindProfileUnit.
 */
using System;
using System.Linq;
using ServiceMessages;
using Lanes;
using InGame.Utils;
using Model;
using Unit = ServiceMessages.Unit;
using UnityEngine;

namespace Common {
public class QuestTrigger {

    internal static GameObject GetInvoker(PlayerProfileData profile, Simulation simulation)
    {
        bool alive;
        return GetInvoker(profile, simulation, out alive);
    }


    /// <summary>
    /// Searches the live simulation objects for the profile's invoker first, then the simulation
    /// pool. alive is true only when the live search found it, and the result is null when neither
    /// holds one.
    /// </summary>
    internal static GameObject GetInvoker(PlayerProfileData profile, Simulation simulation, out bool alive)
    {
        alive = false;

        GameObject invokerAlive = simulation.GetObjects().Where(o => o.type == GameObjectType.Invoker && o.owner == profile.pub.id).FirstOrDefault();

        if (invokerAlive != null)
        {
            alive = true;
            return invokerAlive;
        }

        return simulation.GetPool().Where(o => o.type == GameObjectType.Invoker && o.owner == profile.pub.id).FirstOrDefault();
    }

    public static void OnFinish(Simulation simulation, PlayerProfileData profile, MetaContentParser metaContent, bool win)
    {
        if (simulation == null) return;
        // An exception in building or firing the contexts is logged rather than rethrown, so the
        // remaining steps, including the team triggers, are skipped once an earlier step fails.
        try
        {
            TriggerContext context = new TriggerContext();
            context.value = win ? 1 : 0;
            context.trigger = "win";

            var objects = simulation.GetObjects();

            foreach (var gameObject in objects)
            {
                if (gameObject != null)
                {
                    // Each object is added as the profile's unit of the same name, with team value
                    // 0 when its team equals the simulation winner and 1 otherwise.
                    context.AddUnit(FindProfileUnit(profile, gameObject.Stats.name), (TriggerContext.Team) (gameObject.team == simulation.GetWinner() ? 0 : 1), metaContent);
                }
            }

            context.contextValues.Add("elo", (float)profile.pub.elo);
            context.contextValues.Add("rank", (float)profile.pub.rank);

            var invoker = GetInvoker(profile, simulation);
            if (invoker != null)
            {
                context.contextValues.Add("score", (float)GetInvoker(profile, simulation).ScoreComponent.GetScore());
            }

            // Frame count minus one, scaled by 0.04; frame 251 gives 250 * 0.04 = 10.
            context.contextValues.Add("time", (simulation.GetFrame() - 1) * 0.04f);

            Quests.OnTrigger(simulation.GameMode, profile, metaContent, context);

            Achievements.OnTrigger(simulation.GameMode, profile, metaContent, context);


            OnTeam(simulation, profile, metaContent, "team");

            if (win)
            {
                OnTeam(simulation, profile, metaContent, "team_win");
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogError(string.Format("QuestTrigger.OnFinish exception: {0}\n{1}", ex.Message, ex.StackTrace));
        }
    }

    static void OnTeam(Simulation simulation, PlayerProfileData profile, MetaContentParser metaContent, string trigger)
    {
        TriggerContext context = new TriggerContext();
        context.trigger = trigger;
        context.value = 1;
        // Every hero of the currently selected army is added as a Player unit, using the entry
        // that LastInOrder picks on level among units with the same name.
        foreach (var hero in profile.armies[profile.currentArmy].heroes)
        {
            Unit unit = profile.AllAvailableUnits().Where(o => o.name == hero).LastInOrder(u => u.level);
            context.AddUnit(unit, TriggerContext.Team.Player, metaContent);
        }
        Model.Quests.OnTrigger(simulation.GameMode, profile, metaContent, context);
        Model.Achievements.OnTrigger(simulation.GameMode, profile, metaContent, context);
    }

    public static Unit FindProfileUnit(PlayerProfileData profile, string name)
    {
        // A null profile yields null instead of throwing; otherwise the result is picked among
        // same-named available units with LastInOrder on level.
        return profile == null ? null : profile.AllAvailableUnits().Where(u => u.name == name).LastInOrder(u => u.level);
    }

    public static void OnKill(Simulation simulation, PlayerProfileData profileAttacker, PlayerProfileData profileTarget, MetaContentParser metaContent, string attacker, string target)
    {
        TriggerContext context = new TriggerContext();
        context.trigger = "kill";
        context.value = 1;
        context.AddUnit(FindProfileUnit(profileAttacker, attacker), TriggerContext.Team.Player, metaContent);
        context.AddTarget(FindProfileUnit(profileTarget, target), TriggerContext.Team.Enemy, metaContent);
        Model.Quests.OnTrigger(simulation.GameMode, profileAttacker, metaContent, context);
        Model.Achievements.OnTrigger(simulation.GameMode, profileAttacker, metaContent, context);
    }
}
}
