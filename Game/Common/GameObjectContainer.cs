using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Holds every live object of a match plus the pending fractioned attacks and traps, and
    /// advances them all once per Update. Objects are kept sorted by gameObjectId so iteration
    /// order is the same on every run.
    /// </summary>
    public class GameObjectContainer
    {
        //List of Objects in the scene
        private List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Pending hits of multi-hit attacks. RunFractionedAttacks rebuilds this list each tick, so
        /// code that queues a new hit during a tick appends it at the end.
        /// </summary>
        protected List<FractionedAttack> fractionedAttacks = new List<FractionedAttack>();

        //List of object to remove after respecting iteration
        private List<GameObject> toRemove = new List<GameObject>();

        // List of objects currently removed from the main list, can be restored at any time
        private List<GameObject> pool = new List<GameObject>();

        protected ProjectileManager projectileManager;

        protected WaveManager waveManager;

        public GameObjectContainer()
        {
        }

        /// <summary>
        /// One queued hit of a fractioned attack: the context to apply and the seconds left before
        /// it lands.
        /// </summary>
        protected class FractionedAttack
        {
            internal AttackContext attack;
            internal float coolDown;

            internal FractionedAttack(AttackContext attack, float coolDown)
            {
                this.attack = attack;
                this.coolDown = coolDown;
            }

            /// <summary>
            /// Restores a saved hit. Attacker and enemy are looked up by id, so the objects must
            /// already be in the simulation before this runs, or they come back null.
            /// </summary>
            public FractionedAttack(Messages.FractionedAttackState state, Simulation world)
            {
                this.attack = new AttackContext(state.attackContext, world);
                this.coolDown = state.cooldown;
            }

            internal Messages.FractionedAttackState GetState()
            {
                Messages.FractionedAttackState state = new Messages.FractionedAttackState();

                state.cooldown = this.coolDown;
                state.attackContext = this.attack.GetState();

                return state;
            }
        }

        /// <summary>
        /// Drops queued hits whose attacker or target is gone or dead. The loop runs backwards so
        /// RemoveAt does not shift entries still to be visited. An id of -1 in the log means that
        /// side was null.
        /// </summary>
        private void CheckFractionedAttacks()
        {
            for (int i = fractionedAttacks.Count; i > 0; i--)
            {
                FractionedAttack attack = fractionedAttacks[i - 1];
                GameObject attacker = attack.attack.attacker;
                GameObject attacked = attack.attack.enemy;

                if (attacker == null || attacker.health <= 0f || attacked == null || attacked.health <= 0f)
                {
                    Logger.LogInfo(string.Format("Removing fractioned attack: Minion {0} -> Minion {1} (Round number {2}) because someone died",
                        (attack.attack.attacker != null ? (int?)attack.attack.attacker.gameObjectId : null) ?? -1,
                        (attack.attack.enemy != null ? (int?)attack.attack.enemy.gameObjectId : null) ?? -1,
                        attack.attack.currentRound), Logger.Level.Medium);
                    fractionedAttacks.RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// Moves every entry out of the list before processing, so AttackUnit can queue the next
        /// hit into fractionedAttacks while this loop walks the copy. Entries not yet due are put
        /// back in their old order.
        /// </summary>
        private void RunFractionedAttacks(float delta)
        {
            try
            {
                List<FractionedAttack> fractionedAttacksCopy = new List<FractionedAttack>();
                fractionedAttacksCopy.AddRange(fractionedAttacks);
                fractionedAttacks.Clear();

                foreach (FractionedAttack attack in fractionedAttacksCopy)
                {
                    attack.coolDown -= delta;

                    if (attack.coolDown <= 0)
                    {
                        // Overshoot of this tick, zero or negative. For example, a cooldown of
                        // 0.05 with a delta of 0.1 leaves -0.05.
                        float value = attack.coolDown;
                        GameObject enemy = attack.attack.enemy;

                        // The enemy's life is read before the hit so the damage event can report
                        // the values from before the attack.
                        GameUtils.GetCurrentLife(enemy, out var health, out var maxHealth);
    
                        // A true result is taken to mean that AttackUnit appended the follow-up
                        // hit. Last() relies on that entry being the newest one in the list.
                        if (GameUtils.AttackUnit(attack.attack, false))
                        {
                            // next hit has already been done, queued, change the value of the cooldown to make it keep going
                            fractionedAttacks.Last().coolDown += value;
                        }

                        GameUtils.SendDamageEvent(attack.attack.simulation, attack.attack.attacker, enemy, health, maxHealth);

                        // Add an event for the view
                        if (attack.attack.attacker != null)
                        {
                            ViewEventArgs viewEvent = new ViewEventArgs()
                            {
                                type = "OnViewAttack",
                                target = enemy,
                                position = enemy.posx,
                                lane = enemy.lane,
                                parameters = new Dictionary<string, float>() { { "round", attack.attack.currentRound } }
                            };
                            attack.attack.attacker.DispatchEvent(viewEvent);
                        }
                    }
                    else
                    {
                        fractionedAttacks.Add(attack);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception drops every queued hit that was not yet put back, because the list
                // was cleared before the loop.
                Logger.LogError(String.Format("On RunFractionedAttacks :\n{0}", e.ToString()));
            }
        }

        internal void AddFractionedAttack(AttackContext attack, float coolDown)
        {
            fractionedAttacks.Add(new FractionedAttack(attack, coolDown));
        }

        /// <summary>
        /// Cancels every pending hit launched by this object. Returns true if at least one was
        /// removed.
        /// </summary>
        internal bool RemoveFractionedAttacks(GameObject gameObject)
        {
            return fractionedAttacks.RemoveAll(a => a.attack.attacker == gameObject) > 0;
        }

        /// <summary>
        /// Attack that fires at a fixed spot up to hits_left times, once every hit_cooldown
        /// seconds. Its state is saved and restored through TrapState.
        /// </summary>
        public class Trap
        {
            public Simulation simulation;
            public GameObject attacker;
            public Messages.HitParams hitParams;
            public Messages.Influence influence;
            public List<string> statModifiers;

            public int hits_left;
            internal float hit_cooldown;
            internal float cooldown;

            public string powerId;
            public PowerType powerType;

            public PlayerTeam team;
            public float posx;
            public int lane;
            public int depth;

            public float attackerSpeed;

            public Trap() {}

            public Trap(Messages.TrapState state, Simulation simulation)
            {
                this.simulation = simulation;
                // A negative id means the trap had no attacker. The attacker must be loaded first
                // for the lookup to find it.
                this.attacker = state.attackerId >= 0 ? simulation.GetObjectById(state.attackerId) : null;
                this.attackerSpeed = state.attackerSpeed;
                this.hitParams = state.hitParams;
                this.influence = state.influence;
                this.statModifiers = state.statModifiers;
                this.hits_left = state.hits_left;
                this.hit_cooldown = state.hit_cooldown;
                this.cooldown = state.cooldown;
                this.powerId = state.powerId;
                this.powerType = state.powerType;
                this.team = state.team;
                this.posx = state.posx;
                this.lane = state.lane;
                this.depth = state.depth;
            }

            public Messages.TrapState GetState()
            {
                Messages.TrapState state = new Messages.TrapState();

                state.attackerId = attacker != null ? attacker.gameObjectId : -1;
                state.hitParams = this.hitParams;
                state.influence = this.influence;
                state.statModifiers = this.statModifiers;
                state.hits_left = this.hits_left;
                state.hit_cooldown = this.hit_cooldown;
                state.cooldown = this.cooldown;
                state.powerId = this.powerId;
                state.powerType = this.powerType;
                state.team = this.team;
                state.posx = this.posx;
                state.lane = this.lane;
                state.attackerSpeed = this.attackerSpeed;
                state.depth = this.depth;

                return state;
            }
        }

        protected List<Trap> traps = new List<Trap>();

        /// <summary>
        /// With launchNow, the first hit fires at once and uses up one of hits_left. Either way the
        /// timer starts a full hit_cooldown. A trap added with hits_left of zero or less is still
        /// stored, and it fires once when its timer runs out.
        /// </summary>
        public void SetTrap(Trap trap, bool launchNow = false)
        {
            if (launchNow && trap.hits_left > 0)
            {
                var affected = InfluenceHelper.Affected(trap.simulation, trap.attacker, trap.team, trap.posx, trap.lane, trap.attackerSpeed, trap.influence, null, null);
                GameUtils.DeployAttack(new AttackDeployContext(trap), affected, trap.depth, true);
                trap.hits_left--;

                if (trap.hits_left <= 0)
                    return;
            }

            trap.cooldown = trap.hit_cooldown;
            traps.Add(trap);
        }

        private void RunTraps(float delta)
        {
            // The loop runs backwards so RemoveAt on a spent trap does not skip the next one.
            for (int i = traps.Count; i > 0; i--)
            {
                Trap trap = traps[i - 1];

                trap.cooldown -= delta;

                if (trap.cooldown <= 0f)
                {
                    trap.hits_left--;
                    float value = trap.cooldown;

                    var affected = InfluenceHelper.Affected(trap.simulation, trap.attacker, trap.team, trap.posx, trap.lane, trap.attackerSpeed, trap.influence, null, null);
                    GameUtils.DeployAttack(new AttackDeployContext(trap), affected, trap.depth, true);

                    if (trap.hits_left <= 0)
                        traps.RemoveAt(i - 1);
                    else
                        trap.cooldown = value + trap.hit_cooldown;
                }
            }
        }

        /// <summary>
        /// Queued hits and traps run before projectiles, waves and objects. Removals queued during
        /// the tick are applied only after every object has updated, so no object is taken out of
        /// the list while it is being iterated.
        /// </summary>
        protected void Update(float deltaTime)
        {
            RunFractionedAttacks(deltaTime);
            RunTraps(deltaTime);

            if (projectileManager != null)
            {
                projectileManager.Update(deltaTime);
            }

            if (waveManager != null)
            {
                this.waveManager.Update(deltaTime);
            }

            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].Update(deltaTime);
            }

            CheckFractionedAttacks();
            FlushRemoveList();
        }

        /// <summary>
        /// Add specified GameObject and keep the objects sorted by id
        /// </summary>
        /// <param name="o">GameObject to add</param>
        public void Add(GameObject o)
        {
            // A null argument is ignored. The list is sorted again after every add, so ids stay in
            // ascending order.
            if (o != null)
            {
                objects.Add(o);
                o.OnAdded();
                objects.Sort(new ObjectIdSort());
            }
        }

        /// <summary>
        /// Remove specified GameObject
        /// </summary>
        /// <param name="o">GameObject to remove from objects, after update</param>
        public void Remove(GameObject o)
        {
            // Setting health to 0 makes CheckFractionedAttacks drop hits involving this object in
            // the same tick. The object stays in the list until FlushRemoveList runs.
            if (o.LivingComponent != null)
                o.LivingComponent.health = 0; // = kill

            toRemove.Add(o);

            // Remove object from pool
            GameObject r = pool.Find(x => x.gameObjectId == o.gameObjectId);

            if (r != null)
            {
                pool.Remove(r);
            }

            // Add the element of the removed list into pool
            pool.Add(o);
        }

        /// <summary>
        /// Effectively remove objects marked as removed
        /// </summary>
        public void FlushRemoveList()
        {
            foreach (GameObject o in toRemove)
            {
                Logger.Log(string.Format("Minion {0} removed from objects", o.gameObjectId, o.GetHashCode()), Logger.Level.Medium);
                this.objects.Remove(o);
            }
            toRemove.Clear();
        }

        /// <summary>
        /// Return a list of removed GameObject
        /// </summary>
        /// <returns>A List of GameObject removed</returns>
        public List<GameObject> GetPool()
        {
            return this.pool;
        }
        
        /// <summary>
        /// Return the GameObject at the specified index
        /// </summary>
        /// <returns>GameObject at index</returns>
        /// <param name="index">The index.</param>
        public GameObject GetObjectAt(int index)
        {
            return objects[index];
        }

        /// <summary>
        /// Find in the GameObjects first GameObjectId equal to specified Id
        /// </summary>
        /// <returns>The object by identifier or null if not found</returns>
        /// <param name="id">Current instance id</param>
        public GameObject GetObjectById(int id)
        {
            return objects.Find(o => o.gameObjectId == id);
        }

        /// <summary>
        /// Find in the GameObjects first GameObjectId equal to specified Id, in the specified list
        /// </summary>
        /// <returns>All specified gameobjects by identifiers</returns>
        /// <param name="ids">List of gameobject ids.</param>
        public IEnumerable<GameObject> GetObjectByIds(IEnumerable<int> ids)
        {
            return objects.Join(ids, o => o.gameObjectId, id => id, (o, id) => o);
        }

        /// <summary>
        /// Count object in GameObjects
        /// </summary>
        /// <returns>Current number of Gameobject</returns>
        public int Count()
        {
            return objects.Count();
        }

        /// <summary>
        /// Gets the objects contained in the World and belonging to a team.
        /// </summary>
        /// <returns>The objects of team.</returns>
        /// <param name="team">Team.</param>
        public IEnumerable<GameObject> GetObjectsOfTeam(PlayerTeam team)
        {
            return objects.Where(o => o.team == team);
        }

        /// <summary>
        /// Gets the objects contained in the World and not belonging to a team.
        /// </summary>
        /// <returns>The objects of the other teams.</returns>
        /// <param name="team">Team.</param>
        public IEnumerable<GameObject> GetObjectsOfDifferentTeam(PlayerTeam team)
        {
            return objects.Where(o => o.team != team);
        }

        /// <summary>
        /// Gets the objects contained in the World and with the specified type.
        /// </summary>
        /// <returns>The objects of type.</returns>
        /// <param name="type">Type.</param>
        public IEnumerable<GameObject> GetObjectsByType(GameObjectType type)
        {
            return objects.Where(o => (o.type & type) != 0);
        }

        /// <summary>
        /// Gets the objects with type and team
        /// </summary>
        /// <returns>The objects by type and team.</returns>
        /// <param name="type">Type.</param>
        /// <param name="team">Team.</param>
        public IEnumerable<GameObject> GetObjectsByType(GameObjectType type, PlayerTeam team)
        {
            return objects.Where(o => o.team == team && (o.type & type) != 0);
        }

        /// <summary>
        /// Gets all the objects in the GameObjectContainer.
        /// </summary>
        /// <returns>All the objects.</returns>
        public IEnumerable<GameObject> GetObjects()
        {
            return this.objects;
        }

        internal ProjectileManager ProjectileManager
        {
            get
            {
                return this.projectileManager;
            }
        }

        internal WaveManager WaveManager
        {
            get
            {
                return this.waveManager;
            }
        }
    }
}
