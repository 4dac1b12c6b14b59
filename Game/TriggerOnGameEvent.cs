/*
 * Fires Animator triggers from match events, and only for triggers that exist as parameters on the
 * animator. Start records which of the four parameters are present and destroys this component if
 * no animator is assigned. Each Update polls tower counts per team and fires a trigger when a
 * count drops. The first Update that finds a simulation subscribes to its events, and invoker
 * damage events from there fire a trigger once per side.
 */
using System.Linq;
using UnityEngine;

public class TriggerOnGameEvent : MonoBehaviour
{
    public Animator animator;

    bool reportEnemyInvokerDamaged = true;
    bool reportAllyInvokerDamaged = true;

    bool listening = false;

    int lastEnemyTowers, lastAllyTowers;

    /// <summary>
    /// Hashes are computed once. The strings must match the parameter names that
    /// AnimatorTriggerHas.Set checks.
    /// </summary>
    class AnimatorTrigger
    {
        public static int OnEnemyTowerDestroyed = Animator.StringToHash("OnEnemyTowerDestroyed");
        public static int OnAllyTowerDestroyed = Animator.StringToHash("OnAllyTowerDestroyed");
        public static int OnEnemyInvokerDamaged = Animator.StringToHash("OnEnemyInvokerDamaged");
        public static int OnAllyInvokerDamaged = Animator.StringToHash("OnAllyInvokerDamaged");
    }

    /// <summary>
    /// Records, by parameter name, which triggers the controller defines, so triggers it lacks are
    /// skipped.
    /// </summary>
    struct AnimatorTriggerHas
    {
        internal bool OnEnemyTowerDestroyed;
        internal bool OnAllyTowerDestroyed;
        internal bool OnEnemyInvokerDamaged;
        internal bool OnAllyInvokerDamaged;

        internal void Set(Animator animator)
        {
            var names = animator.parameters.Select(p => p.name);
            OnEnemyTowerDestroyed = names.Contains("OnEnemyTowerDestroyed");
            OnAllyTowerDestroyed = names.Contains("OnAllyTowerDestroyed");
            OnEnemyInvokerDamaged = names.Contains("OnEnemyInvokerDamaged");
            OnAllyInvokerDamaged = names.Contains("OnAllyInvokerDamaged");
        }
    }

    AnimatorTriggerHas animatorTriggerHas;

    public void Start()
    {
        if (animator == null)
        {
            Debug.LogError("TriggerOnGameEvent: Animator not found");
            Destroy(this);
            return;
        }
        animatorTriggerHas.Set(animator);
    }

    public void Update()
    {
        Common.Simulation sim = GameManager.Instance.GetSimulation();
        if (sim == null)
        {
            return;
        }

        // Any tower whose team is not the player's counts as an enemy tower.
        int enemyTowers = sim.GetObjectsByType(Common.GameObjectType.Tower).Where(o => o.team != GameManager.Instance.GetPlayerTeam()).Count();
        int allyTowers = sim.GetObjectsByType(Common.GameObjectType.Tower).Where(o => o.team == GameManager.Instance.GetPlayerTeam()).Count();

        // Subscribes only once and takes the current counts as the baseline, so towers present at
        // that point fire nothing.
        if (!listening)
        {
            sim.OnEvent += OnSimulationEvent;
            lastEnemyTowers = enemyTowers;
            lastAllyTowers = allyTowers;
            listening = true;
        }

        // Only drops fire. Going from 3 to 2 fires once and moves the baseline to 2. A rise leaves
        // the baseline unchanged.
        if (enemyTowers < lastEnemyTowers)
        {
            if(animatorTriggerHas.OnEnemyTowerDestroyed)
            {
                animator.SetTrigger(AnimatorTrigger.OnEnemyTowerDestroyed);
            }
            lastEnemyTowers = enemyTowers;
        }

        if (allyTowers < lastAllyTowers)
        {
            if(animatorTriggerHas.OnAllyTowerDestroyed)
            {
                animator.SetTrigger(AnimatorTrigger.OnAllyTowerDestroyed);
            }
            lastAllyTowers = allyTowers;
        }
    }


    void OnSimulationEvent(object sender, Common.SimulationEvent args)
    {
        switch (args.type)
        {
            case "InvokerFractionDamaged":
                // A target on the player's team counts as the ally invoker, and any other team
                // counts as the enemy.
                bool allyInvokerDamaged = args.target.team == GameManager.Instance.GetPlayerTeam();
                if (allyInvokerDamaged && reportAllyInvokerDamaged)
                {
                    // Clearing the flag makes this trigger fire only for the first damage event on
                    // each side during this component's lifetime.
                    reportAllyInvokerDamaged = false;
                    if(animatorTriggerHas.OnAllyInvokerDamaged)
                    {
                        animator.SetTrigger (AnimatorTrigger.OnAllyInvokerDamaged);
                    }
                } else if (!allyInvokerDamaged && reportEnemyInvokerDamaged)
                {
                    reportEnemyInvokerDamaged = false;
                    if(animatorTriggerHas.OnEnemyInvokerDamaged)
                    {
                        animator.SetTrigger (AnimatorTrigger.OnEnemyInvokerDamaged);
                    }
                }
                break;
        }
    }

}
