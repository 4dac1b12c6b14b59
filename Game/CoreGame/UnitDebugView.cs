/*
 * Debug component that receives a unit's view events and keeps the unit's model and its current
 * target for inspection. OnViewStart stores the model, charge and attack events set the target,
 * and idle, walk and destroyed events clear it. When a mine is spawned, it draws a yellow line to
 * its spawner in the Scene view for one second. Start caches the NavMeshAgent and seeds both
 * previous positions from the current transform.
 */
using UnityEngine;
using Lanes;

namespace CoreGame
{
    public class UnitDebugView : MonoBehaviour, Common.ViewInterface
    {
        /// <summary>
        /// Unit the view last charged or attacked; null after an idle, walk or destroyed event.
        /// </summary>
        Common.GameObject target;

        /// <summary>
        /// Cached in Start; null when the object has no NavMeshAgent.
        /// </summary>
        UnityEngine.NavMeshAgent agent;
        [ReadOnly]
        public float modelSpeed; 
        [ReadOnly]
        public float viewSpeed;
        [ReadOnly]
        public float agentSpeed;
        [ReadOnly]
        public Vector3 agentVelocity;
        [ReadOnly]
        public float agentVelocityMagnitude;
        [ReadOnly]
        public float logicSpeed;
        [ReadOnly]
        public float objectSpeed;

        Vector3 prevViewPosition;
        Vector3 prevLogPosition;

        /// <summary>
        /// Set by OnViewStart; OnViewSpawnedFrom reads its type, so it expects OnViewStart to have
        /// run first.
        /// </summary>
        Common.GameObject model;

        void Start()
        {
            prevViewPosition = transform.position;
            prevLogPosition = transform.position; 
            agent = GetComponent<UnityEngine.NavMeshAgent>();
        }

        public void OnViewStart(Common.ViewEventArgs args)
        {
            model = args.target;
        }

        public void OnViewIdle(Common.ViewEventArgs args)
        {
            target = null;
        }

        public void OnViewCharge(Common.ViewEventArgs args)
        {
            target = args.target;
        }

        public void OnViewAttack(Common.ViewEventArgs args)
        {
            target = args.target; 
        }

        public void OnViewDamaged(Common.ViewEventArgs args)
        {
            
        }

        public void OnViewWalk(Common.ViewEventArgs args)
        {
            target = null;
        }

        public void OnViewDestroyed(Common.ViewEventArgs args)
        {
            target = null;
        }

        public void OnViewStunnedBegin(Common.ViewEventArgs args)
        {
            
        }

        public void OnViewStunnedEnd(Common.ViewEventArgs args)
        {
            
        }

        public void OnViewTeleport(Common.ViewEventArgs args)
        {
            
        }

        public void OnViewDeploy(Common.ViewEventArgs args)
        {
            
        }

        public void OnViewShovedBegin(Common.ViewEventArgs args)
        {

        }

        public void OnViewShovedEnd(Common.ViewEventArgs args)
        {

        }

        public void OnViewProjectileAborted(Common.ViewEventArgs args)
        {

        }

        public void OnViewProjectile(Common.ViewEventArgs args)
        {

        }

        public void OnViewAttackIdle(Common.ViewEventArgs args)
        {

        }

        public void OnViewRideEnd(Common.ViewEventArgs args)
        {

        }

        public void OnViewEvadeBegin(Common.ViewEventArgs args)
        {

        }

        public void OnViewEvadeEnd(Common.ViewEventArgs args)
        {

        }

        public void OnViewBonusActivate(Common.ViewEventArgs args)
        {

        }

        public void OnViewStatModifierEnd(Common.ViewEventArgs args)
        {

        }

        public void OnViewSpawnedFrom(Common.ViewEventArgs args)
        {
            // Only mines draw the link; the spawner id comes from the event's parameter table
            // under "spawner" and is cast to int before the lookup.
            if (model.type == Common.GameObjectType.Mine)
            {
                if (args.parameters.ContainsKey("spawner"))
                {
                    GameObject spawner = GameUtils.FindUnityGameObject((int)args.parameters["spawner"]);
                    // Unity's bool check skips a spawner that is missing or destroyed.
                    if (spawner)
                    {
                        // The line stays for one second of game time.
                        Debug.DrawLine(transform.position, spawner.transform.position, Color.yellow, 1f);
                    }
                }
            }
        }

        public void OnRemoved()
        {
            
        }
    }
}
