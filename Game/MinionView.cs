/*
 * Shows one simulation unit in the scene and keeps it in step with its model. OnViewStart binds
 * the model, sizes the NavMeshAgent and places the unit. UpdateMovementData runs once per advanced
 * simulation frame. It turns the model's lane and posx into an agent destination, speed and
 * facing, and reserves standing spots through the shared TicketSystem. Update moves riding and
 * shoved units each render frame by warping them. The OnView* handlers switch state, shoved,
 * rideData and the ticket, which those two methods then act on, and they set the animator
 * triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using CoreGame;
using static Lanes.Content;
using Messages;
using UnityEngine;
using InGame.View;
using InGame.Utils;

/// <summary>
/// The public OnView* methods are the ViewInterface event handlers. Most of them only change fields
/// that the per-frame methods read later.
/// </summary>
public class MinionView : MonoBehaviour, ViewInterface, HintTargetView
{
    #region Fields

    /// <summary>
    /// The serialized backing field for the state property, so the current state can be seen on the
    /// component.
    /// </summary>
    [Lanes.ReadOnly]
    public State viewState;

    private State state
    {
        get { return viewState; }
        set { viewState = value; }
    }

    /// <summary>
    /// Chooses the animator trigger name that Start passes to AnimParameter.Init for active
    /// powerups. Custom uses customPowerupParam; if that string is empty, the default PowerUp
    /// hashes stay in place.
    /// </summary>
    public enum PowerUpParam
    {
        PowerUp,
        PowerUpB,
        PowerUpC,
        Custom
    }

    /// <summary>
    /// Each Update and UpdateMovementData switches on this value. Walking, Dribbling and
    /// LongDistanceMelee follow the lane with drift. Stationary holds a reserved spot. Teleporting
    /// lasts a single movement update. Riding, DanceKilledInvoker and Dancing fall to the default
    /// branch, which restores normal agent speed.
    /// </summary>
    public enum State
    {
        Walking,
        Dribbling,
        LongDistanceMelee,
        Stationary,
        Teleporting,
        Riding,
        Stunned,
        Dead,
        DanceKilledInvoker,
        Dancing
    }

    /// <summary>
    /// The shove wall linecast resolves this layer by name. The dribble raycast uses
    /// WALL_LAYER_INDEX as a one-bit mask (1 &lt;&lt; 24).
    /// </summary>
    internal const string WALL_LAYER_NAME = "Colision_wall"; 
    internal const int WALL_LAYER_INDEX = 24;

    /// <summary>
    /// Maximum length of the sideways wall raycast made while dribbling.
    /// </summary>
    internal const float WALL_RAY_DISTANCE = 25f;
    /// <summary>
    /// RecalculateSpeed treats a sampled forward speed below this as standing at a wall and fades
    /// animator layer 1 out. OnViewShovedBegin declares its own local constant with the same name.
    /// </summary>
    internal const float WALL_SEPARATION = 0.01f;

    /// <summary>
    /// Sets the sideways dribble offset as (2.5 + dribbleSkew * 0.5) * sqrt(agent.radius). For
    /// example, radius 4 and skew 2 give (2.5 + 1) * 2 = 7 units toward the chosen side.
    /// OnViewStart also passes this value to RandomNormal for the spawn z offset.
    /// </summary>
    internal const float DRIBBLE_AMOUNT = 2.5f;
    /// <summary>
    /// dribbleSkew is drawn uniformly in [-2, 2].
    /// </summary>
    internal const float DRIBBLE_SKEW_AMPLITUDE = 2f;
    internal const float DRIBBLE_SKEW_CONTRIBUTION = 0.5f;
    /// <summary>
    /// When |skew / wallDistance| is above 0.9, the dribble direction flips away from the nearby
    /// wall. For example, skew 2 with the wall 2 units away gives a ratio of 1, so the direction
    /// flips.
    /// </summary>
    internal const float DRIBBLE_INVERT = 0.9f;

    /// <summary>
    /// Multiplied by agent.radius to give the forward probe length passed to PhysicCollision.
    /// </summary>
    internal const float OBJECT_DETECTION_FACTOR = 1f;
    internal const float OBJECT_DETECTION_FACTOR_SAFE = 1f;

    internal const float MAX_LANE_HALFWIDTH = 10f;
    /// <summary>
    /// The random z offset at spawn is clamped to ±5 units.
    /// </summary>
    internal const float SPAWN_Z_RANGE = 5F;
    /// <summary>
    /// The offset that keepZ spawning adds to the spawner's z is clamped to ±1 unit.
    /// </summary>
    internal const float SPAWNED_FROM_Z_RANGE = 1F;
    
    /// <summary>
    /// Multiplies the rotation step when turning to face the front.
    /// </summary>
    internal const float LOOK_FRONT_ROTATION_FACTOR = 1.5f;

    /// <summary>
    /// Interval in seconds between forward-speed samples in RecalculateSpeed. The cooldown advances
    /// by this amount, so any overshoot carries into the next interval.
    /// </summary>
    internal const float RECALCULATE_SPEED_TIME = 0.1f;
    /// <summary>
    /// Initial value of recalculateSpeedCooldown, set in OnViewStart.
    /// </summary>
    internal const float RECALCULATE_SPEED_TIME_START = 0.1f;
    /// <summary>
    /// Seconds between wall raycasts while in the Dribbling state.
    /// </summary>
    internal const float RECALCULATE_DRIBBLE_TIME = 1.5f;

    /// <summary>
    /// Rotation step multipliers for riding and for the killed-invoker dance.
    /// </summary>
    internal const float RIDE_ROTATE_FACTOR = 3f;
    internal const float DANCE_ROTATE_FACTOR = 4f;
    /// <summary>
    /// Spring strength used to ease the animator Speed value and the weight of layer 1.
    /// </summary>
    internal const float SPEED_CHANGE_STRENGTH = 7f;
    internal const float SPEED_BOOST = 0f;
    /// <summary>
    /// NormalSpeedFormula returns |model speed| * 1.4. For example, a model speed of 3 gives 4.2.
    /// </summary>
    internal const float SPEED_BOOST_FACTOR = 1.4f;

    /// <summary>
    /// CatchUpSpeed adds a boost between 5 and 7, interpolated over an x-distance to the target of
    /// 3 to 5. At distance 4 the boost is 6, so model speed 3 gives 4.2 + 6 = 10.2.
    /// </summary>
    internal const float CATCH_UP_SPEED_BOOST_MAX = 7f;
    internal const float CATCH_UP_SPEED_BOOST_MIN = 5f;
    /// <summary>
    /// catchingUp turns on above 5 units of x-distance and only turns off at 3 units or less. This
    /// gap stops the unit from switching back and forth at one boundary.
    /// </summary>
    internal const float CATCH_UP_THRESHOLD = 5f;
    internal const float CATCH_UP_THRESHOLD_STOP = 3f;
    /// <summary>
    /// While rushing back to the lane, agent speed is |model speed| + 15. For example, speed 3
    /// gives 18.
    /// </summary>
    internal const float RUSH_SPEED_BOOST = 15f;
    /// <summary>
    /// distanceFactor is this unit's share of its distances to the two lane centers. The rush
    /// starts above 0.8 and continues while the factor stays above 0.35.
    /// </summary>
    internal const float RUSH_END_FACTOR = 0.35f;
    internal const float RUSH_START_FACTOR = 0.8f;

    /// <summary>
    /// A Stationary unit whose lane target is at least this far away in x switches back to Walking.
    /// </summary>
    internal const float STATIONARY_END_THRESHOLD = 7.5f;
    
    /// <summary>
    /// While retreating, the destination x is limited to 1.5 units from the current x in the view
    /// direction.
    /// </summary>
    internal const float FORCE_RETREAT_TARGETPOS = 1.5f;
    internal const float FORCE_RETREAT_SPEED = 3f;
    
    /// <summary>
    /// Added to agent.radius to give the radius of a normal reservation. Invokers use the smaller
    /// TICKET_PADDING_INVOKER.
    /// </summary>
    internal const float TICKET_PADDING = 0.2f;
    internal const float TICKET_PADDING_INVOKER = 0.1f;
    /// <summary>
    /// In the common zone this replaces the lane-based limit as the maximum separation allowed for
    /// a spot.
    /// </summary>
    internal const float TICKET_MAX_SEPARATION = 7.5f;
    /// <summary>
    /// Limits how far in z the shove destination may move from the arrival point.
    /// </summary>
    internal const float SHOVE_MAX_SEPARATION = 10f;
    internal const float TICKET_STEP_BACK = 1f;
    /// <summary>
    /// Z component of the step-back vector passed to FindSpot when a z direction is given.
    /// </summary>
    internal const float TICKET_STEP_BACK_COMMON_ZONE_Z = 0.75f;

    /// <summary>
    /// Tighter agent settings while Stationary, so the unit settles on its reserved spot.
    /// </summary>
    internal const float STATIONARY_ACCELERATION = 100f;
    internal const float STATIONARY_SPEED = 10f;
    internal const float STATIONARY_STOPPING_DISTANCE = 0.1f;

    /// <summary>
    /// MaxAttackDistance is range + enemy radius * 0.75. For example, range 2 against enemy radius
    /// 1 gives 2.75.
    /// </summary>
    internal const float MAX_ATTACK_DISTANCE_SIZE_FACTOR = 0.75f;
    /// <summary>
    /// Half the agent radius is added to invokerStripWidth when checking whether the unit stands in
    /// the invoker strip.
    /// </summary>
    internal const float INVOKER_STRIP_SIZE_FACTOR = 0.5f;

    /// <summary>
    /// Countdown in simulation frames. It is rerolled to between 3 and 7 each time
    /// CountFramesInDestination returns true, which spreads the ticket and melee-spot searches over
    /// frames.
    /// </summary>
    private int framesInDestination = 1;
    
	#endregion

	#region SerializedFields

	/// <summary>
	/// Seconds RemoveFromScene waits after death before hiding the object. A negative value skips
	/// that coroutine.
	/// </summary>
	public float destroyTime = 3f;
    	
    private Animator animator;
	
	/// <summary>
	/// Set by OnViewStart. UpdateMovementData returns at once while this is null; most other
	/// methods read it without a check.
	/// </summary>
	private Common.GameObject model;
	private UnityEngine.NavMeshAgent agent;
	private NavMeshObstacle obstacle;
	
	/// <summary>
	/// Degrees per second passed to Quaternion.RotateTowards, before the per-call factor is
	/// applied.
	/// </summary>
	public float rotationSpeed;
	
	/// <summary>
	/// Slot 0 is used for player-team minions and slot 1 for the other team. It is applied only
	/// when the model type is Minion.
	/// </summary>
	public Material[] materials;

	/// <summary>
	/// Taken from TicketSystem.Instance in OnViewStart. Until then, RemoveTicket does nothing.
	/// </summary>
	private InGame.View.TicketSystem ticketSystem;

	/// <summary>
	/// When set, the unit turns to face the front instead of a target while an Active or Automatic
	/// power is attacking.
	/// </summary>
	public bool lookFrontPowerup;
	public bool lookFrontAuto;
	/// <summary>
	/// When set, the random z offset at spawn and at spawned-from placement is skipped.
	/// </summary>
	public bool spawnCentered;

	/// <summary>
	/// The model's posx at the previous movement update. It is NaN before the first walk and after
	/// a teleport; because NaN equals nothing, drift is then zero and the position counts as
	/// changed.
	/// </summary>
	private float lastPosx = float.NaN;

    private HintTarget hintTarget;
	
	#endregion

	#region PrivateFields

    // inner functionality
	private float dribbleSkew;
	/// <summary>
	/// Turned on by UpdatePosition and RegularSpeed when the x-gap is above 5, and turned off only
	/// by the speed methods.
	/// </summary>
	private bool catchingUp;
	/// <summary>
	/// Set in OnViewStart from GameManager.longRangeFixType. Only these units switch to
	/// LongDistanceMelee when their enemy is out of reach.
	/// </summary>
	private bool isMelee;
    
	/// <summary>
	/// A single Reservation object, registered with and removed from the TicketSystem again and
	/// again. A radius greater than zero marks it as held.
	/// </summary>
	private Reservation ticket = new Reservation();
	private bool UsingTicket { get { return ticket.radius > 0; } }

	/// <summary>
	/// Destination for the agent, written by UpdatePosition, StayInCurrentPosition and
	/// MoveToMeleePosition. CalculateTargetDistance compares only x against it.
	/// </summary>
	private Vector3 targetPosition;

	/// <summary>
	/// Filled by OnViewProjectile and cleared by OnViewRideEnd.
	/// </summary>
	private RideData rideData = new RideData();

    private ShoveData shoveData = new ShoveData();
    /// <summary>
    /// Set by OnViewShovedBegin. Update clears it when shoveData.time runs out, and while it is set
    /// the path, ticket and rotation logic is skipped.
    /// </summary>
    private bool shoved = false;

    /// <summary>
    /// Distance from the last dribble raycast hit, minus the agent radius.
    /// </summary>
    private float wallDistance;
    /// <summary>
    /// Counts clear simulation frames while dribbling. Ten are needed to return to Walking.
    /// </summary>
    private int framesDribbledSafe;
    private float timeDribbled;
    private float dribble;
    private bool rushBackToLane;
    /// <summary>
    /// Captured in OnViewStart so that walking acceleration can be scaled by how much the speed has
    /// changed.
    /// </summary>
    private float originalSpeed;
    private float originalAcceleration;
    /// <summary>
    /// Point the unit turns toward in the DanceKilledInvoker state.
    /// </summary>
    private Vector3 targetLookAt;
    /// <summary>
    /// Riding sets this to false so that RecalculateSpeed's smoothing does not overwrite the Speed
    /// value set directly. The Update default branch and OnViewWalk set it back to true.
    /// </summary>
    private bool recalculateSpeed = true;

    private CharacterUI characterUI;
    private HintViewer hintViewer;

    /// <summary>
    /// Riding follows target while that object exists, and otherwise moves to the fixed targetPos.
    /// </summary>
    private struct RideData
    {
        public UnityEngine.GameObject target;
        public Vector3 targetPos;
        public float speed;
    }

    /// <summary>
    /// direction is normalized, and speed is rescaled so that speed * time covers the distance to
    /// targetPos.
    /// </summary>
    private struct ShoveData
    {
        public float time;
        public float speed;
        public Vector3 direction;
        public Vector3 targetPos;
    }

    /// <summary>
    /// An instance is needed because Auto and PowerUp hashes can be customized per unit; the other
    /// hashes are static and shared.
    /// </summary>
    private AnimParameter animParams = new AnimParameter();

    internal class AnimParameter
    {
        internal static readonly int Idle = Animator.StringToHash("Idle");
        internal static readonly int Speed = Animator.StringToHash("Speed");
        internal static readonly int Attack = Animator.StringToHash("Attack");
        internal static readonly int AttackStop = Animator.StringToHash("AttackStop");
        internal static readonly int AttackSpeed = Animator.StringToHash("AttackSpeed");

        internal int Auto = Animator.StringToHash("Auto");
        internal int AutoStop = Animator.StringToHash("AutoStop");
        internal int PowerUp = Animator.StringToHash("PowerUp");
        internal int PowerUpStop = Animator.StringToHash("PowerUpStop");

        internal static readonly int Die = Animator.StringToHash("Die");
        internal static readonly int Dead = Animator.StringToHash("Dead");
        internal static readonly int Stun = Animator.StringToHash("Stun");
        internal static readonly int Frozen = Animator.StringToHash("Frozen");
        internal static readonly int RideOver = Animator.StringToHash("RideOver");
        internal static readonly int Interrupt = Animator.StringToHash("Interrupt");
        internal static readonly int HookBegin = Animator.StringToHash("Pull");
        internal static readonly int HookEnd = Animator.StringToHash("Throw");
        
        internal static readonly int TargetLeft = Animator.StringToHash("TargetLeft");
        internal static readonly int TargetRight = Animator.StringToHash("TargetRight");
        internal static readonly int TargetDistance = Animator.StringToHash("TargetDistance");
        internal static readonly int TargetInvoker = Animator.StringToHash("TargetInvoker");
        
        internal static readonly int Victory = Animator.StringToHash("Victory");

        internal static readonly int MoveRandom = Animator.StringToHash("MoveRandom");
        internal static readonly int AttackRandom = Animator.StringToHash("AttackRandom");

        /// <summary>
        /// A non-empty custom name replaces the default hash, and its stop trigger is the name with
        /// "Stop" appended. For example, "Slam" gives the hashes of "Slam" and "SlamStop". Null or
        /// empty names keep the defaults.
        /// </summary>
        internal void Init(string customAuto, string customPowerUp)
        {
            if (!string.IsNullOrEmpty(customAuto))
            {
                Auto = Animator.StringToHash(customAuto);
                AutoStop = Animator.StringToHash(customAuto + "Stop");
            }

            if (!string.IsNullOrEmpty(customPowerUp))
            {
                PowerUp = Animator.StringToHash(customPowerUp);
                PowerUpStop = Animator.StringToHash(customPowerUp + "Stop");
            }
        }
    }

    /// <summary>
    /// Records which parameters the animator really has. Every SetTrigger, SetBool and SetFloat
    /// call is guarded by one of these flags, so a controller without a given parameter still
    /// works.
    /// </summary>
    internal class AnimHasParameter
    {
        internal bool Idle { get; private set; }
        internal bool Speed { get; private set; }
        internal bool Attack { get; private set; }
        internal bool AttackStop { get; private set; }
        internal bool AttackSpeed { get; private set; }

        internal bool Auto { get; private set; }
        internal bool AutoStop { get; private set; }
        internal bool PowerUp { get; private set; }
        internal bool PowerUpB { get; private set; }
        internal bool PowerUpC { get; private set; }
        internal bool PowerUpStop { get; private set; }
        internal bool PowerUpBStop { get; private set; }
        internal bool PowerUpCStop { get; private set; }

        internal bool Die { get; private set; }
        internal bool Dead { get; private set; }
        internal bool Stun { get; private set; }
        internal bool Frozen { get; private set; }
        internal bool RideOver { get; private set; }
        internal bool Interrupt { get; private set; }
        internal bool HookBegin { get; private set; }
        internal bool HookEnd { get; private set; }
        internal bool TargetInvoker { get; private set; }
        internal bool TargetLeft { get; private set; }
        internal bool TargetRight { get; private set; }
        internal bool TargetDistance { get; private set; }
        internal bool Victory { get; private set; }
        internal bool MoveRandom { get; private set; }
        internal bool AttackRandom { get; private set; }

        /// <summary>
        /// Each flag comes from a linear search of animator.parameters for the hash. Auto and
        /// PowerUp are read from the given instance, so AnimParameter.Init has to run before this,
        /// as Start does.
        /// </summary>
        internal void Set(Animator animator, AnimParameter animParameter)
        {
            Idle = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Idle) != null;
            Speed = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Speed) != null;
            Attack = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Attack) != null;
            AttackStop = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.AttackStop) != null;
            AttackSpeed = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.AttackSpeed) != null;
            Auto = animator.parameters.FirstOrDefault(a => a.nameHash == animParameter.Auto) != null;
            AutoStop = animator.parameters.FirstOrDefault(a => a.nameHash == animParameter.AutoStop) != null;
            PowerUp = animator.parameters.FirstOrDefault(a => a.nameHash == animParameter.PowerUp) != null;
            PowerUpStop = animator.parameters.FirstOrDefault(a => a.nameHash == animParameter.PowerUpStop) != null;
            Die = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Die) != null;
            Dead = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Dead) != null;
            Stun = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Stun) != null;
            Frozen = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Frozen) != null;
            RideOver = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.RideOver) != null;
            Interrupt = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Interrupt) != null;
            HookBegin = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HookBegin) != null;
            HookEnd = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HookEnd) != null;
            TargetLeft = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.TargetLeft) != null;
            TargetRight = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.TargetRight) != null;
            TargetDistance = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.TargetDistance) != null;
            TargetInvoker = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.TargetInvoker) != null;
            Victory = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Victory) != null;
            MoveRandom = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.MoveRandom) != null;
            AttackRandom = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.AttackRandom) != null;
        }
    }

    /// <summary>
    /// Filled once in Start and read by every animator write afterwards.
    /// </summary>
    private AnimHasParameter animHasParams = new AnimHasParameter();
	
	/// <summary>
	/// Last simulation frame handled. It starts at -1 so the first movement update always runs.
	/// </summary>
	private int lastMoveFrame = -1;
	
	#endregion PrivateFields

	#region PublicFields
	/// <summary>
	/// Read only in Start to pick the powerup trigger name.
	/// </summary>
	public PowerUpParam powerupParam;
	public string customPowerupParam;
	public string customAuto;
	#endregion
	
	#region UnityMethods

    /// <summary>
    /// The tutorial highlight listeners are added here and removed in OnDestroy, so they stay
    /// registered while the object is disabled.
    /// </summary>
    private void Awake()
    {
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_RED, OnHighlightInvokerRed);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_BLUE, OnHighlightInvokerBlue);
            
        if (!rotatePivot)
        {
            rotatePivot = transform;
        }
    }

    /// <summary>
    /// Resolves the animator and nav components and builds the parameter tables, calling Init
    /// before Set. started lets OnViewStart run this method itself when it is called before Unity's
    /// Start.
    /// </summary>
    private void Start()
    {
        animator = GetComponentInChildren<Animator>();

        string param;
        switch (powerupParam)
        {
            case PowerUpParam.PowerUp:
                param = "PowerUp";
                break;
            case PowerUpParam.PowerUpB:
                param = "PowerUpB";
                break;
            case PowerUpParam.PowerUpC:
                param = "PowerUpC";
                break;
            case PowerUpParam.Custom:
                param = customPowerupParam;
                break;
            default:
                param = "PowerUp";
                break;
        }
        
        animParams.Init(customAuto, param);
        animHasParams.Set(animator, animParams);

		agent = GetComponentInChildren<UnityEngine.NavMeshAgent>();
		obstacle = GetComponentInChildren<NavMeshObstacle>();

        hintTarget = new HintTarget(this.gameObject);

        started = true;
    }

	private void OnDestroy()
	{
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_RED, OnHighlightInvokerRed);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_BLUE, OnHighlightInvokerBlue);
    }

	/// <summary>
	/// Random.value lies in [0, 1], so the result lies in [-2, 2]. For example, 0.75 gives (0.25) *
	/// 2 * 2 = 1.
	/// </summary>
	void CalculateDribbleSkew()
	{
		dribbleSkew = (UnityEngine.Random.value - 0.5f) * 2 * DRIBBLE_SKEW_AMPLITUDE;
	}

    /// <summary>
    /// Simulation-driven movement runs first. The switch then adds the motion that must advance
    /// every render frame, namely riding, the dance turn and the shove push, which are applied by
    /// warping the agent rather than through pathing.
    /// </summary>
    void Update()
    {
        UpdateMovementData();
        switch (state)
        {
            case State.DanceKilledInvoker:
            {
                RotateTowards(targetLookAt, DANCE_ROTATE_FACTOR);
                break;
            }
            case State.Riding:
            {
                // Steps toward the ride target at rideData.speed. A negative dot product means the
                // step has passed the target, so the unit snaps onto it. For example, with the
                // target 1 unit away and a step of 2, the dot is negative and goalPos becomes the
                // target.
                Vector3 target = rideData.target != null ? rideData.target.transform.position : rideData.targetPos;
                Vector3 pathDir = target - transform.position;
                Vector3 goalPos = agent.transform.position + pathDir.normalized * rideData.speed * Time.deltaTime;
                if (Vector3.Dot(pathDir, target - goalPos) < 0)
                {
                    goalPos = target;
                }
                if (agent)
                {
                    agent.Warp(goalPos);
                }
                else
                {
                    transform.position = goalPos;
                }
                if (animHasParams.Speed)
                {
                    animator.SetFloat(AnimParameter.Speed, rideData.speed);
                }
                // Speed was set directly above, so the spring in RecalculateSpeed is turned off
                // for this frame.
                recalculateSpeed = false;
                RotateTowards(target, RIDE_ROTATE_FACTOR);
                break;
            }
            case State.Stunned:
            case State.Dead:
            default:
            {
                // Shove motion is handled here for every state except Riding and
                // DanceKilledInvoker. The final step still runs on the frame in which the timer
                // runs out.
                recalculateSpeed = true;
                if (shoved)
                {
                    shoveData.time -= Time.deltaTime;

                    if (shoveData.time <= 0)
                        shoved = false;

                    Vector3 goalPos = agent.transform.position + shoveData.direction * shoveData.speed * Time.deltaTime;
                    // Same overshoot test as riding: if the step would pass shoveData.targetPos,
                    // the unit stops on it.
                    if (Vector3.Dot(shoveData.direction, shoveData.targetPos - goalPos) < 0)
                    {
                        goalPos = shoveData.targetPos;
                    }

                    if (agent)
                    {
                        agent.Warp(goalPos);
                    }
                    else
                    {
                        transform.position = goalPos;
                    }
                    if (animHasParams.Speed)
                    {
                        // Speed is held at 0 so that no locomotion animation plays while the unit
                        // is being pushed.
                        animator.SetFloat(AnimParameter.Speed, 0.0f);
                    }
                }        
                break;
            }
        }         
    }

    /// <summary>
    /// Runs the movement logic only when the simulation frame has advanced. framesAdvanced feeds
    /// the frame counters so that several simulation frames inside one render frame all count. For
    /// example, a last frame of 10 and a current frame of 13 give 3.
    /// </summary>
    private void UpdateMovementData()
    {
        if (model == null)
        {
            return;
        }

        int frame = GameManager.Instance.GetSimulation().GetFrame();
        int framesAdvanced = frame - lastMoveFrame;

        if (framesAdvanced <= 0)
        {
            return;
        }

        lastMoveFrame = frame;

        Common.PowerupComponent powerupComponent;
        MinionView.State oldState;
        bool restoreOldState;

        if (animHasParams.AttackSpeed)
        {
            // The animation plays at the inverse of the attack rate factor. For example, a factor
            // of 2 gives a multiplier of 0.5.
            animator.SetFloat(AnimParameter.AttackSpeed, model != null ? 1f / Common.GameUtils.GetAttackRateFactor(model) : 0f);
        }

        if (animHasParams.Idle)
        {
            // Idle is true only when the unit is not shoved, neither the attack nor the power is
            // attacking, and no stun cooldown remains.
            animator.SetBool(AnimParameter.Idle, model != null && !shoved && ((model.AttackComponent == null || !model.AttackComponent.Attacking) && (model.PowerupComponent == null || !model.PowerupComponent.Attacking) && (model.LivingComponent == null || model.LivingComponent.stunCooldown <= 0) || false));
        }

        powerupComponent = model.PowerupComponent;
        // The melee range check is skipped while a power attacks or once the unit is dead, so the
        // state cannot change in the middle of a cast.
        if (state != State.Dead && (powerupComponent == null || !powerupComponent.Attacking))
        {
            oldState = state;
            restoreOldState = false;
            if (isMelee)
            {
                if (model.AttackComponent != null && model.AttackComponent.HasEnemy)
                {
                    Common.GameObject enemy = model.AttackComponent.Enemy;
                    UnityEngine.GameObject enemyView = CoreGame.GameUtils.FindUnityGameObject(enemy.gameObjectId);
                    Vector3 distance = (transform.position - enemyView.transform.position);
                    // Squared distances are compared, so no square root is needed.
                    if (distance.sqrMagnitude > MathUtils.Sqr(MaxAttackDistance(enemy)))
                    {
                        state = State.LongDistanceMelee;
                        restoreOldState = true;
                    }
                }
            }

            // A unit that was in LongDistanceMelee last update and did not qualify again (enemy
            // gone or now in reach) gives up its spot and stands still.
            if (oldState == State.LongDistanceMelee && !restoreOldState)
            {
                RemoveTicket();
                state = State.Stationary;
            }
        }

        switch (state)
        {
            case State.Stunned:
            case State.Dead:
            {
                // Pins the destination to the current position so that a stunned or dead agent
                // stops, unless a shove is moving it.
                if (!shoved && agent && agent.enabled)
                {
                    agent.SetDestination(transform.position);
                }
                break;
            }
            case State.Walking:
            case State.Dribbling:
            case State.LongDistanceMelee:
            {
                if (model != null && agent && agent.enabled && model.type != GameObjectType.Invoker)
                {
                    bool retreating;
                    // retreating tells us whether the retreat limit in UpdatePosition took effect,
                    // which selects the fixed speed below.
                    UpdatePosition(out retreating, framesAdvanced);
					
                    // stop minions while they are firing
                    if (model.Stats.speed == 0)
                    {
                        agent.velocity = Vector3.zero;
                    }

                    // Speed priority: zero when the model speed is 0, then 3 while
                    // force-retreating, then the rush speed, then CatchUpSpeed while catching up
                    // or in LongDistanceMelee, and otherwise RegularSpeed, which may itself turn
                    // on catching up.
                    agent.speed = model.Stats.speed != 0 ? (retreating ? 3f : 
                                                     (rushBackToLane ? Mathf.Abs(model.Stats.speed) + RUSH_SPEED_BOOST : 
                                                     (catchingUp ? CatchUpSpeed() : (state != State.LongDistanceMelee ? RegularSpeed() : CatchUpSpeed())))) : 0;
                    // Acceleration grows in proportion to speed and never drops below the original
                    // value. For example, with an original speed of 3 and acceleration of 8, speed
                    // 6 gives 16 and speed 2 gives 8.
                    agent.acceleration = originalSpeed != 0 ? Mathf.Max(originalAcceleration, originalAcceleration * agent.speed / originalSpeed) : originalAcceleration;
                    agent.stoppingDistance = 0;
                }

                // Arrival turns the unit Stationary, except while it is catching up, rushing or
                // closing on a distant enemy.
                if (!catchingUp && state != State.LongDistanceMelee && ReachedDestination() && !rushBackToLane)
                {
                    state = State.Stationary;
                }

                // Stored for the next UpdatePosition, which uses it for drift and to detect a posx
                // that has not changed.
                lastPosx = model.posx;

                break;
            }
            case State.Stationary:
            {
                if (agent)
                {
                    agent.acceleration = STATIONARY_ACCELERATION;
                    agent.speed = STATIONARY_SPEED;
                    agent.stoppingDistance = STATIONARY_STOPPING_DISTANCE;
                    rushBackToLane = false;

                    if (agent.enabled)
                    {
                        var targetAux = CoreGame.GameUtils.GetPosition(Globals, model.posx, model.lane);
                        // Stationary ends when the lane target is at least 7.5 units away in x,
                        // when catching up or in LongDistanceMelee, or when the model's posx has
                        // moved. The reserved spot is released at the same time.
                        if (Mathf.Abs(targetAux.x - transform.position.x) >= STATIONARY_END_THRESHOLD || catchingUp || rushBackToLane || state == State.LongDistanceMelee || lastPosx != model.posx)
                        {
                            state = State.Walking;
                            RemoveTicket();
                        }
                        else
                        {
                            // Otherwise the unit keeps or requests a spot near where it stands.
                            StayInCurrentPosition(targetAux);
                        }
                    }
                }
                lastPosx = model.posx;
                break;
            }
            case State.Teleporting:
            {
                // The unit is warped to its exact lane position. lastPosx becomes NaN so that the
                // next walk starts with no drift and treats the position as moved.
                rushBackToLane = false;
                if (model != null && agent && model.type != GameObjectType.Invoker)
                {
                    Teleport();
                }
                state = State.Walking;
                lastPosx = float.NaN;
                break;
            }
            default:
            {
                // Riding, dancing and other states fall here and get back the original
                // acceleration and the unmodified model speed.
                if (agent)
                {
                    agent.acceleration = originalAcceleration;
                    agent.speed = Mathf.Abs(model.Stats.speed);
                    agent.stoppingDistance = 0f;
                }
                rushBackToLane = false;
                break;
            }
        }

        // Facing and speed sampling run only on updates where the simulation frame has advanced.
        ManageRotation();
        RecalculateSpeed();
    }

    /// <summary>
    /// Every RECALCULATE_SPEED_TIME seconds, currentSpeed is set to the agent velocity projected on
    /// its forward axis. For example, velocity (3, 0, 4) while facing +x gives 3. The animator
    /// Speed and the weight of layer 1 then ease toward their targets with a spring.
    /// </summary>
    private void RecalculateSpeed()
    {
        if (state != State.Dead && !shoved && agent)
        {
            velAcc += (agent.transform.position - prevPos) / Time.deltaTime;
            prevPos = agent.transform.position;
            ++velAccCount;

            recalculateSpeedCooldown -= Time.deltaTime;
            if (recalculateSpeedCooldown <= 0)
            {
                recalculateSpeedCooldown += RECALCULATE_SPEED_TIME;

                Vector3 forwardVelocity = Vector3.Project(agent.velocity, agent.transform.forward);
                currentSpeed = forwardVelocity.magnitude;

                velAcc = Vector3.zero;
                velAccCount = 0;

                Debug.DrawRay(agent.transform.position + Vector3.up * 0.25f, forwardVelocity, Color.cyan, RECALCULATE_SPEED_TIME);
            }

            if (recalculateSpeed && animHasParams.Speed)
            {
                animator.SetFloat(AnimParameter.Speed, NGUIMath.SpringLerp(animator.GetFloat(AnimParameter.Speed), currentSpeed, SPEED_CHANGE_STRENGTH, Time.deltaTime));
            }
				
            // A halting power counts as being at a wall and also zeroes the velocity, so layer 1
            // fades out while the unit stands to cast.
            bool atWall = currentSpeed < WALL_SEPARATION;

            Common.PowerupComponent component = model.PowerupComponent;
            if (component != null && component.Attacking && component.CurrentPowerHalts)
            {
                atWall = true;
                agent.velocity = Vector3.zero;
                Debug.DrawRay(agent.transform.position, Vector3.up * 10, Color.red, 1f);
            }

            if (animator.layerCount > 1)
            {
                animator.SetLayerWeight(1, NGUIMath.SpringLerp(animator.GetLayerWeight(1), atWall ? 0f : 1f, SPEED_CHANGE_STRENGTH, Time.deltaTime));
            }
        }
    }

	/// <summary>
	/// Picks one facing per update, in this priority: front for flagged powers, the first deploy
	/// target of other attacking powers, the current enemy, front while Stationary, and otherwise
	/// the agent's own steering. Whenever the code turns the unit itself, agent.updateRotation is
	/// switched off so the agent does not turn it back.
	/// </summary>
	private void ManageRotation()
	{
		if (state != State.Dead && !shoved)
		{
		    Common.PowerupComponent powerupComponent = model.PowerupComponent;
            Common.AttackComponent attackComponent = model.AttackComponent;
            
            bool activatesPowerups = powerupComponent != null && powerupComponent.Attacking;
            bool frontPowerup = activatesPowerups && (lookFrontPowerup && powerupComponent.CurrentPowerup == PowerType.Active
			                                            || lookFrontAuto && powerupComponent.CurrentPowerup == PowerType.Automatic);
			if (frontPowerup)
			{
				RotateToFront();
				if (agent)
				{
					agent.updateRotation = false;
				}
			}
			else if (activatesPowerups)
			{
                // Only the first deploy target is used. If it has no view, the unit does not turn,
                // but agent rotation stays off.
                Common.GameObject target = powerupComponent.GetDeployTargets().FirstOrDefault();
                UnityEngine.GameObject targetView = target != null ? CoreGame.GameUtils.FindUnityGameObject(target.gameObjectId) : null;
			    if (targetView != null)
			    {
			        RotateTowards(targetView.transform);
			    }
				if (agent)
				{
					agent.updateRotation = false;
				}
			}
			else if (attackComponent != null && attackComponent.HasEnemy)
            {
                UnityEngine.GameObject enemyView = CoreGame.GameUtils.FindUnityGameObject(attackComponent.Enemy.gameObjectId);
                if (enemyView != null)
                {
                    RotateTowards(enemyView.transform);
                }
                if (agent)
                {
                    agent.updateRotation = false;
                }
            }
			else if (state == State.Stationary)
			{
				RotateToFront();

                if (agent)
				{
					agent.updateRotation = false;
				}
			}
			else if (agent)
			{
				agent.updateRotation = true;
			}
		}
		else
		{
			if (agent)
			{
				agent.updateRotation = false;
			}
		}
	}

	/// <summary>
	/// Runs only while no spot is held. The allowed distance from the lane is half the sum of the
	/// distances to both lane centers, minus the radius. For example, distances 2 and 8 with radius
	/// 0.5 give 4.5. The unit requests its current spot and walks to the granted position, or stays
	/// where it is if refused.
	/// </summary>
	private Vector3 StayInCurrentPosition(Vector3 laneCenter)
	{
		if (!UsingTicket && agent)
		{
		    Common.Globals globals = Globals;
            Vector3 otherLaneCenter = CoreGame.GameUtils.GetPosition(globals, model.posx, Common.GameUtils.OtherLane(model.lane));
			Vector3 laneToPerson = agent.transform.position - laneCenter;
			Vector3 otherLaneToPerson = agent.transform.position - otherLaneCenter;
			float dist = laneToPerson.magnitude;
			float otherDist = otherLaneToPerson.magnitude;

			float originalMaxDist = (dist + otherDist) / 2 - agent.radius;

			
			bool commonZone = Common.GameUtils.CommonZone(Globals, model.posx);
			AskForTicket(new Vector2(agent.transform.position.x, agent.transform.position.z), new Vector2(laneCenter.x, laneCenter.z), originalMaxDist, 0, commonZone);

			if (UsingTicket)
			{
				targetPosition = new Vector3(ticket.position.x, transform.position.y, ticket.position.y);
			}
			else
			{
				targetPosition = transform.position;
			}

            agent.SetDestination(targetPosition);
		}
		return laneCenter;
	}

	private float MaxAttackDistance(Common.GameObject enemy)
	{
		return model.Stats.range + enemy.Stats.radius * MAX_ATTACK_DISTANCE_SIZE_FACTOR;
	}
	
	/// <summary>
	/// The sign of ViewSpeed picks +x or -x. RotateTowards uses only the direction, so the size
	/// does not matter unless it is zero, in which case no turn happens.
	/// </summary>
	private void RotateToFront()
	{
        Vector3 frontDir = Vector3.right * Common.GameUtils.ViewSpeed(model, GameManager.Instance.GetPlayerTeam());
		RotateTowards(gameObject.transform.position + frontDir, LOOK_FRONT_ROTATION_FACTOR);
		Debug.DrawRay(transform.position + new Vector3(0, 3, 0), frontDir, Color.white);
	}

    /// <summary>
    /// The game-finish listener is active only while the object is enabled.
    /// </summary>
    void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinish);   
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinish);
    }

    /// <summary>
    /// Ends any ride first so that a riding unit is standing before the dance starts.
    /// </summary>
    void OnGameFinish()
    {
        OnViewRideEnd();
        StartCoroutine(DelayedDance());
    }

    /// <summary>
    /// Waits one second of scaled time, then waits until timeScale is exactly 1. Only a unit on the
    /// winning team dances, and only when the BATTLE_VICTORY_DANCE setting is "1".
    /// </summary>
    IEnumerator DelayedDance()
    {
        yield return new WaitForSeconds(1.0f);
        do
        {
            yield return null;
        }
        while (Time.timeScale != 1.0f);

        if (model != null && GameManager.Instance && GameManager.Instance.GameResult.winner == model.team && Lanes.Content.Globals.GetString("BATTLE_VICTORY_DANCE", string.Empty) == "1")
        {
            if (animHasParams.Victory)
            {
                animator.SetTrigger(AnimParameter.Victory);
            }

            // If the invoker was destroyed and the unit faces against the team's reference
            // direction, it uses DanceKilledInvoker so Update turns it toward x - 1 (x + 1 for
            // invokers). Otherwise it switches to plain Dancing.
            if (GameManager.Instance.GameResult.invokerDestroyed && Vector3.Dot(transform.forward, model.team != GameManager.Instance.GetPlayerTeam() ? Vector3.right : Vector3.left) < 0)
            {
                state = State.DanceKilledInvoker;
                targetLookAt = transform.position + (model.type != GameObjectType.Invoker ? Vector3.left : Vector3.right);
            }
            else
            {
                state = State.Dancing;
            }
        }
    }

    /// <summary>
    /// The normal walking speed. It also turns on catchingUp once the x-gap to the target is above
    /// 5, which changes the next update to CatchUpSpeed.
    /// </summary>
    private float RegularSpeed()
    {
        float dist = CalculateTargetDistance();
        catchingUp = dist > CATCH_UP_THRESHOLD;

        float speed = NormalSpeedFormula();
        return speed;
    }

    /// <summary>
    /// Stays above normal speed until the x-gap falls to 3 or less. For example, a gap of 5 gives t
    /// = 1 and a boost of 7.
    /// </summary>
    private float CatchUpSpeed()
    {
        float dist = CalculateTargetDistance();
        catchingUp = dist > CATCH_UP_THRESHOLD_STOP;

        float normalSpeed = NormalSpeedFormula();
        float t = Mathf.InverseLerp(CATCH_UP_THRESHOLD_STOP, CATCH_UP_THRESHOLD, dist);
        float catchUpBoost = Mathf.Lerp(CATCH_UP_SPEED_BOOST_MIN, CATCH_UP_SPEED_BOOST_MAX, t);
        float speed = normalSpeed + catchUpBoost;
        return speed;
    }

    private float NormalSpeedFormula()
    {
        return Mathf.Abs(model.Stats.speed) * SPEED_BOOST_FACTOR;
    }
	
	/// <summary>
	/// Counts down in RecalculateSpeed and is reset in OnViewStart.
	/// </summary>
	internal float recalculateSpeedCooldown;
	private float currentSpeed;

	/// <summary>
	/// Set at the end of Start, so OnViewStart can tell whether initialization has already run.
	/// </summary>
	private bool started;

	private Vector3 prevPos = new Vector3();
	private Vector3 velAcc = new Vector3();
	private int velAccCount = 0;

	/// <summary>
	/// The transform that RotateTowards turns. It can be a child so that only the model rotates.
	/// </summary>
	public Transform rotatePivot;

	/// <summary>
	/// Builds the agent destination for the walking states. The start is the lane point at the
	/// model's posx. Drift is the unit's sideways offset relative to the previous posx, clamped to
	/// stay within its own half between the lanes. distanceFactor then decides between normal
	/// walking with ticket handling and a direct rush back to the lane center. out forceRetreat
	/// reports when the retreat limit takes effect.
	/// </summary>
	private void UpdatePosition(out bool forceRetreat, int framesAdvanced)
	{
	    forceRetreat = false;

        if (shoved)
            return;

	    if (state == State.Dead)
	    {
	        return;
	    }

	    if (!agent)
	    {
	        return;
	    }

	    Common.Globals globals = Globals;
        Vector3 target = CoreGame.GameUtils.GetPosition(globals, model.posx, model.lane);
        Vector2 currentLaneCenter = new Vector2(target.x, target.z);

        Vector3 otherTarget = CoreGame.GameUtils.GetPosition(globals, model.posx, Common.GameUtils.OtherLane(model.lane));
        targetPosition = target;

        // Drift keeps the z offset the unit had from its lane at the previous posx, so it walks on
        // a parallel line instead of moving back to the center.
        float deltaDrift = float.IsNaN(lastPosx) ? 0 : agent.transform.position.z - CoreGame.GameUtils.GetPosition(globals, lastPosx, model.lane).z;
	    float drift = deltaDrift;

        Vector3 laneToPerson = agent.transform.position - target;
        Vector3 otherLaneToPerson = agent.transform.position - otherTarget;
        
	    float dist = laneToPerson.magnitude;
        float otherDist = otherLaneToPerson.magnitude;

        float originalMaxDist = (dist + otherDist) / 2 - agent.radius;

	    bool commonZone = Common.GameUtils.CommonZone(Globals, model.posx);
        if (commonZone || Vector3.Dot(laneToPerson, otherLaneToPerson) > 0)
	    {
            if (Mathf.Abs(drift) > originalMaxDist)
                drift = originalMaxDist * Mathf.Sign(drift);
	    }

        // Limits drift to half the sum of the lane distances minus the radius, keeping its sign.
        // For example, drift -6 with a bound of 4.5 becomes -4.5.
        drift = Mathf.Min(Mathf.Abs(drift), (dist + otherDist) / 2 - agent.radius) * Mathf.Sign(drift);

        // In the common zone the factor is 0, so a rush is never started there. Elsewhere,
        // distances 9 and 1 give 0.9, which starts a rush.
        float distanceFactor = commonZone ? 0 : dist / (dist + otherDist);
        
        if (rushBackToLane)
        {
            rushBackToLane = distanceFactor > RUSH_END_FACTOR;
        }

        // True when the model's posx has not changed since the last update; only then may a spot
        // be reserved.
        bool pos8Stationary = model.posx == lastPosx;

        if (distanceFactor <= RUSH_START_FACTOR && !rushBackToLane)
        {
            switch (state)
            {
                case State.Walking:
                {
                    framesDribbledSafe = 0;
                    timeDribbled = 0;

                    // Inside the common zone, drift is applied only on one side: negative posx for
                    // Red and positive posx for any other team.
                    if (!commonZone || ((model.team == PlayerTeam.Red ? Mathf.Sign(model.posx) < 0 : Mathf.Sign(model.posx) > 0)))
                    {
                        targetPosition.z += drift;
                    }
                    // Something on the unit's own team layer just ahead of it makes it switch to
                    // dribbling sideways.
                    if (PhysicCollision(OBJECT_DETECTION_FACTOR * agent.radius))
                    {
                        state = State.Dribbling;
                    }

                    break;
                }
                case State.Dribbling:
                {
                    float skew = dribbleSkew + drift;

                    bool movingUp = skew > 0;

                    // timeDribbled is zero only on the first dribbling update. After that it keeps
                    // the time increment, so the next raycast happens 1.5 s later.
                    bool firstRaycast = timeDribbled == 0f;
                    timeDribbled += Time.deltaTime;

                    if (firstRaycast || timeDribbled > RECALCULATE_DRIBBLE_TIME)
                    {
                        // Looks for a wall on the side the skewed drift points to, up to 25 units
                        // away.
                        Vector3 direction = !movingUp ? Vector3.back : Vector3.forward;

                        RaycastHit hit;
                        Physics.Raycast(agent.transform.position, direction, out hit, WALL_RAY_DISTANCE, 1 << WALL_LAYER_INDEX);
                        Debug.DrawRay(agent.transform.position, direction * WALL_RAY_DISTANCE, Color.yellow, RECALCULATE_DRIBBLE_TIME, false);

                        wallDistance = hit.distance - agent.radius;

                        if (Mathf.Abs(skew / wallDistance) > DRIBBLE_INVERT)
                        {
                            Debug.DrawRay(agent.transform.position, Vector3.up * 15, Color.yellow);
                            movingUp = !movingUp;
                        }

                        // The sign follows the side chosen above, possibly flipped, and the size
                        // grows with the square root of the radius.
                        dribble = (!movingUp ? -1 : 1) * (DRIBBLE_AMOUNT + dribbleSkew * DRIBBLE_SKEW_CONTRIBUTION) * (float) Math.Sqrt(agent.radius);
                        Debug.DrawRay(agent.transform.position + Vector3.up, Vector3.forward * dribble, Color.blue, RECALCULATE_DRIBBLE_TIME);

                        if (!firstRaycast)
                        {
                            timeDribbled = 0;
                        }

						CalculateDribbleSkew();
                    }

                    // Because of the short-circuit, frames are counted only on updates where the
                    // way ahead is clear. Ten counted frames are needed to return to Walking with
                    // a new skew.
                    if (!PhysicCollision(OBJECT_DETECTION_FACTOR * agent.radius) && (framesDribbledSafe += framesAdvanced) >= 10)
                    {
                        state = State.Walking;
                        CalculateDribbleSkew();
                    }
                    else
                    {
                        targetPosition.z += dribble;
                    }

                    break;
                }
                case State.LongDistanceMelee:
                {
                    framesDribbledSafe = 0;
                    timeDribbled = 0;
                    // The melee spot is searched for only when the frame countdown expires, not on
                    // every update.
                    if (model.AttackComponent.HasEnemy)
                    {
                        if (CountFramesInDestination(framesAdvanced))
                        {
                            Common.GameObject enemy = model.AttackComponent.Enemy;
                            UnityEngine.GameObject enemyView = CoreGame.GameUtils.FindUnityGameObject(enemy.gameObjectId);

                            Vector3 dir = enemyView.transform.position - transform.position;
                            // Used to aim the step-back of the spot search toward the enemy's side
                            // in z.
                            int enemyDirZ = Math.Sign(dir.z);

                            bool longRangeFixCommonZone = false;
                            // The GameManager setting decides whether the common-zone rules apply
                            // to the melee spot. AllButInvokerStrip turns them off near the leader
                            // position on the unit's half of the field.
                            switch (GameManager.Instance.longRangeFixCommonZone)
                            {
                                case GameManager.LongRangeFixCommonZone.All:
                                    longRangeFixCommonZone = commonZone;
                                    break;
                                case GameManager.LongRangeFixCommonZone.AllButInvokerStrip:
                                    {
                                        float invokerStrip;
                                        if (transform.position.x > 0)
                                        {
                                            invokerStrip = LevelData.Instance.redLeaderPosition.transform.position.x;
                                        }
                                        else
                                        {
                                            invokerStrip = LevelData.Instance.blueLeaderPosition.transform.position.x;
                                        }

                                        bool isInvokerStrip = Mathf.Abs(transform.position.x - invokerStrip) < LevelData.Instance.invokerStripWidth + agent.radius * INVOKER_STRIP_SIZE_FACTOR;
                                        longRangeFixCommonZone = commonZone && !isInvokerStrip;
                                        break;
                                    }
                            }

                            MoveToMeleePosition(currentLaneCenter, originalMaxDist, enemyDirZ, targetPosition.z, longRangeFixCommonZone);      
                        }
                    }
                    else
                    {
                        // With no enemy left, the unit stops closing in and stands still.
                        state = State.Stationary;
                    }
                    break;
                }
                default:
                {
                    framesDribbledSafe = 0;
                    timeDribbled = 0;
                    break;
                }
            }
            
            // Ticket handling happens only while posx is unchanged, and then only when the frame
            // countdown expires.
            if (pos8Stationary)
            {
                if (CountFramesInDestination(framesAdvanced))
                {
                    if (ticketSystem != null)
                    {
                        Vector2 currentPosition = new Vector2(targetPosition.x, targetPosition.z);
                        // A new spot is requested when none is held, or when the held spot equals
                        // the current target outside LongDistanceMelee. A spot held somewhere else
                        // is kept.
                        if (!UsingTicket || (state != State.LongDistanceMelee && UnityUtils.Approximately(ticket.position, currentPosition)))
                        {
                            RemoveTicket();
                            bool commonZone1 = commonZone;
                            AskForTicket(currentPosition, currentLaneCenter, originalMaxDist, 0, commonZone1);
                        }

                        if (!UsingTicket)
						{
							// No spot was granted, so the unit aims at where it stands.
							targetPosition = transform.position;
						}
                    }
                }
            }
            else
            {
                // The model is moving along the lane, so any held spot is released.
                RemoveTicket();
            }

            if (UsingTicket)
            {
                // A held spot takes priority over the drift or dribble target.
                targetPosition = new Vector3(ticket.position.x, transform.position.y, ticket.position.y);
            }

            // Catching up turns on here from the final target; only the speed methods turn it off.
            float distanceToTarget = CalculateTargetDistance();
            if (distanceToTarget > CATCH_UP_THRESHOLD)
            {
                catchingUp = true;
            }
  
        }
        else if (rushBackToLane)
        {
            // While rushing, the unit heads straight for the lane center and drift and tickets are
            // ignored.
            targetPosition = target;
        }
        else
        {
            rushBackToLane = true;
            targetPosition = target;
        }

        // Retreat applies only while the normalized position is strictly between 0 and 1.
        if (Retreating)
	    {
            float percent = Common.GameUtils.GetNormalizedPositionUnclamped(Globals, model.posx);
            if (percent > 0 && percent < 1)
            {
                float invokerX = transform.position.x + FORCE_RETREAT_TARGETPOS * Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam());
                // Clamps the target x to at most 1.5 units beyond the current x in the view
                // direction. When the clamp takes effect, forceRetreat is true and z is held, so
                // the unit moves straight back at the fixed retreat speed.
                targetPosition.x = Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam(), false) < 0 ? Mathf.Max(targetPosition.x, invokerX) : Mathf.Min(targetPosition.x, invokerX);
                forceRetreat = targetPosition.x == invokerX;
                if (forceRetreat)
                {
                    targetPosition.z = transform.position.z;
                }
            }
        }

        agent.SetDestination(targetPosition);
	}

    /// <summary>
    /// Random.Range with integer bounds excludes the maximum, so the result is between 3 and 7.
    /// </summary>
    private void RollFramesInDestination()
	{
		framesInDestination = UnityEngine.Random.Range(3,8);
	}

	/// <summary>
	/// Subtracts the advanced frames and returns true when the count reaches zero, rerolling it at
	/// that point. For example, 5 minus 2 leaves 3 and returns false; a further 3 frames return
	/// true.
	/// </summary>
	private bool CountFramesInDestination(int framesAdvanced)
	{
		framesInDestination -= framesAdvanced;

		if (framesInDestination <= 0)
		{
			RollFramesInDestination();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Finds the points on the lane center line x = xC that lie exactly at attack distance d from
	/// the enemy: z = y0 ± sqrt(d² - (xC - x0)²). For example, d = 5 with an x offset of 3 gives z
	/// = y0 ± 4. It asks for a spot at the root nearer the current z and keeps the new spot only if
	/// it is no worse than the previous one.
	/// </summary>
	private void MoveToMeleePosition(Vector2 laneCenter, float maxDistanceFromLane, int longDistanceDir, float currentZ, bool commonZone)
	{
		Vector2? prevTicket = new Vector2?();

		if (UsingTicket)
		{
			prevTicket = ticket.position;
		}
		
		Common.GameObject meleeTarget = model.AttackComponent.Enemy;
		UnityEngine.GameObject meleeTargetView = CoreGame.GameUtils.FindUnityGameObject(meleeTarget.gameObjectId);
		float optimalDistance = MaxAttackDistance(meleeTarget);

		float x0 = meleeTargetView.transform.position.x;
		float y0 = meleeTargetView.transform.position.z;
		float xC = laneCenter.x;
		float dist = Mathf.Sqrt(-x0 * x0 + 2 * x0 * xC + optimalDistance * optimalDistance - xC * xC);

		float p1 = y0 + dist;
		float p2 = y0 - dist;

		// Of the two roots, the one nearer the current target z is chosen, so the unit does not
		// cross the enemy.
		float aimZ = Mathf.Abs(currentZ - p1) < Mathf.Abs(currentZ - p2) ? p1 : p2;
		Vector2 meleeAspiration = new Vector2(targetPosition.x, aimZ);

		Debug.DrawRay(new Vector3(meleeAspiration.x, 0, meleeAspiration.y), Vector3.up * 5f, Color.yellow);

        // The unit's own reservation is released first so that it does not block the search.
        RemoveTicket();

		Vector2? newTicket = AskForTicket(meleeAspiration, laneCenter, maxDistanceFromLane, longDistanceDir, commonZone);
		bool removeOwnTicket = (newTicket == null);

		if (newTicket != null)
		{
			var meleeTargetPos = new Vector2(x0, y0);
            Vector2 distanceToAspiration = newTicket.Value - meleeTargetPos;
            float newTicketSqrDistance = distanceToAspiration.sqrMagnitude;
			// The new spot is dropped in two cases: the previous ticket was strictly closer to the
			// enemy, or the unit's own distance to the enemy is already less than the new spot's
			// distance. Either way the previous reservation is restored below.
			if (!(prevTicket == null || (prevTicket - meleeTargetPos).Value.sqrMagnitude >= newTicketSqrDistance) 
				|| (transform.position - meleeTargetView.transform.position).sqrMagnitude < newTicketSqrDistance)
			{
				// The new spot is rejected, so the previous reservation is restored below.
				removeOwnTicket = true;
			}
			else
			{
				// The new spot is accepted and becomes the destination.
				targetPosition = new Vector3(newTicket.Value.x, transform.position.y, newTicket.Value.y);
			}
		}

		if (removeOwnTicket)
		{
			RemoveTicket();
			if (prevTicket != null)
			{
				AddTicket(prevTicket.Value);
                Vector2 pt = prevTicket.Value;
                Debug.DrawRay(new Vector3(pt.x, 0, prevTicket.Value.y), Vector3.up * 5, Color.green);
            }
		}
	}

	/// <summary>
	/// Registers the reused ticket at a given position with the normal padded radius. It does
	/// nothing when the unit has no agent.
	/// </summary>
	private void AddTicket(Vector2 prevTicket)
	{
		if (agent)
		{
			ticket.position = prevTicket;
			ticket.radius = agent.radius + TICKET_PADDING;
			ticketSystem.AddReservation(ticket);
		}
	}
	
	/// <summary>
	/// Asks the TicketSystem for a free spot of padded radius near target. The maximum separation
	/// is the lane band, or 7.5 in the common zone. The step-back vector points one unit along the
	/// view direction in x and ±0.75 in z when zDir is given. When addReservation is set, the
	/// shared ticket takes the result, or radius 0 on refusal. Returns the spot, or null.
	/// </summary>
	private Vector2? AskForTicket(Vector2 target, Vector2 laneCenter, float maxDistanceFromLane, int zDir = 0, bool commonZone = false, bool addReservation = true)
	{
		if (agent)
		{
			var minionPosition = new Vector2(agent.transform.position.x, agent.transform.position.z);
			
			float radius = agent.radius + TICKET_PADDING;
			float stepBack = 1f * Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam());

			Vector2 stepBackVector = zDir != 0 ? new Vector2(stepBack, Math.Sign(zDir) * TICKET_STEP_BACK_COMMON_ZONE_Z) : new Vector2(stepBack, 0); // fill it with current direction

			bool hasTicket;
			Vector2 position = ticketSystem.FindSpot(target, radius, model.team, laneCenter, minionPosition, !commonZone ? maxDistanceFromLane : TICKET_MAX_SEPARATION, stepBackVector, commonZone, out hasTicket);
			if (addReservation)
			{
				if (hasTicket)
				{
					ticketSystem.AddReservation(ticket);
					ticket.position = position;
					ticket.radius = radius;
				}
				else
				{
					ticket.radius = 0;
				}
			}

			return hasTicket ? (Vector2?)position : null;
		}

		return null;
	}

	/// <summary>
	/// Radius 0 marks the ticket as not held, so UsingTicket becomes false.
	/// </summary>
	private void RemoveTicket()
	{
		if (ticketSystem != null)
		{
            ticketSystem.RemoveReservation(ticket);
			ticket.radius = 0;
		}
    }

    /// <summary>
    /// False when the model or its MoveComponent is missing.
    /// </summary>
    private bool Retreating
    {
        get
        {
            return model != null && model.MoveComponent != null && model.MoveComponent.Retreating;
        }
    }

    /// <summary>
    /// Only the x distance counts. For example, being at x 2 with a target at x 9 gives 7, whatever
    /// the z offset.
    /// </summary>
    private float CalculateTargetDistance()
	{
        return Mathf.Abs((transform.position - targetPosition).x);
	}

	/// <summary>
	/// Drops any spot and places the unit exactly on its lane position.
	/// </summary>
	private void Teleport()
	{
		Vector3 target = CoreGame.GameUtils.GetPosition(Globals, model.posx, model.lane);
		RemoveTicket();
		if (agent)
		{
			agent.Warp(target);
		}
		else
		{
            transform.position = target;
        }
    }

	#endregion UnityMethods

	#region ViewInterface

	public State GetState()
	{
		return state;
	}
	
	public Common.GameObject GetTarget()
	{
		// Reads AttackComponent.Enemy directly, without a null check on the component.
		return model.AttackComponent.Enemy;
	}

    private bool ReachedDestination()
    {
        // Arrived when no path is being computed, the remaining distance is within stopping
        // distance, and there is either no path or zero velocity.
        return agent && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance && (!agent.hasPath || agent.velocity.sqrMagnitude == 0f);
    }

    /// <summary>
    /// Casts along the NavMesh from the agent to where its current velocity would carry it in the
    /// given time, and reports whether the NavMesh blocks that move.
    /// </summary>
    private bool WillCollide(float seconds)
    {
        if (agent)
        {
            NavMeshHit hit;
            Vector3 nextPosition = agent.transform.position + agent.velocity * seconds;
            bool collided = NavMesh.Raycast(agent.transform.position, nextPosition, out hit, NavMesh.AllAreas);
            if (collided)
            {
                Debug.DrawRay(hit.position, Vector3.up, Color.red);
            }
            return collided;
        }
        return false;
    }

	/// <summary>
	/// The argument scales the probe length, and callers pass a radius. The linecast runs along x
	/// in the view direction, reversed while retreating. It tests only the unit's own layer, which
	/// OnViewStart sets to the team layer, so only teammates are detected.
	/// </summary>
	private bool PhysicCollision(float seconds)
	{
        Vector3 src = transform.position;
	    Vector3 direction = Vector3.right * Common.GameUtils.ViewSpeed(model, GameManager.Instance.GetPlayerTeam(), false) * seconds;
        if (Retreating)
        {
            direction = -direction;
        }
        RaycastHit hit;
        bool collided = Physics.Linecast(src, src + direction, out hit, 1 << gameObject.layer);

        Debug.DrawRay(src + Vector3.up * 2f, direction, !collided ? Color.green : Color.red, 0f, false);
        if (collided)
        {
            Debug.DrawRay(hit.point, Vector3.up * 10, Color.red);
        }

        return collided;
    }

	/// <summary>
	/// A dead unit does not turn toward a Transform target. The Vector3 overload has no such check.
	/// </summary>
	private void RotateTowards(Transform target, float factor = 1)
	{
		if(state == State.Dead)
			return;

		RotateTowards(target.position, factor);
	}

	private void RotateTowards(Vector3 lookAt, float factor = 1)
	{
		// The step is in degrees. For example, rotationSpeed 180, factor 1.5 and deltaTime 0.02
		// give 5.4 degrees this frame.
		float step = Time.deltaTime * rotationSpeed * factor;
		Vector3 newDir = lookAt - transform.position;
		// Height is dropped so that only the yaw changes. A target straight above or below gives a
		// zero vector, and the unit does not turn.
		newDir.y = 0;
		if (newDir != Vector3.zero)
		{
			Quaternion desired = Quaternion.LookRotation(newDir);
			Debug.DrawLine(transform.position, lookAt, Color.yellow);
			// The turn is measured from and applied to rotatePivot. Awake makes it the root
			// transform when no pivot is set.
			rotatePivot.rotation = Quaternion.RotateTowards(rotatePivot.rotation, desired, step);
		}
	}

	public void SetHintState( HintTarget.TargetState state, Color? color )
	{
		// hintTarget is created in Start, which OnViewStart makes sure has run.
		hintTarget.SetHintState(state, color);
	}

    private Common.Globals Globals { get { return GameManager.Instance.Globals; } }

    /// <summary>
    /// Binds the model and resets the view for it: runs Start if needed, chooses the melee mode,
    /// sizes the agent, obstacle and collider from the model radius, sets the team layer, places
    /// the unit, sets the facing, applies team materials and resets animator values. ticketSystem
    /// is assigned before the invoker branch uses it, and state begins as Stationary.
    /// </summary>
    public void OnViewStart(ViewEventArgs args)
    {
        if (!started)
        {
            Start();
        }

        model = args.target;

        RollFramesInDestination();

        ticketSystem = InGame.View.TicketSystem.Instance;

        switch (GameManager.Instance.longRangeFixType)
        {
            case GameManager.LongRangeFixType.None:
                isMelee = false;
                break;
            case GameManager.LongRangeFixType.All:
                isMelee = true;
                break;
            case GameManager.LongRangeFixType.HasProjectile:
                isMelee = model.Stats.projectile_params == null;
                break;
            case GameManager.LongRangeFixType.BelowRange:
                isMelee = model.Stats.range < GameManager.Instance.longRangeFixRange;
                break;
        }

        state = State.Stationary;

        if (agent)
        {
            // The model radius is scaled by the global unit scale and copied to the agent, the
            // obstacle and the capsule, so that pathing, reservations and probes all use the same
            // size.
            float unitScale = CoreGame.GameUtils.GetUnitScale(Globals);
            float radius = model.Stats.radius * unitScale;
            if (obstacle) obstacle.radius = radius;
            agent.radius = radius;
            agent.speed = Mathf.Abs(model.Stats.speed);
            originalSpeed = agent.speed;
            originalAcceleration = agent.acceleration;
            agent.radius = model.Stats.radius * CoreGame.GameUtils.GetUnitScale(Globals);
            if (obstacle)
            {
                obstacle.radius = agent.radius;
            }
        }

        catchingUp = false;
        rushBackToLane = false;

        ticket.radius = 0;
        ticket.gameObject = this.gameObject;

        if (agent)
        {
            CapsuleCollider capsuleCw = GetComponent<CapsuleCollider>();
            if (capsuleCw)
            {
                capsuleCw.radius = agent.radius;
            }
        }

        // PhysicCollision tests only this layer, so it detects teammates.
        gameObject.layer = LayerMask.NameToLayer(model.team == PlayerTeam.Red ? "RedTeam" : "BlueTeam");

        switch (model.type)
        {
            case GameObjectType.Invoker:
                {
                    if (obstacle)
                    {
                        obstacle.enabled = false;
                    }

                    if (agent)
                    {
                        // Invokers do not path. They hold a permanent reservation at their spot
                        // with the smaller invoker padding, so other units' spot searches keep
                        // clear of them.
                        agent.enabled = false;

                        ticket.gameObject = this.gameObject;
                        ticket.position = new Vector2(transform.position.x, transform.position.z);
                        ticket.radius = agent.radius + TICKET_PADDING_INVOKER;
                        ticketSystem.AddReservation(ticket);
                    }

                    break;
                }
            case GameObjectType.Minion:
            case GameObjectType.Unit:
            case GameObjectType.Item:
            default:
                {
                    if (obstacle)
                    {
                        obstacle.enabled = false;
                    }

                    if (agent)
                    {
                        agent.enabled = true;
                    }

                    // Other units start on their lane point, with a random z offset clamped to ±5
                    // unless spawnCentered is set.
                    Vector3 warpPos = CoreGame.GameUtils.GetPosition(Globals, model.posx, model.lane);
                    if (!spawnCentered)
                    {
                        float amount = UnityUtils.RandomNormal(DRIBBLE_AMOUNT, 0);
                        if (Mathf.Abs(amount) > SPAWN_Z_RANGE)
                        {
                            amount = SPAWN_Z_RANGE * Mathf.Sign(amount);
                        }

                        warpPos.z += amount;
                    }

                    if (!agent)
                    {
                        transform.position = warpPos;
                    }
                    else if (!agent.Warp(warpPos))
                    {
                        Debug.LogWarning("Unable to warp minion agent");
                    }

                    break;
                }
        }
        
        // The speed sample restarts from zero, and the first sample is taken after
        // RECALCULATE_SPEED_TIME_START.
        currentSpeed = 0f;
        recalculateSpeedCooldown = RECALCULATE_SPEED_TIME_START;
        if (animHasParams.Speed)
        {
            animator.SetFloat(AnimParameter.Speed, currentSpeed);
        }
        if (animHasParams.Interrupt)
        {
            animator.SetBool(AnimParameter.Interrupt, false);
        }

        if (animHasParams.MoveRandom)
        {
            // A random 0–1 value picks a locomotion variant for this unit.
            animator.SetFloat(AnimParameter.MoveRandom, UnityEngine.Random.Range(0f, 1f));
        }

        bool isPlayerTeam = model.team == CoreGame.GameUtils.GetPlayerTeam();
        if (agent)
        {
            agent.updateRotation = true;
        }
        // Player-team units face +x and other units face -x. The agent rotates them after that.
        if (isPlayerTeam)
        {
            transform.LookAt(transform.position + Vector3.right);
        }
        else
        {
            transform.LookAt(transform.position + Vector3.left);
        }

        gameObject.tag = "Unit";

        int materialIndex = 0;
        bool applyMaterial = false;

        if (model.type == GameObjectType.Minion)
        {
            materialIndex = isPlayerTeam ? 0 : 1;
            applyMaterial = true;
        }

        bool materialApplied = false;
        if (applyMaterial)
        {
            // Replaces only the first material slot of each skinned renderer, and only when the
            // materials array has the slot.
            foreach (SkinnedMeshRenderer ren in this.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (ren != null)
                {
                    if (materials.Length > materialIndex)
                    {
                        materialApplied = true;
                        var material = ren.materials;
                        material[0] = materials[materialIndex];
                        ren.materials = material;
                    }
                }
            }
        }

        CharacterEffects characterEffects = GetComponent<CharacterEffects>();
        if (characterEffects)
        {
            // have to set manually when we reused the CharacterEffects component in a ragdoll
            // and we are not going to re-apply a material or the previous material is not available
            characterEffects.resetOriginalMaterialsOnPostStart = (applyMaterial && materialApplied);
        }

        // Each unit starts with its own random dribble bias.
        CalculateDribbleSkew();

        // Only the Unit type announces its spawn, with its name, team and lane.
        if (model.type == GameObjectType.Unit)
        {
            Common.Parameters parameters = new Common.Parameters();
            parameters.Add("name", gameObject.name);
            parameters.Add("team", model.team.ToString());
            parameters.Add("lane", model.lane.ToString());
            Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.UNIT_SPAWNED, parameters);
        }

	    // A CharacterUI is expected on the same object; SetModel is called on it without a check.
	    characterUI = GetComponent<CharacterUI>();
	    characterUI.SetModel(model);

        hintViewer = GetComponent<HintViewer>();
        if (hintViewer)
        {
            hintViewer.Init(model);
        }
    }

    /// <summary>
    /// Fires the start trigger for the attack, power or auto attack only on the first charge, where
    /// depth and repeat are both 0. It also resets any pending stop triggers so they cannot cancel
    /// the new action. It then sets trigger and distance values from the target.
    /// </summary>
    public void OnViewCharge(ViewEventArgs args)
    {
        if (state == State.Dead || animator == null)
        {
            return;
        }

        int id = 0;

        int depth = (args.parameters != null && args.parameters.Keys.Contains("depth") ? (int)args.parameters["depth"] : 0);
        int repeat = (args.parameters != null && args.parameters.Keys.Contains("repeat") ? (int)args.parameters["repeat"] : 0);
        
        if (depth == 0 && repeat == 0)
        {
            // Despite its name, this flag holds whether the chosen trigger exists in the animator.
            bool noParams = false;
            switch (args.powerType)
            {
                case PowerType.None:
                    noParams = animHasParams.Attack;
                    id = AnimParameter.Attack;
                    break;
                case PowerType.Active:
                    noParams = animHasParams.PowerUp;
                    id = animParams.PowerUp;
                    break;
                case PowerType.Automatic:
                    noParams = animHasParams.Auto;
                    id = animParams.Auto;
                    break;
            }

            if (noParams)
            {
                 animator.SetTrigger(id);
            }

            if (animHasParams.AttackStop)
            {
                animator.ResetTrigger(AnimParameter.AttackStop);
            }
            if (animHasParams.PowerUpStop)
            {
                animator.ResetTrigger(animParams.PowerUpStop);
            }
            if (animHasParams.AutoStop)
            {
                animator.ResetTrigger(animParams.AutoStop);
            }

            if (animHasParams.AttackRandom)
            {
                animator.SetInteger(AnimParameter.AttackRandom, UnityEngine.Random.Range(0, 100));
            }
        }

        if (args.target != null)
        {
            if (animHasParams.TargetInvoker && args.target.type == GameObjectType.Invoker)
            {
                animator.SetTrigger(AnimParameter.TargetInvoker);
            }
            else if (animHasParams.TargetLeft || animHasParams.TargetRight)
            {
                // The left/right trigger comes from the XOR of three inputs: target lane is 1,
                // IncreasingLanes, and player team. For example, lane 1 with IncreasingLanes true
                // for the player gives cond true, so TargetLeft is set and TargetRight reset.
                var up = args.target.lane == 1 ^ !GameManager.Instance.IncreasingLanes;
                var player = model.team == GameManager.Instance.GetPlayerTeam();
                var cond = player ^ !up;

                var left = !cond ? AnimParameter.TargetLeft : AnimParameter.TargetRight;
                var hasLeft = !cond ? animHasParams.TargetLeft : animHasParams.TargetRight;
                var right = !cond ? AnimParameter.TargetRight : AnimParameter.TargetLeft;
                var hasRight = !cond ? animHasParams.TargetRight : animHasParams.TargetLeft;

                if (hasLeft)
                {
                    animator.ResetTrigger(left);
                }
                if (hasRight)
                {
                    animator.SetTrigger(right);
                }
            }

            if (animHasParams.TargetDistance)
            {
                // Signed lane distance to the target in the unit's view direction. For example,
                // target posx 10, own posx 4 and factor 1 give 6.
                animator.SetFloat(AnimParameter.TargetDistance, (args.target.posx - model.posx) * Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam(), false));
            }
        }
	}

    public void OnViewAttack(ViewEventArgs args)
	{
    }

    public void OnViewDamaged(ViewEventArgs args)
	{
        // Damage numbers are shown only when SHOW_DAMAGE_DONE is "1".
        if (Lanes.Content.Globals.GetString("SHOW_DAMAGE_DONE", string.Empty) == "1")
        {
            characterUI.OnViewDamaged(args);
        }
    }

    public void OnViewTeleport(ViewEventArgs args)
    {
        if (state != State.Dead)
        {
            // The warp itself happens on the next movement update.
            state = State.Teleporting;
        }
    }

    public void OnViewIdle(ViewEventArgs args)
	{
    }

    public void OnViewWalk(ViewEventArgs args)
	{
        // Turns Speed smoothing back on after a ride or other period where Speed was set directly.
        recalculateSpeed = true;
    }

    public void OnViewDestroyed(ViewEventArgs args)
	{
	    // A second destroy event for an already dead unit has no effect.
	    if (state == State.Dead)
	    {
	        //ignore
	    }
	    else
	    {
	        if (animHasParams.Stun)
	        {
	            animator.SetBool(AnimParameter.Stun, false);
	        }

	        if (animHasParams.Dead)
	        {
	            animator.SetBool(AnimParameter.Dead, true);
	        }

	        if (animHasParams.Die)
	        {
	            animator.SetTrigger(AnimParameter.Die);
	        }

            // A shoved non-invoker keeps its agent enabled. Otherwise the agent is switched off,
            // so the body stays where it fell.
            if (shoved && model.type != GameObjectType.Invoker)
            {
                if (obstacle)
                {
                    obstacle.enabled = false;
                }
                if (agent)
                {
                    agent.enabled = true;
                   
                }
            }
            else
            {
                if (obstacle)
                {
                    obstacle.enabled = false;
                }
                if (agent)
                {
                    agent.enabled = false;
                }
            }

	        Collider coll = GetComponent<Collider>();
	        if (coll != null)
	        {
	            coll.enabled = false;
            }

            // Dead stops path, ticket and rotation updates, and the held spot is freed for others.
            state = State.Dead;
	        RemoveTicket();

	        Common.Parameters parameters = new Common.Parameters();
	        parameters.Add("name", gameObject.name);
	        parameters.Add("team", model.team.ToString());
	        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.UNIT_DESTROYED, parameters);

	        // Skull particles come only from Unit deaths outside ClanBoss mode. Enemy deaths
	        // always launch one; own-team deaths launch one only in Replay, with the enemy flag
	        // set.
	        if (Lanes.Content.Globals.GetString("SKULLS_FROM_UNITS", string.Empty) == "1" && model.type == GameObjectType.Unit && GameManager.NextGameMode != EGameMode.ClanBoss)
	        {
                if (model.team != GameManager.Instance.GetPlayerTeam())
                {
                    LaunchSkullParticle(false);
                }
	            else if (GameManager.NextGameMode == EGameMode.Replay)
	            {
	                LaunchSkullParticle(true);
	            }
	        }

	        if (Lanes.Content.Globals.GetString("SHOW_CRITICAL_KILLS", string.Empty) == "1")
	        {
	            characterUI.CheckCriticals();
	        }

	        if (model != null && model.type == GameObjectType.Invoker)
	        {
	            // When an invoker dies, the camera starts following it.
	            CameraController camera = CameraController.Instance;
	            if (camera)
	            {
	                camera.StartFollow(gameObject);
                }
	        }

	        if (destroyTime >= 0)
	        {
	            StartCoroutine(RemoveFromScene());
	        }

            if (hintViewer)
            {
                hintViewer.Deactivate();
            }
        }
    }

    /// <summary>
    /// Converts the unit's position to viewport space on the game camera. It then sets z to the
    /// menu camera's distance so that ViewportToWorldPoint places the particle in UI space.
    /// </summary>
    private void LaunchSkullParticle(bool enemy)
    {
        UnityEngine.Camera cameraMenu = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
        UnityEngine.Camera cameraGame = NGUITools.FindCameraForLayer(gameObject.layer);
        var posViewport = cameraGame.WorldToViewportPoint(transform.position);
        posViewport.z = -cameraMenu.transform.position.z;
        FindParticleTargetAndLaunch(cameraMenu, posViewport, enemy);
    }

    /// <summary>
    /// Static caches shared by all units, one per side. A lookup through FindObjectsOfType runs
    /// only while a cache is empty.
    /// </summary>
    static MinionDeployParticle playerParticleCached;
    static MinionDeployParticle enemyParticleCached;
    private void FindParticleTargetAndLaunch(UnityEngine.Camera cameraUI, Vector3 pos, bool enemy)
    {
        MinionDeployParticle target = enemy ? enemyParticleCached : playerParticleCached;
        if (target == null)
        {
            target = FindObjectsOfType<MinionDeployParticle>().Where(o => o.enemy == enemy).FirstOrDefault();
            if (target == null)
            {
                return;
            }
            if (enemy)
            {
                enemyParticleCached = target;
            }
            else
            {
                playerParticleCached = target;
            }
        }

        // The particle is sent only while the emitter's target object is active in the hierarchy.
        if (target.target.gameObject && target.target.gameObject.activeInHierarchy)
        {
            target.DeployParticle(cameraUI.ViewportToWorldPoint(pos), 1, null, null);
        }
    }
    
    /// <summary>
    /// Turns off navigation, hides the object and releases any held spot.
    /// </summary>
    public void OnRemoved()
	{
		if (agent)
		{
			agent.enabled = false;
		}
		if (obstacle)
		{
			obstacle.enabled = false;
		}
        gameObject.SetActive(false);

		RemoveTicket();
    }

    public void OnViewStatModifierEnd(ViewEventArgs args)
	{

	}

    /// <summary>
    /// After destroyTime seconds, the body stops pathing, is hidden, and Interrupt is cleared for
    /// later reuse.
    /// </summary>
    private IEnumerator RemoveFromScene()
    {
        yield return new WaitForSeconds(destroyTime);
        
        if (agent)
        {
            agent.enabled = false;
        }
        if (obstacle)
        {
            obstacle.enabled = false;
        }
        gameObject.SetActive(false);

        if (animHasParams.Interrupt)
        {
            animator.SetBool(AnimParameter.Interrupt, false);
        }
    }

    /// <summary>
    /// Lazily built map from stun effect name to a case number. Only "freeze", which is 0, is
    /// defined.
    /// </summary>
    private static Dictionary<string, int> animStunWithParam;

    /// <summary>
    /// Chooses the animator bool for a stun. It falls back to Stun when there is no target, no
    /// CharacterEffects or no effect name. For "freeze" it uses Frozen when that exists and Stun
    /// otherwise.
    /// </summary>
    public void GetStunAnimParam(ViewEventArgs args, out bool has, out int hash)
    {
        if (args == null || args.target == null)
        {
            has = animHasParams.Stun;
            hash = AnimParameter.Stun;
            return;
        }

        UnityEngine.GameObject target = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
        CharacterEffects effects = target == null ? null : target.GetComponent<CharacterEffects>();
        if (effects == null)
        {
            has = animHasParams.Stun;
            hash = AnimParameter.Stun;
            return;
        }

        var freezeEffectName = effects.stunHUDEffect;
        if (freezeEffectName != null)
        {
            if (animStunWithParam == null)
            {
                animStunWithParam = new Dictionary<string, int>(1) { { "freeze", 0 } };
            }

            int id;
            if (animStunWithParam.TryGetValue(freezeEffectName, out id))
            {
                switch (id)
                {
                    case 0: //freeze
                        has = animHasParams.Frozen || animHasParams.Stun;
                        hash = animHasParams.Frozen ? AnimParameter.Frozen : AnimParameter.Stun;
                        return;
                }
            }
        }

        has = animHasParams.Stun;
        hash = AnimParameter.Stun;
    }

    public void OnViewStunnedBegin(ViewEventArgs args)
	{
        if (state != State.Dead)
        {
            bool hasStun;
            int stunAnimHash;
            GetStunAnimParam(args, out hasStun, out stunAnimHash);

            if (hasStun)
            {
                animator.SetBool(stunAnimHash, true);
            }

            // Stunned makes the movement update pin the agent in place, and the spot is released.
            state = State.Stunned;

            RemoveTicket();
        }
    }

    public void OnViewStunnedEnd(ViewEventArgs args)
	{
        if (state != State.Dead)
        {
            // Both possible stun bools are cleared, since either could have been set at the start.
            // The unit then settles through Stationary.
            if (animHasParams.Frozen)
            {
                animator.SetBool(AnimParameter.Frozen, false);
            }

            if (animHasParams.Stun)
            {
                animator.SetBool(AnimParameter.Stun, false);
            }

            state = State.Stationary;
        }
    }

    /// <summary>
    /// Prepares a timed push driven by Update. The time is scaled to the clamped part of the move,
    /// and the path runs from this unit through the target view toward the arrival point. It is
    /// shortened at walls and at 10 units of z offset, and the speed is rescaled to cover it in
    /// time.
    /// </summary>
    public void OnViewShovedBegin(ViewEventArgs args)
    {
        shoveData.speed = Mathf.Abs(args.parameters["speed"]);
        shoveData.time = args.parameters["time"];

        UnityEngine.GameObject target = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);

        // Correct if changed by the server
		float clampedPos = args.position;
		Common.GameUtils.ClampToBounds(Globals, ref clampedPos, model.Stats);
	    // Scales the time by how much of the requested move remains after clamping. For example, a
	    // move from posx 0 to 10 clamped to 8 turns a time of 1 into 0.8.
	    float timeMultiplier = (clampedPos - model.posx) / (args.position - model.posx);
	    shoveData.time *= timeMultiplier;

        Vector3 targetArrival = CoreGame.GameUtils.GetPosition(Globals, clampedPos, args.lane);
        Vector2 targetArrivalPos = new Vector2(targetArrival.x, targetArrival.z);

        Vector2 shoveSrc = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
        Vector2 shoveDst = new Vector2(target.transform.position.x, target.transform.position.z);

        // Used below as the height of the wall linecast and of the debug rays.
        const float WALL_SEPARATION = 0.25f;

        bool parallel;
        // The shove line from this unit through the target is extended to the vertical line
        // through the arrival point. When parallel is set, the arrival point itself is used instead.
        Vector2 beyond = MathUtils.LineIntersectionPoint(shoveSrc, shoveDst, targetArrivalPos, targetArrivalPos + Vector2.down, out parallel);
        
        // Falls back to the arrival point when the shove line is parallel to the vertical line
        // through it.
        if (parallel)
        {
            beyond = targetArrivalPos;
        }

        if (Mathf.Abs(beyond.y - targetArrivalPos.y) > SHOVE_MAX_SEPARATION)
        {
            beyond.y = targetArrivalPos.y + SHOVE_MAX_SEPARATION * Mathf.Sign(beyond.y - targetArrivalPos.y);
        }

        Vector3 substart = new Vector3(shoveDst.x, WALL_SEPARATION, shoveDst.y);
        Vector3 subend = new Vector3(beyond.x, WALL_SEPARATION, beyond.y);

        RaycastHit hit;
        // Casts from the target view to the extended point along the wall layer. On a hit, z is
        // pulled back from the wall by the target's radius, toward the arrival side.
        bool wallcollision = Physics.Linecast(substart, subend, out hit, LayerMask.GetMask(WALL_LAYER_NAME));

        shoveData.targetPos = !wallcollision ?
            new Vector3(beyond.x, gameObject.transform.position.y, beyond.y) :
                new Vector3(beyond.x, gameObject.transform.position.y, hit.point.z - args.target.Stats.radius * Mathf.Sign(hit.point.z - targetArrivalPos.y));
        shoveData.direction = shoveData.targetPos - gameObject.transform.position;

        // Rescales the speed so that speed * time equals the actual path length. For example,
        // speed 5 over 0.8 s covers 4; a path of 6 gives speed 7.5.
        float directSpeed = shoveData.speed * shoveData.time;
        float attemptedDir = shoveData.direction.magnitude;
        shoveData.speed *= attemptedDir / directSpeed;

        shoveData.direction.Normalize();

        Debug.DrawRay(gameObject.transform.position + new Vector3(0, WALL_SEPARATION, 0), shoveData.direction * shoveData.speed * shoveData.time, Color.green, shoveData.time, false);
        Debug.DrawRay(new Vector3(beyond.x, 0, beyond.y), Vector2.up * 3f, Color.green, shoveData.time, false);

        // From here Update drives the push, and path and ticket logic stop until the timer ends.
        shoved = true;
        RemoveTicket();
    }

    public void OnViewShovedEnd(ViewEventArgs args)
	{

	}

    public void OnViewProjectileAborted(ViewEventArgs args)
	{
	}

    public void OnViewProjectile(ViewEventArgs args)
    {
        // A positive ride parameter makes the unit follow the projectile. It follows the target's
        // view when one exists, and otherwise a fixed lane position. Navigation is turned off so
        // that Update alone moves it.
        if (args.parameters["ride"] > 0 && state != State.Dead)
        {
            rideData.speed = Mathf.Abs(args.parameters["speed"]);
            UnityEngine.GameObject target = (args.target == null ? null : CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId));
            rideData.target = target;
            rideData.targetPos = target != null ? target.transform.position : CoreGame.GameUtils.GetPosition(Globals, args.position, args.lane);
            state = State.Riding;
            if (obstacle)
            {
                obstacle.enabled = false;
            }
            if (agent)
            {
                agent.enabled = false;
            }
            RemoveTicket();
        }
    }

    public void OnViewDeploy(ViewEventArgs args)
	{
        
    }

    /// <summary>
    /// Has an effect only while Riding. The default null argument allows OnGameFinish to call it.
    /// </summary>
    public void OnViewRideEnd(ViewEventArgs args = null)
	{
        if (state == State.Riding)
        {
            state = State.Stationary;
            if (animHasParams.RideOver)
            {
                animator.SetTrigger(AnimParameter.RideOver);
            }
            rideData.speed = 0;
            rideData.target = null;
            rideData.targetPos = Vector3.zero;
            if (obstacle)
            {
                obstacle.enabled = false;
            }
            if (agent)
            {
                agent.enabled = true;
            }
        }
    }

    public void OnViewAttackIdle(ViewEventArgs args)
	{
        // Interrupt is set when either the interrupt or the fakeInterrupt parameter is nonzero.
        if (animHasParams.Interrupt && args.parameters != null && (args.parameters.ContainsKey("interrupt") && args.parameters["interrupt"] != 0
            || args.parameters.ContainsKey("fakeInterrupt") && args.parameters["fakeInterrupt"] != 0))
        {
            animator.SetBool(AnimParameter.Interrupt, true);
        }

        characterUI.OnViewAttackIdle();

        bool noParams = false;
        int id = 0;
        // Fires the stop trigger that matches the power type started in OnViewCharge.
        switch (args.powerType)
        {
            case PowerType.None:
                noParams = animHasParams.AttackStop;
                id = AnimParameter.AttackStop;
                break;
            case PowerType.Active:
                noParams = animHasParams.PowerUpStop;
                id = animParams.PowerUpStop;
                break;
            case PowerType.Automatic:
                noParams = animHasParams.AutoStop;
                id = animParams.AutoStop;
                break;
        }

        if (noParams)
        {
            animator.SetTrigger(id);
        }
    }

    public void OnViewEvadeBegin(ViewEventArgs args)
    {
    }

    public void OnViewEvadeEnd(ViewEventArgs args)
    {
    }

    public void OnViewBonusActivate(ViewEventArgs args)
    {
    }

    public void OnViewSpawnedFrom(ViewEventArgs args)
    {
        // Only spawns whose power has keepZ set are moved. They keep their current x and take the
        // spawner's z plus a small random offset clamped to ±1, or no offset when spawnCentered is
        // set.
        if (args.parameters.ContainsKey("spawner"))
        {
            UnityEngine.GameObject spawnerView = CoreGame.GameUtils.FindUnityGameObject((int)args.parameters["spawner"]);

            ModelConnection modelConnection = spawnerView == null ? null : spawnerView.GetComponent<ModelConnection>();
            if (modelConnection && modelConnection.model != null && modelConnection.model.PowerupComponent != null)
            {
                UnitPower power = modelConnection.model.PowerupComponent.GetPowerup(args.powerType);

                if (power != null && Common.Parameter.ParseBool(power.parameters, "keepZ", false))
                {
                    float amount = !spawnCentered ? UnityUtils.RandomNormal(SPAWNED_FROM_Z_RANGE / 2, 0) : 0;
                    if (Mathf.Abs(amount) > SPAWNED_FROM_Z_RANGE)
                    {
                        amount = SPAWNED_FROM_Z_RANGE * Mathf.Sign(amount);
                    }

                    Vector3 targetPos = UnityUtils.WithZ(transform.position, spawnerView.transform.position.z + amount);

                    if (agent)
                    {
                        agent.Warp(targetPos);
                    }
                    else
                    {
                        transform.position = targetPos;
                    }

                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Applies the shader name from the message to this unit's CharacterEffects, but only for a Red
    /// model. The Blue handler below does the same for Blue.
    /// </summary>
    private void OnHighlightInvokerRed(Common.Parameters parameters)
    {
        if (model != null && model.team == PlayerTeam.Red)
        {
            GetComponent<CharacterEffects>().EffectName = parameters.ParseString("shader", string.Empty);
        }
    }

    private void OnHighlightInvokerBlue(Common.Parameters parameters)
    {
        if (model != null && model.team == PlayerTeam.Blue)
        {
            GetComponent<CharacterEffects>().EffectName = parameters.ParseString("shader", string.Empty);
        }
    }

    /// <summary>
    /// The hook begin and end triggers fire only when the animator defines them.
    /// </summary>
    internal void OnHookHit(Hook hook)
    {
        if (animHasParams.HookBegin)
        {
            animator.SetTrigger(AnimParameter.HookBegin);
        }
    }

    internal void OnHookEnd(Hook hook)
    {
        if (animHasParams.HookEnd)
        {
            animator.SetTrigger(AnimParameter.HookEnd);
        }
    }
}
