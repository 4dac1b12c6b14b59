/*
 * Launches projectiles for its owner through the simulation's ProjectileManager and tracks the one
 * projectile the owner rides, if any. A ride starts in Attack when the config has ride set and the
 * shot is the last one. It ends in OnProjectileDeath, which tells the MoveComponent and the
 * PowerupComponent and sends OnViewRideEnd. Interrupt aborts the ridden projectile.
 */
using System;
using InGame;
using System.Collections.Generic;
using InGame.Utils;

namespace Common
{
    public class ProjectileComponent : Component
    {
        private GameObject gameObject;
        private Simulation simulation;

        public ProjectileComponent(GameObject gameObject, Simulation simulation)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
        }

        /// <summary>
        /// Config id of the ridden projectile, or null when the owner is not riding.
        /// </summary>
        internal int? RidingProjectileId { get; private set; }

        public override void Update(float deltaTime)
        {
        }

        public override void SetState(Messages.GameObjectState state)
        {
            var projectileState = state.projectileState;
            RidingProjectileId = (projectileState.hasRidingProjectile ? projectileState.ridingProjectileId : (int?)null);
        }

        public override void GetState(Messages.GameObjectState s)
        {
            s.projectileState = new Messages.ProjectileComponentState ();
            s.projectileState.hasRidingProjectile = RidingProjectileId.HasValue;
            // 0 is written when the owner is not riding; hasRidingProjectile tells that apart from
            // a real id of 0.
            s.projectileState.ridingProjectileId = RidingProjectileId.HasValue ? RidingProjectileId.Value : 0; 
        }

        private void DispatchViewProjectileEvent(int targetLane, float targetPos, PowerType powerType, ProjectileConfig c, int depth, bool last, GameObject enemy)
        {
            var par = new Dictionary<string, float>() {
                { "speed", c.parameters.speed },
                { "depth", depth },
                { "ride" , (c.parameters.ride && last) ? 1 : 0 },
                { "chain" , c.parameters.chain ? 1 : 0 },
                { "last" , (last ? 1 : 0) }
            };
            var part = new ViewEventArgs()
            {
                type = "OnViewProjectile",
                target = enemy,
                position = targetPos,
                lane = targetLane,
                parameters = par,
                powerType = powerType
            };
            gameObject.DispatchEvent (part);
        }


        private void Ride(Projectile projectile)
        {
            RidingProjectileId = projectile.config.id;
            var move = gameObject.MoveComponent;
            if (move != null)
            {
                move.StartRiding();
            }
        }

        /// <summary>
        /// The shared config is copied before it is edited, so each launch keeps its own settings.
        /// </summary>
        private void Attack(GameObject target, int id, int targetLane, float targetPos, PowerType powerType, ProjectileConfig projectileConfig, int depth, bool last, bool reach)
        {
            var c = projectileConfig.Copy();
            c.startPos = gameObject.posx;
            c.team = gameObject.team;
            c.target = target;
            c.id = id;
            c.powerType = powerType;
            // reach is the unit's radius only for riding shots at an enemy; shots at a position
            // pass reach false and get 0.
            c.reach = (c.parameters.ride && reach) ? gameObject.Stats.radius : 0;
            // Targets are kept 3 units short of either lane end: with laneLength 40 the limit is
            // 17, so a targetPos of -20 becomes -17.
            var maxDistance = simulation.globals.laneLength / 2 - 3.0f;
            if (Math.Abs(targetPos) >= maxDistance)
            {
                targetPos = maxDistance * Math.Sign(targetPos);
            }
            c.targetPos = targetPos;
            c.targetLane = targetLane;
            // Only the last projectile of a volley keeps ride, so only that one can start a ride.
            c.parameters.ride &= last;
            var p = simulation.ProjectileManager.CreateNew(c, gameObject);
            if (c.parameters.ride)
            {
                Ride(p);
            }
            DispatchViewProjectileEvent(targetLane, targetPos, powerType, c, depth, last, target);
        }

        public void Attack(int targetLane, float targetPos, PowerType powerType, ProjectileConfig projectileConfig, int depth = 0, bool last = true)
        {
            // The id is hashed from the owner, the current frame, the target position and the
            // lane, so two identical shots in one frame get the same id.
            Attack(
                null, 
                Utils.Hash(gameObject.gameObjectId.GetHashCode(), simulation.GetFrame().GetHashCode(), targetPos.GetHashCode(), targetLane.GetHashCode()), 
                targetLane, targetPos, powerType, projectileConfig, depth, last, false);
        }

        public void Attack(GameObject enemy, PowerType powerType, ProjectileConfig projectileConfig, int depth = 0, bool last = true)
        {
            // Aims at the enemy's current lane and position; the id is hashed from the owner, the
            // frame and the enemy id.
            Attack(
                enemy, 
                Utils.Hash(gameObject.gameObjectId.GetHashCode(), simulation.GetFrame().GetHashCode(), enemy.gameObjectId.GetHashCode()), 
                enemy.lane, enemy.posx, powerType, projectileConfig, depth, last, true);
        }

        /// <summary>
        /// Acts only on the ridden projectile. The id is cleared before the MoveComponent and the
        /// PowerupComponent are told, so both see the ride as over.
        /// </summary>
        internal void OnProjectileDeath(Projectile projectile)
        {

            if (RidingProjectileId.HasValue && projectile.config.id == RidingProjectileId.Value)
            {
                RidingProjectileId = null;
                var move = gameObject.MoveComponent;
                if (move != null)
                {
                    move.OnProjectileRiddenDeath();
                }

                var powerup = gameObject.PowerupComponent;
                if (powerup != null)
                {
                    powerup.OnProjectileRiddenDeath();
                }

                gameObject.DispatchEvent("OnViewRideEnd", gameObject);
            }
        }

        /// <summary>
        /// Returns true if a projectile was being ridden; RidingProjectileId itself is cleared only
        /// by OnProjectileDeath.
        /// </summary>
        internal bool Interrupt()
        {
            if(RidingProjectileId.HasValue)
            {
                simulation.ProjectileManager.AbortProjectile(RidingProjectileId.Value);
                return true;
            }
            return false;
        }
    }
}
