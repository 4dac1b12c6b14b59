/*
 * Owns every live Projectile and steps all of them each frame. Finished projectiles move into a
 * dead pool, where CreateNew can revive an object with the same id. GetState snapshots each live
 * projectile's id, deployer and position. SetState rebuilds the live list from such a snapshot,
 * keeping matching local objects and killing the rest. When a projectile leaves the live list
 * through Update or SetState, its thrower's ProjectileComponent is told through OnProjectileDeath.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    using Messages;
    using InGame.Utils;

    public class ProjectileManager
    {
        Simulation simulation;
        bool updating;
        /// <summary>
        /// projectiles holds the live set, deadPool holds retired instances kept for reuse by id,
        /// and stateHold is scratch space used only inside SetState.
        /// </summary>
        List<Projectile> projectiles = new List<Projectile>();
        List<Projectile> deadPool = new List<Projectile>();
        List<Projectile> stateHold = new List<Projectile>();

        public ProjectileManager(Simulation simulation)
        {
            this.simulation = simulation;
        }

        /// <summary>
        /// Afterwards the live set is exactly those local projectiles whose id appears in s. Ids in
        /// s with no local match are ignored rather than created.
        /// </summary>
        public void SetState(ProjectileManagerState s)
        {
            stateHold.Clear();
            stateHold.AddRange(projectiles); // Save everything as a backup
            projectiles.Clear(); // Clear the actual projectiles

            foreach(ProjectileState p in s.projectiles)
            {
                // Reverse makes FirstOrDefault pick the most recently added projectile with that
                // id. Removing it from stateHold lets a repeated id in s match the next older one.
                Projectile projectileObj = stateHold.Reverse<Projectile>().FirstOrDefault(o => o.config.id == p.id);
                if (projectileObj != null)
                {
                    projectileObj.gameObject = simulation.GetObjectById(p.deployerId);
                    projectileObj.posx = p.posx;
                    // A projectile flagged for destruction locally is revived if the snapshot
                    // still lists it. Its config, including speed and target, is kept as is.
                    projectileObj.shouldDestroy = false;

                    projectiles.Add(projectileObj);
                    stateHold.Remove(projectileObj);
                }
            }
            // Whatever was not in the server state, we destroy
            foreach (Projectile p in stateHold)
            {
                // KillProjectile moves each leftover to deadPool and notifies its thrower.
                KillProjectile(p);
            }
        }

        public ProjectileManagerState GetState()
        {
            var result = new ProjectileManagerState();
            foreach (var p in projectiles)
            {
                var ps = new ProjectileState();
                // -1 stands for no deployer. SetState resolves deployerId back through
                // GetObjectById.
                ps.deployerId = p.gameObject != null ? p.gameObject.gameObjectId : -1;
                ps.id = p.config.id;
                ps.posx = p.posx;
                result.projectiles.Add(ps);
            }

            return result;
        }

        /// <summary>
        /// Only logs an error. It does not stop a change to the list while Update is iterating it.
        /// </summary>
        void CheckUpdating(string fn) {
            if (updating) {
                Logger.LogError("ProjectileManager."+fn+" while updating projectiles. An updated collection exception might happen!");
            }
        }

        internal Projectile GetProjectile(int id)
        {
            return projectiles.Find(o => o.config.id == id);
        }

        internal IEnumerable<Projectile> GetProjectiles(GameObject thrower) {
            return projectiles.Where(o => o.gameObject == thrower);
        }

        /// <summary>
        /// Looks up a matching id in the dead pool first, then in the live list. A reused
        /// projectile gets the new config assigned directly and keeps its earlier gameObject. The
        /// constructor's parameter copy and speed-sign adjustment run only for newly created
        /// instances.
        /// </summary>
        internal Projectile CreateNew(ProjectileConfig projectileConfig, GameObject gameObject)
        {
            Projectile projectile = deadPool.Find(o => o.config.id == projectileConfig.id);
            if (projectile == null)
            {
                projectile = projectiles.Find(o => o.config.id == projectileConfig.id);
            }

            if (projectile != null)
            {
                // A reused live one is already in projectiles, so it is added only once.
                if (!projectiles.Contains(projectile))
                {
                    projectiles.Add(projectile);
                }
                deadPool.Remove(projectile);
                projectile.config = projectileConfig;
                projectile.posx = projectileConfig.startPos;
                projectile.shouldDestroy = false;
            }
            else
            {
                projectile = new Projectile(projectileConfig, gameObject, simulation);
                projectiles.Add(projectile);
            }
            return projectile;
        }

        /// <summary>
        /// Works in two passes: the first updates and collects finished projectiles, and the second
        /// removes them, so the list is never modified inside the foreach. A projectile already
        /// flagged, for example by AbortProjectile, is not updated but is still retired here.
        /// </summary>
        public void Update(float deltaTime)
        {
            var toDie = new List<Projectile>();
            updating = true;
            foreach (var projectile in projectiles)
            {
                if (!projectile.shouldDestroy)
                {
                    projectile.Update(deltaTime);
                }
                if (projectile.shouldDestroy)
                {
                    if (projectile.gameObject != null && projectile.gameObject.ProjectileComponent != null)
                    {
                        // The thrower is notified before the projectile leaves the live list.
                        projectile.gameObject.ProjectileComponent.OnProjectileDeath(projectile); // make sure the thrower knows that the projectile died
                    }

                    toDie.Add(projectile);
                }
            }
            updating = false;
            foreach (var p in toDie)
            {
                // The Contains check keeps the dead pool free of duplicates when a projectile is
                // retired more than once.
                if (!deadPool.Contains(p))
                {
                    deadPool.Add(p);
                }
                projectiles.Remove(p);
            }
        }

        internal void AbortProjectile(Projectile p)
        {
            if (p != null)
            {
                // Only flags the projectile. Removal and the thrower notification happen on the
                // next Update.
                p.shouldDestroy = true;

                if(p.gameObject != null)
                    p.gameObject.DispatchEvent(ViewEventArgs.VIEW_PROJECTILE_ABORTED, p.gameObject);
            }
        }

        internal void AbortProjectile(int id)
        {
            AbortProjectile(GetProjectile(id));
        }

        void KillProjectile(int id)
        {
            KillProjectile(GetProjectile(id));
        }

        /// <summary>
        /// Unlike AbortProjectile, this removes the projectile from the live list at once.
        /// </summary>
        void KillProjectile(Projectile projectile)
        {
            if (projectile != null)
            {

                if (!deadPool.Contains(projectile))
                {
                    deadPool.Add(projectile);
                }
                projectiles.Remove(projectile);

                // if the gameObject still exists and is a projectile, make the logic aware that it should perhaps turn back to idle
                if (projectile.gameObject != null && projectile.gameObject.ProjectileComponent != null)
                {
                    projectile.gameObject.ProjectileComponent.OnProjectileDeath(projectile);
                }
            }
        }
    }
}
