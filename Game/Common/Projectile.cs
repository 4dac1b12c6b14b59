/*
 * Runs projectiles that fly along a lane's x axis toward a fixed point or toward a live target
 * object. ProjectileConfig holds the launch data: start and target positions, an optional target
 * GameObject, the lane, the reach, and the hit and influence settings. Each Update moves the
 * projectile either by constant velocity or, when follow is set, clamped so it cannot pass the
 * impact point. It then checks whether the impact point lies between the old and new positions. On
 * impact it collects the affected objects and deploys the attack. It sets shouldDestroy on impact,
 * on abort or past the lane end, and ProjectileManager reads that flag to retire it.
 */
using System;
using System.Collections.Generic

;
using System.Linq;
using Messages;
using UnityEngine;

namespace Common
{
    using InGame.Utils;

    public struct ProjectileConfig
    {
        public int id;
        public string powerId;
        public ProjectileParams parameters;
        public HitParams hitParams;
        public float startPos;
        public float targetPos;
        public bool shoveToTarget;
        public float shoveTarget;
        public int targetLane;
        public GameObject target;
        public bool waitForShove;
        public PlayerTeam team;
        public float reach;
        public PowerType powerType;
        public List<string> statModifiers;
        public Influence influence;

        /// <summary>
        /// A live target object takes precedence over the fixed targetPos, so a projectile with a
        /// target chases wherever that object stands now.
        /// </summary>
        public float ImpactPosition
        {
            get
            {
                return target != null ? target.posx : targetPos;
            }
        }

        public int ImpactLane
        {
            get
            {
                return target != null ? target.lane : targetLane;
            }
        }

        /// <summary>
        /// parameters, hitParams and statModifiers are copied through their Copy methods, while
        /// target is assigned as is, so the copy refers to the same GameObject.
        /// </summary>
        public ProjectileConfig Copy() {
            return new ProjectileConfig() {
                    id = id,
                    powerId = powerId,
                    parameters = parameters.Copy(),
                    hitParams = hitParams.Copy(),
                    startPos = startPos,
                    team = team,
                    targetPos = targetPos,
                    shoveToTarget = shoveToTarget,
                    shoveTarget = shoveTarget,
                    waitForShove = waitForShove,
                    targetLane = targetLane,
                    target = target,
                    powerType = powerType,
                    statModifiers = statModifiers.Copy(),
                    influence = influence,
                    reach = reach,
            };
        }
    }

    class Projectile
    {
        public ProjectileConfig config;
        internal GameObject gameObject;
        Simulation simulation;

        public float posx;
        public bool shouldDestroy;

        /// <summary>
        /// parameters is copied before its speed sign may be flipped, so the flip stays inside this
        /// projectile. Direction comes from startPos versus targetPos: startPos 5 and targetPos -3
        /// give sign -1, so a speed of 4 becomes -4. Equal positions give sign 0 and leave speed
        /// positive.
        /// </summary>
        public Projectile(ProjectileConfig config, GameObject unit, Simulation simulation) {
            this.config = config;
            this.config.parameters = this.config.parameters.Copy();
            posx = config.startPos;
            if (Math.Sign(config.targetPos - posx) < 0) { //if the projectile should go back its a negative speed
                this.config.parameters.speed *= -1;
            }
            gameObject = unit;
            this.simulation = simulation;
        }

        public void Update(float deltaTime) {

            // if waiting for shove and the target is dead, abort
            if (config.waitForShove && (config.target == null || config.target.health <= 0)
                || config.parameters.ride && config.target != null && config.target.PowerupComponent != null && config.target.PowerupComponent.IsRiding )
            {
                // Besides the shove case, the second clause aborts a ride projectile whose
                // target's powerup component reports IsRiding.
                shouldDestroy = true;
                if (gameObject != null)
                {
                    gameObject.PowerupComponent.OnShoveFinished(); // mark the shove as done (otherwise the powerup component will be stuck and never deploy)
                    gameObject.DispatchEvent(ViewEventArgs.VIEW_PROJECTILE_ABORTED, gameObject);
                }
                return;
            }

            float nextPos = 0;
            // The impact point and lane are read once per frame, so a moving target is chased to
            // its current spot.
            var finalPositionX = config.ImpactPosition;
            var finalLane = config.ImpactLane;

            if (config.parameters.follow)
            {
                // MoveTowards stops at the impact point: posx 0, target 1, speed 5 and deltaTime
                // 0.5 give 1, not 2.5.
                nextPos = MoveTowards(posx, finalPositionX, config.parameters.speed*deltaTime);
            }
            else
            {
                // Without follow the step can overshoot the target, and CalculateImpact pulls
                // nextPos back when that happens.
                nextPos = posx + config.parameters.speed*deltaTime;
            }
            
            // CalculateImpact may rewrite nextPos, which is why posx is assigned only after it
            // returns.
            bool impacted = CalculateImpact(simulation, ref nextPos, finalPositionX, finalLane, deltaTime);
            posx = nextPos;
            // A ride projectile drags its deploying unit along to the same x.
            if (config.parameters.ride && gameObject != null)
            {
                gameObject.posx = posx;
            }

            if (impacted)
            {
                // Impact runs with the possibly clamped posx, so the attack lands reach short of
                // the target.
                Impact();
                shouldDestroy = true;
            }
            else if (Math.Abs(posx) > simulation.globals.laneLength/2)
            {
                // The lane is centred on 0, so |posx| beyond half its length means past either
                // end. This check is skipped on the frame of an impact.
                shouldDestroy = true;
                return; // it ends in the wall
            }
        }

        /// <summary>
        /// Reports an impact when targetPos lies between the current posx and nextPos extended by
        /// reach in the direction of travel. The lane passed in (the target's current lane when a
        /// target is set) must also equal config.targetLane, unless the position is in the common
        /// zone. Example: posx 0, nextPos 3, reach 1, sign +1 and targetPos 3.5 give a range of 0
        /// to 4, so it is a hit. Because 3.5 - 3 = 0.5 &lt; 1, nextPos becomes 2.5.
        /// </summary>
        bool CalculateImpact(Simulation simulation, ref float nextPos, float targetPos, int targetLane, float deltaTime)
        {
            int collisionOffset = 0;
            // With a speed of 0 the sign is 0, and reach then adds nothing to the tested range.
            int sign = Math.Sign(config.parameters.speed);

            var reach = config.reach;

            bool impacted =
                inRange(targetPos, posx, nextPos + reach * sign + collisionOffset)
                && (GameUtils.CommonZone(simulation.globals, targetPos) || targetLane == config.targetLane);

            if (impacted && sign * (targetPos - nextPos) < reach)
            {
                nextPos = targetPos - sign * reach;
            }

            return impacted;
        }

        void Impact()
        {
            // With no target object the lane falls back to config.targetLane.
            var affected = InfluenceHelper.Affected(simulation, gameObject, config.team, posx, config.target == null ? config.targetLane : config.target.lane, 
                config.parameters.speed, config.influence, config.target);

            // The deploy point is posx plus reach in the travel direction. After the clamp in
            // CalculateImpact, that point equals the target position.
            var context = new AttackDeployContext(simulation, gameObject, config, posx + Math.Sign(config.parameters.speed) * config.reach);

            GameUtils.DeployAttack(context, affected);
        }

        bool inRange(float value, float bottom, float top)
        {
            // Inclusive at both ends and independent of argument order, so it works for either
            // travel direction.
            return value >= Math.Min(bottom, top) && value <= Math.Max(bottom, top);
        }

        private float MoveTowards(float from, float to, float speed)
        {
            // Only exact equality returns early. Otherwise the signed step is added, and a result
            // beyond to, on the side the step points, is replaced by to.
            if(to == from)
            {
                return from;
            }

            float sign = Math.Sign(speed);
            float target = from + speed;
            if (sign > 0)
            {
                if (target > to) target = to;
            }
            else
            {
                if (target < to) target = to;
            }

            return target;
        }

    }
}
