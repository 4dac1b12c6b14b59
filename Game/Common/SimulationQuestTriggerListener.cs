/*
 * Listens to a simulation's events to drive quest and achievement progress for the battle's
 * players. The constructor subscribes OnEvent, which fires kill triggers at once through
 * QuestTrigger.OnKill and records destroyed-unit and power-up events in the shared events list.
 * When the simulation reports termination, OnFinishBattle replays that list for each player.
 * Trigger counts how many recorded events satisfy each open quest condition and each achievement
 * condition, and a final "battle_end" context carries summary values such as kills, casualties,
 * score and time. Events must arrive before TERMINATED to be counted.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;
using InGame.Utils;
using Model;
using Unit = ServiceMessages.Unit;

namespace Common
{

public class SimulationQuestTriggerListener
{
    /// <summary>
    /// Destroyed-unit and power-up events gathered during the battle for OnFinishBattle to replay.
    /// </summary>
    List<SimulationEvent> events = new List<SimulationEvent>();

    Simulation simulation;

    List<PlayerProfileData> profiles;
    MetaContentParser metacontent;

    public SimulationQuestTriggerListener(Simulation simulation, List<PlayerProfileData> profiles, MetaContentParser metacontent)
    {
        this.simulation = simulation;
        this.profiles = profiles;
        this.metacontent = metacontent;

        // Because the subscription happens here, the listener only receives events raised after
        // construction.
        simulation.OnEvent += OnEvent;
    }

    public void OnEvent(object sender, SimulationEvent e)
    {
        switch (e.type)
        {
            case SimulationEvent.UNIT_DESTROYED:
                {
                    // Destroyed events without a target are dropped entirely, since the later
                    // filters read e.target.owner.
                    if (e.target == null)
                        return;

                    if (e.attacker != null)
                    {
                        var playerAttacker = profiles.Where(p => p.pub.id == e.attacker.owner).FirstOrDefault();
                        var playerTarget = profiles.Where(p => p.pub.id == e.target.owner).FirstOrDefault();

                        // The kill trigger needs both owners among the known profiles, but the
                        // event is recorded for the end-of-battle pass either way.
                        if (playerAttacker != null && playerTarget != null)
                        {
                            QuestTrigger.OnKill(simulation, playerAttacker, playerTarget, metacontent, e.attacker.Stats.name, e.target.Stats.name);
                        }
                    }

                    events.Add(e);
                }
                break;

            case SimulationEvent.TERMINATED:
                OnFinishBattle();
                break;

            case SimulationEvent.POWERUP_LAUNCHED:
                events.Add(e);
                break;
        }
    }

    void OnFinishBattle()
    {
        Logger.Log("Battle finishing", Logger.Level.Medium);

        // Profiles without a device id get no end-of-battle triggers, and an exception for one
        // profile ends the loop, so later profiles are skipped.
        try
        {
            foreach(var profile in profiles.Where(n => !string.IsNullOrEmpty(n.device_id)))
            {
                // Both queries are deferred, so they run again for each Trigger call and for the
                // counts below. unitsKilled holds every destroyed object not owned by this
                // profile, whoever destroyed it, while unitsCast holds only this profile's own
                // power-ups.
                var unitsKilled = events.Where(e => e.type == SimulationEvent.UNIT_DESTROYED && e.target.owner != profile.pub.id);
                var unitsCast = events.Where(e => e.type == SimulationEvent.POWERUP_LAUNCHED && e.attacker.owner == profile.pub.id);

                bool alive;
                var invoker = QuestTrigger.GetInvoker(profile, simulation, out alive);

                var conditions = Conditions(profile);

                Trigger("battle_kill", profile, unitsKilled, conditions);
                Trigger("battle_powerups", profile, unitsCast, conditions);

                // Kills and casualties count only targets of type Unit; three enemy units plus one
                // enemy object of another type destroyed gives kills 3.
                var kills = unitsKilled.Where(e => e.target.type == GameObjectType.Unit).Count();
                var casualties = events.Where(e => e.type == SimulationEvent.UNIT_DESTROYED && e.target.owner == profile.pub.id && e.target.type == GameObjectType.Unit).Count();

                // Score falls back to 0 when there is no invoker or no score component.
                int score = invoker == null || invoker.ScoreComponent == null ? 0 : invoker.ScoreComponent.GetScore();

                var context = new TriggerContext();
                context.trigger = "battle_end";
                context.with = TriggerContext.UnitsFromProfile(profile, metacontent, TriggerContext.Team.Player);
                context.contextValues.Add("score", score);
                context.contextValues.Add("time", (simulation.GetFrame() - 1) * 0.04f);
                context.contextValues.Add("casualties", casualties);
                context.contextValues.Add("kills", kills);
                context.contextValues.Add("powerups", unitsCast.Count());
                // win reflects only whether the invoker was found among the live objects, not the
                // simulation's winner.
                context.contextValues.Add("win", alive ? 1 : 0);

                foreach (string hero in profile.armies[profile.currentArmy].heroes)
                {
                    context.AddUnit(QuestTrigger.FindProfileUnit(profile, hero), TriggerContext.Team.Player, metacontent);
                }
                context.value = 1;

                Model.Quests.OnTrigger(simulation.GameMode, profile, metacontent, context);

                Model.Achievements.OnTrigger(simulation.GameMode, profile, metacontent, context);
            }
        }
        catch(System.Exception ex)
        {
            Common.Logger.LogError("finishing battle. " + ex.ToString());
            return;
        }
    }

    /// <summary>
    /// Applies one trigger name to a set of recorded events. Each open quest condition found in the
    /// meta content is counted against the events with the quest's parameters; when it matches at
    /// least once, it is updated with the first matching context, whose value is set to the match
    /// count. Afterwards every achievement whose condition exists is checked the same way without
    /// parameters, so achievements are evaluated once per Trigger call.
    /// </summary>
    void Trigger(string eventName, PlayerProfileData profile, IEnumerable<SimulationEvent> events, List<ConditionAndQuest> conditions)
    {
        foreach (var originalCondition in conditions)
        {
            if (originalCondition == null || !metacontent.conditions.ContainsKey(originalCondition.condition.id))
            {
                // Missing conditions are logged together with the trigger name and skipped, so the
                // remaining conditions are still processed.
                Common.Logger.LogError(string.Format("QuestTrigger.OnFinishBattle {1} condition not found: {0}", originalCondition == null ? "null" : originalCondition.condition.id, eventName));
                continue;
            }

            // Check if this condition was fulfilled
            int satisfied = TimesSatisfied(eventName, metacontent.conditions[originalCondition.condition.id], events, profiles, profile, originalCondition.quest.parameters);
            if (satisfied > 0)
            {
                // The first matching event's context is reused for the update, with its value
                // replaced by the total count; three matching kills yield value 3.
                TriggerContext context = FindContextThatSatisfies(eventName, metacontent.conditions[originalCondition.condition.id], events, profiles, profile, originalCondition.quest.parameters);
                context.value = satisfied;
                Model.Quests.UpdateQuestCondition(originalCondition.quest, originalCondition.condition, simulation.GameMode, profile, metacontent, context);
            }
        }

        // See if any achievements have been unlocked
        foreach (var a in profile.achievements)
        {
            if (a == null)
                continue;

            if (!metacontent.achievements.ContainsKey(a.id))
                continue;

            var achievement = metacontent.achievements[a.id];

            if (achievement == null || !metacontent.conditions.ContainsKey(achievement.condition))
                continue;

            var condition = metacontent.conditions[achievement.condition];


            int satisfied = TimesSatisfied(eventName, condition, events, profiles, profile);
            if (satisfied > 0)
            {
                TriggerContext context = FindContextThatSatisfies(eventName, condition, events, profiles, profile);
                context.value = satisfied;

                Model.Achievements.UpdateAchievement(a, simulation.GameMode, profile, metacontent, context);
            }
        }
    }

    /// <summary>
    /// Resolves a simulation object to its owner's profile unit of the same name, returning null
    /// for a null object or for an owner not among the profiles.
    /// </summary>
    public static Unit FindProfileUnit(IEnumerable<PlayerProfileData> profiles, GameObject go)
    {
        if (go == null)
            return null;

        var profile = profiles.Where(p => p.pub.id == go.owner).FirstOrDefault();
        return profile == null ? null : profile.AllAvailableUnits().Where(u => u.name == go.Stats.name).LastInOrder(u => u.level);
    }

    int TimesSatisfied(string trigger, Condition condition, IEnumerable<SimulationEvent> events, List<PlayerProfileData> profiles, PlayerProfileData profile)
    {
        return TimesSatisfied(trigger, condition, events, profiles, profile, new List<QuestParameter>());
    }

    /// <summary>
    /// Instantiates the condition once for this profile and its parameters, then builds one context
    /// per event, with the attacker as a Player unit and the target as an Enemy target, and counts
    /// the contexts that satisfy the condition.
    /// </summary>
    int TimesSatisfied(string trigger, Condition condition, IEnumerable<SimulationEvent> events, List<PlayerProfileData> profiles, PlayerProfileData profile, List<QuestParameter> parameters)
    {
        int count = 0;

        condition = condition.Instantiate(metacontent, profile, parameters);

        foreach (var e in events)
        {
            TriggerContext context = new TriggerContext();
            context.trigger = trigger;
            if (e.attacker != null)
            {
                Unit attacker = SimulationQuestTriggerListener.FindProfileUnit(profiles, e.attacker);
                context.AddUnit(attacker, TriggerContext.Team.Player, metacontent);
            }
            if (e.target != null)
            {
                Unit target = SimulationQuestTriggerListener.FindProfileUnit(profiles, e.target);
                context.AddTarget(target, TriggerContext.Team.Enemy, metacontent);
            }

            if (context.Satisfies(condition, metacontent, profile, parameters))
                count++;
        }

        return count;
    }

    TriggerContext FindContextThatSatisfies(string trigger, Condition condition, IEnumerable<SimulationEvent> events, List<PlayerProfileData> profiles, PlayerProfileData profile)
    {
        return FindContextThatSatisfies(trigger, condition, events, profiles, profile, new List<QuestParameter>());
    }

    /// <summary>
    /// Builds contexts the same way as TimesSatisfied but returns the first one that satisfies the
    /// condition, or null when none does; Trigger calls it only after a positive count from the
    /// same inputs.
    /// </summary>
    TriggerContext FindContextThatSatisfies(string trigger, Condition condition, IEnumerable<SimulationEvent> events, List<PlayerProfileData> profiles, PlayerProfileData profile, List<QuestParameter> parameters)
    {
        condition = condition.Instantiate(metacontent, profile, parameters);
        foreach (var e in events)
        {
            TriggerContext context = new TriggerContext();
            context.trigger = trigger;
            if (e.attacker != null)
            {
                Unit attacker = SimulationQuestTriggerListener.FindProfileUnit(profiles, e.attacker);
                context.AddUnit(attacker, TriggerContext.Team.Player, metacontent);
            }
            if (e.target != null)
            {
                Unit target = SimulationQuestTriggerListener.FindProfileUnit(profiles, e.target);
                context.AddTarget(target, TriggerContext.Team.Enemy, metacontent);
            }

            // If the context is satisfied, return it
            if (context.Satisfies(condition, metacontent, profile, parameters))
                return context;
        }

        return null;
    }

    // At the end of the battle, find all unique condition and quest pairs that a user can earn in a single battle
    List<ConditionAndQuest> Conditions(PlayerProfileData profile)
    {
        List<ConditionAndQuest> conditions = new List<ConditionAndQuest>();

        foreach (var quest in profile.quests)
        {
            if (quest.locked)
            {
                continue;
            }
            foreach (var stage in quest.stages)
            {
                if (stage.completed) continue;
                foreach (var condition in stage.conditions)
                {
                    conditions.Add(new ConditionAndQuest() { quest = quest, condition = condition });
                }
            }
        }

        // Pairs are deduplicated by a key made of the condition id followed by the quest's
        // formatted parameter values and types, keeping the first. Two quests that share a
        // condition id and identical parameters therefore produce one update, applied to the first
        // quest's progress.
        return conditions.GroupBy(c => c.condition.id + c.quest.parameters.FormatConvert(param => param.value + ": " + param.type, "(", ")", ",")).Select(c => c.First()).ToList();
    }


    /// <summary>
    /// Links a quest's progress with one of its condition progress entries, so Trigger can update
    /// that exact condition.
    /// </summary>
    internal class ConditionAndQuest
    {
        internal QuestProgress quest;
        internal ConditionProgress condition;
    }
}
}
