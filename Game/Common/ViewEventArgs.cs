/*
 * Carries one view notification from a GameObject to its OnEvent subscribers. It holds a type name
 * from the constants below plus an optional target, position, lane, power data and named float
 * parameters.
 */
using Messages;
using System;
using System.Collections.Generic;

namespace Common
{
    public class ViewEventArgs : EventArgs 
    {
        public const string VIEW_START = "OnViewStart";
        public const string VIEW_IDLE = "OnViewIdle";
        public const string VIEW_WALK = "OnViewWalk";
        public const string VIEW_CHARGE = "OnViewCharge";
        public const string VIEW_ATTACK = "OnViewAttack";
        public const string VIEW_DAMAGED = "OnViewDamaged";
        public const string VIEW_DEPLOY = "OnViewDeploy";
        public const string VIEW_ATTACK_IDLE = "OnViewAttackIdle";
        public const string VIEW_TELEPORT = "OnViewTeleport";
        public const string VIEW_DESTROYED = "OnViewDestroyed";
        public const string VIEW_STUNNED_BEGIN = "OnViewStunnedBegin";
        public const string VIEW_STUNNED_END = "OnViewStunnedEnd";
        public const string VIEW_SHOVED_BEGIN = "OnViewShovedBegin";
        public const string VIEW_SHOVED_END = "OnViewShovedEnd";
        public const string VIEW_PROJECTILE = "OnViewProjectile";
        public const string VIEW_RIDE_END = "OnViewRideEnd";
        public const string VIEW_EVADE_BEGIN = "OnViewEvadeBegin";
        public const string VIEW_EVADE_END = "OnViewEvadeEnd";
        public const string VIEW_BONUS_ACTIVATE = "OnViewBonusActivate";

        /// <summary>
        /// These three are static fields rather than constants, so they can be reassigned at
        /// runtime and cannot serve as case labels in a switch.
        /// </summary>
        public static string VIEW_STAT_MODIFIER_END = "OnViewStatModifierEnd";
        public static string VIEW_SPAWNED_FROM = "OnViewSpawnedFrom";
        public static string VIEW_PROJECTILE_ABORTED = "OnViewProjectileAborted";

        public string type;

        public GameObject target;
        public float position;
        public int lane;
        public string powerId;
        public PowerType powerType;
        /// <summary>
        /// May be null; GameObject.Interrupt fills it with keys such as interrupt, fakeInterrupt
        /// and depth.
        /// </summary>
        public Dictionary<string, float> parameters;
    }
}
