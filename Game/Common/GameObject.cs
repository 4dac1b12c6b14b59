/*
 * Represents one simulated unit as a set of optional components plus a few shared fields: id,
 * parent, lane, position and group. Lifecycle calls (Start, PostLoad, OnAdded, Update, SetState
 * and GetState) are forwarded to every non-null component in one fixed order, so components
 * earlier in that order see each call first. A state snapshot is built by writing the base fields
 * and then letting each component add its own part to the same message. The view learns about
 * changes through OnEvent, which the DispatchEvent overloads raise. Interrupt and AddModifiers
 * coordinate several components for combat effects.
 */
using System;
using System.Collections.Generic;

using Messages;

namespace Common
{
    using System.Linq;

    [System.Diagnostics.DebuggerDisplayAttribute("GameObject {gameObjectId} ({team} {this.StatsComponent.stats.name})")]
    public class GameObject
    {
        public delegate void EventHandler(object sender, ViewEventArgs args);
        /// <summary>
        /// Raised only through the DispatchEvent overloads; with no subscribers, dispatching does
        /// nothing.
        /// </summary>
        public event EventHandler OnEvent;

        public Simulation simulation;

        public int gameObjectId; // uint gives negative multicast packets WTF
        /// <summary>
        /// -1 is the value both this initializer and Clear use; SetState copies whatever value the
        /// incoming state carries.
        /// </summary>
        public int parentId = -1; // uint gives negative multicast packets WTF

        public GameObjectType type;
        public PlayerTeam team;

        public float posx;
        public int lane;
        public bool commonZone; // for animation

        public int groupId = -1; // for combined attacks from multiple minions
        /// <summary>
        /// TournamentMode.GetWinner reads hp from here as the full-health figure when it compares
        /// damage taken.
        /// </summary>
        public Messages.UnitStats Stats { get; internal set; }

        // components
        public AttackComponent AttackComponent { get; internal set; }
        public AutomaticComponent AutomaticComponent { get; internal set; }
        public BonusComponent BonusComponent { get; internal set; }
        public LivingComponent LivingComponent { get; set; }
        public ManaComponent ManaComponent { get; internal set; }
        public MinionSpawnerComponent MinionSpawnerComponent { get; internal set; }
        public MoveComponent MoveComponent { get; internal set; }
        public PowerupComponent PowerupComponent { get; internal set; }
        public ProjectileComponent ProjectileComponent { get; internal set; }
        public ScoreComponent ScoreComponent { get; internal set; }
        public ShieldComponent ShieldComponent { get; internal set; }
        public StatsComponent StatsComponent { get; internal set; }
        public SummonerComponent SummonerComponent { get; internal set; }
        public TierComponent TierComponent { get; internal set; }

        public string owner = string.Empty; // bot id for metamobs

        public GameObject(Simulation simulation)
        {
            this.simulation = simulation;
        }

        #region Components

        /// <summary>
        /// Visits components in a fixed order, from LivingComponent through BonusComponent, and
        /// skips nulls. Every lifecycle forwarder relies on this order, so reordering the checks
        /// changes which component reacts first.
        /// </summary>
        void ApplyToComponents(Action<Component> action)
        {
            if (this.LivingComponent != null)
                action(this.LivingComponent);
            if (this.StatsComponent != null)
                action(this.StatsComponent);
            if (this.TierComponent != null)
                action(this.TierComponent);
            if (this.ManaComponent != null)
                action(this.ManaComponent);
            if (this.SummonerComponent != null)
                action(this.SummonerComponent);
            if (this.MinionSpawnerComponent != null)
                action(this.MinionSpawnerComponent);
            if (this.MoveComponent != null)
                action(this.MoveComponent);
            if (this.AttackComponent != null)
                action(this.AttackComponent);
            if (this.PowerupComponent != null)
                action(this.PowerupComponent);
            if (this.ProjectileComponent != null)
                action(this.ProjectileComponent);
            if (this.ShieldComponent != null)
                action(this.ShieldComponent);
            if (this.ScoreComponent != null)
                action(this.ScoreComponent);
            if (this.AutomaticComponent != null)
                action(this.AutomaticComponent);
            if (this.BonusComponent != null)
                action(this.BonusComponent);
        }

        /// <summary>
        /// Uses the same order and null skipping as the overload above, and hands one extra
        /// argument, such as deltaTime or the state message, to each component.
        /// </summary>
        void ApplyToComponents<T>(Action<Component, T> action, T arg)
        {
            if (this.LivingComponent != null)
                action(this.LivingComponent, arg);
            if (this.StatsComponent != null)
                action(this.StatsComponent, arg);
            if (this.TierComponent != null)
                action(this.TierComponent, arg);
            if (this.ManaComponent != null)
                action(this.ManaComponent, arg);
            if (this.SummonerComponent != null)
                action(this.SummonerComponent, arg);
            if (this.MinionSpawnerComponent != null)
                action(this.MinionSpawnerComponent, arg);
            if (this.MoveComponent != null)
                action(this.MoveComponent, arg);
            if (this.AttackComponent != null)
                action(this.AttackComponent, arg);
            if (this.PowerupComponent != null)
                action(this.PowerupComponent, arg);
            if (this.ProjectileComponent != null)
                action(this.ProjectileComponent, arg);
            if (this.ShieldComponent != null)
                action(this.ShieldComponent, arg);
            if (this.ScoreComponent != null)
                action(this.ScoreComponent, arg);
            if (this.AutomaticComponent != null)
                action(this.AutomaticComponent, arg);
            if (this.BonusComponent != null)
                action(this.BonusComponent, arg);
        }

        /// <summary>
        /// Start and PostLoad run back to back for each component, so a component's PostLoad runs
        /// before the next component in the order has started.
        /// </summary>
        private static void Start(Component c)
        {
            c.Start();
            c.PostLoad();
        }

        private static void PostLoad(Component c)
        {
            c.PostLoad();
        }

        private static void OnAdded(Component c)
        {
            c.OnAdded();
        }

        static void Update(Component c, float deltaTime)
        {
            c.Update(deltaTime);
        }

        static void SetState(Component c, Messages.GameObjectState state)
        {
            c.SetState(state);
        }

        static void GetState(Component c, Messages.GameObjectState state)
        {
            c.GetState(state);
        }

        public void Start()
        {
            ApplyToComponents(Start);
        }

        public void PostLoad()
        {
            ApplyToComponents(PostLoad);
        }

        public void OnAdded()
        {
            ApplyToComponents(OnAdded);
        }

        /// <summary>
        /// Called for each simulation step; a component that is null at that moment is simply not
        /// updated.
        /// </summary>
        public void Update(float deltaTime)
        {
            ApplyToComponents(Update, deltaTime);
        }

        /// <summary>
        /// A mismatched id is logged but not rejected. The state's id still overwrites
        /// gameObjectId, then the base fields are copied, then each component's SetState runs in
        /// the usual order.
        /// </summary>
        public void SetState(Messages.GameObjectState state)
        {
            if (this.gameObjectId != state.id)
                Logger.LogError(string.Format("Trying to assign the state of unit {0} to unit {1}!", state.id, this.gameObjectId));

            this.gameObjectId = state.id;
            this.parentId = state.parentId;
            this.posx = state.posx;
            this.lane = state.lane;
            this.groupId = state.groupId;

            ApplyToComponents(SetState, state);
        }

        /// <summary>
        /// Builds a fresh message on each call. The five base fields are written first, mirroring
        /// SetState, and then each component fills in its own part.
        /// </summary>
        public Messages.GameObjectState GetState()
        {
            Messages.GameObjectState state = new Messages.GameObjectState();
            state.id = this.gameObjectId;
            state.parentId = this.parentId;
            state.posx = this.posx;
            state.lane = this.lane;
            state.groupId = this.groupId;
            ApplyToComponents(GetState, state);

            return state;
        }

        public override string ToString()
        {
            return "GameObject " + this.type;
        }

        #endregion
        /// <summary>
        /// Wraps a type name and target in a new ViewEventArgs; every other field keeps its default
        /// value, so parameters stays null.
        /// </summary>
        public void DispatchEvent(string type, GameObject target)
        {
            if (OnEvent != null)
                OnEvent(this, new ViewEventArgs() { type = type, target = target });
        }

        internal void DispatchEvent(ViewEventArgs args)
        {
            if (OnEvent != null)
                OnEvent(this, args);
        }

        //
        // utilities
        //

        public float health
        {
            // Returns 0 for objects without a LivingComponent, so such objects compare as having
            // no health.
            get
            {
                return this.LivingComponent != null ? this.LivingComponent.health : 0;
            }
        }

        public float stunCooldown
        {
            get
            {
                return this.LivingComponent != null ? this.LivingComponent.stunCooldown : 0;
            }
        }

        public UnitType unitType
        {
            get
            {
                // Undefined is what objects without a LivingComponent report.
                return this.LivingComponent != null ? this.LivingComponent.unitType : UnitType.Undefined;
            }
        }

        /// <summary>
        /// Returns false only when evasion is checked and LivingComponent reports the modifiers
        /// evaded; in that case neither stats nor summoner receives them. Otherwise each present
        /// component gets the same mods with powerId, and true is returned even if neither
        /// component exists.
        /// </summary>
        public bool AddModifiers(IEnumerable<Messages.StatModifier> mods, string powerId = "", bool ignoreEvasion = false)
        {
            // check for evasion components
            if (!ignoreEvasion && this.LivingComponent != null && this.LivingComponent.EvadeModifiers(mods))
            {
                return false;
            }
            else
            {
                if (this.StatsComponent != null)
                    this.StatsComponent.AddModifiers(mods, powerId);
                if (this.SummonerComponent != null)
                    this.SummonerComponent.AddModifiers(mods, powerId);
            }

            return true;
        }

        /// <summary>
        /// Discards the fakeInterrupt flag; the idle view event is still dispatched for a fake
        /// interrupt.
        /// </summary>
        internal bool Interrupt()
        {
            bool tmp;
            return Interrupt(out tmp);
        }

        internal bool Interrupt(out bool fakeInterrupt)
        {
            bool interrupted = false;

            fakeInterrupt = false;

            // Attack component may create several attacks for rate attacks - remove theme first!
            interrupted = interrupted || this.simulation.RemoveFractionedAttacks(this);

            // Each result is stored in a local before it is combined with ||, so every component's
            // Interrupt runs even when an earlier step has already reported an interruption.
            bool attackInterrupt = this.AttackComponent != null ? this.AttackComponent.Interrupt() : false;

            // PowerupComponent may set fakeInterrupt through the ref parameter. A fake interrupt
            // on its own does not make this method return true, but it does trigger the idle event
            // below.
            bool powerInterrupt = this.PowerupComponent != null ? this.PowerupComponent.Interrupt(ref fakeInterrupt) : false;

            interrupted = interrupted || attackInterrupt;
            interrupted = interrupted || powerInterrupt;

            bool projectileInterrupt = this.ProjectileComponent != null ? this.ProjectileComponent.Interrupt() : false;

            interrupted = interrupted || projectileInterrupt;

            // Stats are interrupted whenever they are present, but their outcome does not count
            // toward the return value.
            if (this.StatsComponent != null)
                this.StatsComponent.Interrupt();

            if (interrupted || fakeInterrupt)
            {
                // powerType names the current powerup only when the powerup itself was
                // interrupted. The parameters record which kinds occurred: an attack interrupt
                // with no powerup yields only interrupt=1, while a powerup interrupt also adds its
                // depth.
                ViewEventArgs args = new ViewEventArgs { type = ViewEventArgs.VIEW_ATTACK_IDLE, powerType = powerInterrupt ? this.PowerupComponent.CurrentPowerup : PowerType.None, parameters = new Dictionary<string, float>() };
                if (interrupted)
                    args.parameters.Add("interrupt", 1);
                if (fakeInterrupt)
                    args.parameters.Add("fakeInterrupt", 1);
                if (powerInterrupt)
                    args.parameters.Add("depth", this.PowerupComponent.Depth);
                DispatchEvent(args);
            }

            return interrupted;
        }

        /// <summary>
        /// Resets ids to the same defaults as the field initializers (id 0, parent and group -1),
        /// type and team to None, and position and lane to zero. It also nulls the component
        /// references assigned here, so ApplyToComponents skips them afterwards.
        /// </summary>
        internal void Clear()
        {
            this.gameObjectId = 0;
            this.parentId = -1;
            groupId = -1;
            this.type = GameObjectType.None;
            this.team = PlayerTeam.None;

            this.posx = 0;
            this.lane = 0;


            this.AttackComponent = null;
            this.AutomaticComponent = null;
            this.LivingComponent = null;
            this.ManaComponent = null;
            this.MinionSpawnerComponent = null;
            this.MoveComponent = null;
            this.PowerupComponent = null;
            this.ProjectileComponent = null;
            this.ScoreComponent = null;
            this.ShieldComponent = null;
            this.StatsComponent = null;
            this.SummonerComponent = null;
            this.TierComponent = null;
        }
    }
}
