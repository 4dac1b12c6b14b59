/*
 * Drives the on-screen tower from view events and from per-frame polling of its model. OnViewStart
 * binds the model, runs Start once if needed, picks a team material and a resting facing, and
 * registers a ground reservation with the ticket system; OnRemoved and OnViewDestroyed release
 * that reservation. FixedUpdate turns the turret toward the attack component's enemy and, after a
 * pause, back to the resting direction. LateUpdate periodically queries an enemy-side area
 * influence to drive the wake and sleep animations. Animator parameters are set only when the
 * controller declares them, as cached by AnimHasParameter.
 */
using UnityEngine;
using Common;
using CoreGame;
using static Lanes.Content;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Messages;
using GameObject = Common.GameObject;

public class TowerView : MonoBehaviour, ViewInterface, HintTargetView
{
    /// <summary>
    /// Added to the NavMeshObstacle radius to size the reservation, so an obstacle radius of 1.5
    /// gives 1.6.
    /// </summary>
    internal const float TICKET_PADDING = 0.1f;

    /// <summary>
    /// True once Start has run, so OnViewStart runs Start only once; OnViewDestroyed clears it so
    /// the next OnViewStart runs Start again.
    /// </summary>
    protected bool started { get; private set; }

    /// <summary>
    /// Each hash is computed once, so the animator calls below avoid string lookups.
    /// </summary>
    internal static class AnimParameter
    {
        internal static readonly int WakeUp = Animator.StringToHash("WakeUp");
        internal static readonly int Attack = Animator.StringToHash("Attack");
        internal static readonly int Die = Animator.StringToHash("Die");
        internal static readonly int Dead = Animator.StringToHash("Dead");
        internal static readonly int Stun = Animator.StringToHash("Stun");
        internal static readonly int Interrupt = Animator.StringToHash("Interrupt");
        internal static readonly int ToSleep = Animator.StringToHash("ToSleep");
    }

    /// <summary>
    /// Records which AnimParameter names the animator's controller declares, so each animator call
    /// below is skipped when the controller lacks that parameter.
    /// </summary>
    internal class AnimHasParameter
    {
        internal bool WakeUp { get; private set; }
        internal bool Attack { get; private set; }
        internal bool Die { get; private set; }
        internal bool Dead { get; private set; }
        internal bool Stun { get; private set; }
        internal bool Interrupt { get; private set; }
        internal bool ToSleep { get; private set; }

        /// <summary>
        /// Scans animator.parameters once per name; it needs the animator, so Start calls it right
        /// after GetComponentInChildren.
        /// </summary>
        internal void Set(Animator animator)
        {
            WakeUp = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.WakeUp) != null;
            ToSleep = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.ToSleep) != null;
            Attack = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Attack) != null;
            Die = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Die) != null;
            Dead = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Dead) != null;
            Stun = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Stun) != null;
            Interrupt = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Interrupt) != null;
        }
    }

    private AnimHasParameter animHasParams = new AnimHasParameter();

    public Transform rotatePivot;
    public float rotationSpeed = 60.0f;
    public float restoreRotationSpeed = 30.0f;
    public Material[] materials;

    public float timeToDie = 5.0f;

    public float lookFrontCooldown = 0.75f;
    public float recheckTimeWakeUp = 0.25f;
    public float recheckTimeSleep = 1.5f;
    public float detectionDistance = 30.0f;
    /// <summary>
    /// Seconds until LateUpdate runs its next wake-up query; it starts at zero, so the first
    /// LateUpdate queries at once.
    /// </summary>
    private float checkCooldown = 0;

    private CharacterUI characterUI;
    protected GameObject model;
    protected GameObject target;
    protected Animator animator;
    private InGame.View.TicketSystem ticketSystem;
    /// <summary>
    /// A single reservation object reused by this tower: OnViewStart fills and adds it, and
    /// OnRemoved or OnViewDestroyed removes it.
    /// </summary>
    private InGame.View.Reservation ticket = new InGame.View.Reservation();

    protected Vector3 baseDir;

    protected bool died;
    protected bool awake;

    /// <summary>
    /// Built in Start and passed to TestInfluence on each LateUpdate query.
    /// </summary>
    private Messages.Influence wakeUpDetector;

    protected HintTarget hintTarget;
    protected CameraController camController;

    private Vector3 lookAtDir;
    /// <summary>
    /// Seconds left before the turret may turn back to lookAtDir; it is reset to lookFrontCooldown
    /// while a target or a stun is present.
    /// </summary>
    private float lookFrontCooldownCounter;

    protected HintViewer hintViewer;

    /// <summary>
    /// Caches the animator and its parameters and builds the wake-up detector, whose radius and
    /// distance are each half of detectionDistance (30 gives 15 and 15). It then faces the tower
    /// along lookAtDir, keeps the flattened forward as baseDir and sets the layer from model.team,
    /// so model must already be set, as OnViewStart does before calling it.
    /// </summary>
    protected void Start()
    {
        animator = GetComponentInChildren<Animator>();
        animHasParams.Set(animator);
        camController = CameraController.Instance;
		hintTarget = new HintTarget(gameObject);

        // Tower Wake Up detection area influence
        this.wakeUpDetector = new Messages.Influence()
        {
            id = "INTERNAL-TowerWakeUp",
            side = InfluenceSide.Enemy,
            type = InfluenceType.Area,
            count = 0,
            units = GameObjectType.Unit | GameObjectType.Minion | GameObjectType.Mine | GameObjectType.Wall,
            radius = this.detectionDistance / 2.0f,
            distance = this.detectionDistance / 2.0f
        };

        transform.LookAt(transform.position + lookAtDir);
        baseDir = transform.forward;
        baseDir.y = 0;

        // Any team other than Red goes on the BlueTeam layer.
        gameObject.layer = LayerMask.NameToLayer(model.team != PlayerTeam.Red ? "BlueTeam" : "RedTeam");
        tag = "Tower";
        started = true;
    }

    /// <summary>
    /// Only living towers turn; once OnViewDestroyed sets died, the turret keeps its last rotation.
    /// </summary>
    private void FixedUpdate()
    {
        if (!died)
        {
            var restore = true;

            // The target is read from the model's attack component on every step, so it follows
            // changes of enemy, and it is null when there is no model or attack component.
            GameObject gameTarget = (model != null && model.AttackComponent != null) ? model.AttackComponent.Enemy : null;

            if (target == null || target != gameTarget)
                target = gameTarget;

            if (target != null)
            {
                // If the enemy has no scene object, the target is dropped and the turret may go
                // back to its resting direction.
                var unityTarget = CoreGame.GameUtils.FindUnityGameObject(target.gameObjectId);
                if (unityTarget != null)
                {
                    restore = false;
                    // Tracking keeps the return delay full, so the turret waits lookFrontCooldown
                    // after losing its target before turning back.
                    lookFrontCooldownCounter = lookFrontCooldown;
                    RotateTowards(unityTarget.transform.position, rotationSpeed);
                }
                else
                {
                    target = null;
                }
            }

            // While stunned, the turret does not turn back to front, and the delay restarts.
            if (model != null && model.stunCooldown > 0.0f)
            {
                restore = false;
                lookFrontCooldownCounter = lookFrontCooldown;
            }

            // In FixedUpdate, Time.deltaTime is the fixed step; with a step of 0.02 and the
            // default 0.75, the turn back starts about 38 steps after the last target or stun.
            lookFrontCooldownCounter -= Time.deltaTime;
            if (restore && lookFrontCooldownCounter <= 0)
            {
                // Clamped so the counter stops falling while the turret rests.
                lookFrontCooldownCounter = 0.0f;
                RotateTowards(transform.position + lookAtDir, restoreRotationSpeed);
            }
        }
    }

    /// <summary>
    /// Turns only about the vertical axis by zeroing the height difference. It rotates rotatePivot
    /// when one is assigned and the whole tower otherwise, by at most speed times deltaTime degrees
    /// per call, so 60 with a 0.02 step gives 1.2 degrees.
    /// </summary>
    private void RotateTowards(Vector3 lookAt, float speed)
    {
        var lookDir = lookAt - transform.position;
        lookDir.y = 0;
        var rot = Quaternion.LookRotation(lookDir);
        var turret = rotatePivot ? rotatePivot : transform;
        turret.rotation = Quaternion.RotateTowards(turret.rotation, rot, Time.deltaTime * speed);
    }

    public void SetHintState(HintTarget.TargetState state, Color? color)
    {
		hintTarget.SetHintState(state, color);
    }

    /// <summary>
    /// The model is set before Start because Start reads model.team.
    /// </summary>
    public void OnViewStart(ViewEventArgs args)
    {
        model = args.target;

        if (!started) Start();

        bool validSkin = false;

        // Index 0 is for towers on the local player's team and 1 for the others.
        var materialId = model.team == CoreGame.GameUtils.GetPlayerTeam() ? 0 : 1;
  
        foreach (var smr in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            // The swap needs the materials array to reach that index; with a single material,
            // towers of other teams keep their skin and validSkin stays false.
            if (smr != null && materials.Length > materialId)
            {
                validSkin = true;
                var mats = smr.materials;
                // Only the first material slot is replaced; smr.materials returns a copy, so the
                // edited array is written back.
                mats[0] = materials[materialId];
                smr.materials = mats;
            }
        }

        // Both branches reduce to one rule: towers not on the local player's team face left, and
        // the others face right.
        lookAtDir = CoreGame.GameUtils.GetPlayerTeam() != PlayerTeam.Blue
            ? model.team != CoreGame.GameUtils.GetPlayerTeam() ? Vector3.left : Vector3.right
            : (model.team != PlayerTeam.Blue ? Vector3.left : Vector3.right);

        var buffEffects = GetComponent<CharacterEffects>();
        // The effects' stored materials are refreshed only when a swap happened.
        if (validSkin && buffEffects)
        {
            buffEffects.ResetOriginalMaterials();
        }

        // Cleared so that FixedUpdate takes its target from the new model.
        target = null;
        characterUI = GetComponent<CharacterUI>();
        characterUI.SetModel(model);

        ticketSystem = InGame.View.TicketSystem.Instance;
        ticket.gameObject = gameObject;
        // The reservation lies on the ground plane and uses the tower's x and z.
        ticket.position = new Vector2(this.transform.position.x, this.transform.position.z);
        ticket.radius = this.GetComponent<NavMeshObstacle>().radius + TICKET_PADDING;

        // Without a ticket system, the reservation is filled but not registered.
        if (ticketSystem != null)
            ticketSystem.AddReservation(ticket);

        // Clears any interrupt left over from earlier use.
        if (animHasParams.Interrupt)
        {
            animator.SetBool(AnimParameter.Interrupt, false);
        }

        hintViewer = GetComponent<HintViewer>();
        if (hintViewer)
        {
            hintViewer.Init(model);
        }
    }

    public void OnViewIdle(ViewEventArgs args)
    {
    }

    public void OnViewWalk(ViewEventArgs args)
    {
    }

    /// <summary>
    /// Charging wakes a sleeping tower and plays the attack trigger. Setting checkCooldown to
    /// recheckTimeSleep (1.5 seconds by default) postpones the next LateUpdate query, so the tower
    /// is not put to sleep right after it attacks.
    /// </summary>
    public void OnViewCharge(ViewEventArgs args)
    {
        if (!awake)
        {
            if (animHasParams.WakeUp)
            {
                animator.SetTrigger(AnimParameter.WakeUp);
            }

            awake = true;
        }

        if (animHasParams.Attack)
        {
            animator.SetTrigger(AnimParameter.Attack);
        }

        checkCooldown = recheckTimeSleep;

        DispatchTutorialEvent(MessengerEventsEnum.TOWER_CHARGE);
    }

    public void OnViewAttack(ViewEventArgs args)
    {
    }

    public void OnViewDamaged(ViewEventArgs args)
    {
        characterUI.OnViewDamaged(args);
    }

    public void OnViewDeploy(ViewEventArgs args)
    {
    }

    public void OnViewTeleport(ViewEventArgs args)
    {
    }

    /// <summary>
    /// Hides the tower at once and releases its obstacle and its reservation, without the death
    /// animation or the delay of OnViewDestroyed.
    /// </summary>
    public void OnRemoved()
    {
        var collider = this.GetComponent<NavMeshObstacle>();

        if (collider)
            collider.enabled = false;

        if (ticketSystem != null)
            ticketSystem.RemoveReservation(ticket);

        gameObject.SetActive(false);
    }

    public void OnViewDestroyed(ViewEventArgs args)
    {
        // The died flag makes any repeat call do nothing.
        if (!died)
        {
            died = true;
            target = null;
            if (animHasParams.Die)
            {
                animator.SetTrigger(AnimParameter.Die);
            }
            // Both colliders are turned off, so the dead tower stops acting as a physics collider
            // and as a nav-mesh obstacle.
            CapsuleCollider capsuleCollider = this.GetComponent<CapsuleCollider>();
            if (capsuleCollider)
            {
                capsuleCollider.enabled = false;
            }

            var collider = this.GetComponent<NavMeshObstacle>();

            if (collider)
                collider.enabled = false;

            if (ticketSystem != null)
                ticketSystem.RemoveReservation(ticket);

            if (animHasParams.Dead)
            {
                animator.SetBool(AnimParameter.Dead, true);
            }

            if (camController)
            {
                // The camera shakes unless the event's parameters give shake as 0; a missing
                // dictionary or a missing key still shakes.
                if (args.parameters == null || !args.parameters.ContainsKey("shake") || args.parameters["shake"] != 0) // check if remote definition doesn't override it
                {
                    camController.Shake(0.5f, 0.5f);
                }
            }

            
            DispatchTutorialEvent(MessengerEventsEnum.TOWER_DESTROYED);

            // The released reservation keeps no radius after death.
            ticket.radius = 0;

            // The tower is hidden timeToDie seconds later, 5 by default.
            StartCoroutine(RemoveFromScene());

            // Clearing started makes the next OnViewStart run Start again.
            started = false;

            // The score particle needs every one of these: a game mode other than ClanBoss, a
            // positive SCORE_ON_TOWER_DESTROY global, and a SKULLS_FROM_UNITS content value of
            // exactly "1".
            if (GameManager.NextGameMode != EGameMode.ClanBoss &&
                GameManager.Instance != null &&
                GameManager.Instance.Globals != null &&
                GameManager.Instance.Globals.Get("SCORE_ON_TOWER_DESTROY") > 0 &&
                Lanes.Content.Globals.GetString("SKULLS_FROM_UNITS", "") == "1")
            {
                GetComponent<ModelConnection>().LaunchScoreParticle(model.team);
            }

            if (Lanes.Content.Globals.GetString("SHOW_CRITICAL_KILLS", "") == "1")
            {
                characterUI.CheckCriticals();
            }

            if (hintViewer)
            {
                hintViewer.Deactivate();
            }
        }
    }

    /// <summary>
    /// Waits timeToDie seconds, hides the tower, then clears the interrupt flag.
    /// </summary>
    private IEnumerator RemoveFromScene()
    {
        yield return new WaitForSeconds(timeToDie);

        gameObject.SetActive(false);
        if (animHasParams.Interrupt)
        {
            animator.SetBool(AnimParameter.Interrupt, false);
        }
    }

    /// <summary>
    /// Broadcasts the tower's object name, plus its team and lane when a model is bound; without a
    /// model it logs a warning and still broadcasts the name alone.
    /// </summary>
    private void DispatchTutorialEvent(MessengerEventsEnum e)
    {
        Parameters param = new Parameters();
        param.Add("name", gameObject.name);
        if (model != null)
        {
            param.Add("team", model.team.ToString());
            param.Add("lane", model.lane.ToString());
        }
        else
        {
            Debug.LogWarning(this.name + ".TowerView.DispatchTutorialEvent(" + e + ") : model == null");
        }
        Messenger<Parameters>.Broadcast(e,param);
    }

    /// <summary>
    /// The stun is shown through the Stun bool when the controller has it; separately, FixedUpdate
    /// keeps the turret from turning back to front while model.stunCooldown is positive.
    /// </summary>
    public void OnViewStunnedBegin(ViewEventArgs args)
    {
        if (animHasParams.Stun)
        {
            animator.SetBool(AnimParameter.Stun, true);
        }
    }

    /// <summary>
    /// Ending a stun also clears any interrupt that OnViewAttackIdle set.
    /// </summary>
    public void OnViewStunnedEnd(ViewEventArgs args)
    {
        if (animHasParams.Stun)
        {
            animator.SetBool(AnimParameter.Stun, false);
        }

        if (animHasParams.Interrupt)
        {
            animator.SetBool(AnimParameter.Interrupt, false);
        }
    }

    public void OnViewShovedBegin(ViewEventArgs args)
    {
    }

    public void OnViewShovedEnd(ViewEventArgs args)
    {
    }

    public void OnViewProjectileAborted(ViewEventArgs args)
    {
    }

    public void OnViewProjectile(ViewEventArgs args)
    {
    }

    /// <summary>
    /// Sets Interrupt only when the event carries a nonzero interrupt parameter; OnViewStart,
    /// OnViewStunnedEnd and RemoveFromScene clear it.
    /// </summary>
    public void OnViewAttackIdle(ViewEventArgs args)
    {
        if (animHasParams.Interrupt &&args.parameters != null && args.parameters.ContainsKey("interrupt") && args.parameters["interrupt"] != 0)
        {
            animator.SetBool(AnimParameter.Interrupt, true);
        }
    }

    public void OnViewRideEnd(ViewEventArgs args)
    {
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

    public void OnViewStatModifierEnd(ViewEventArgs args)
    {
    }

    public void OnViewSpawnedFrom(ViewEventArgs args)
    {
    }

    private void LateUpdate()
    {
        if (GameManager.Instance != null)
        {
            if ((checkCooldown -= Time.deltaTime) <= 0.0f)
            {
                // The direction argument is 1 for Red towers and -1 for any other team, passed
                // with the tower's position and lane.
                IEnumerable<GameObject> enemies = GameManager.Instance.TestInfluence(model, model.team, model.posx, model.lane, (model.team == PlayerTeam.Red ? 1 : -1), wakeUpDetector);

                bool anyHit = enemies.Any();

                // Only a change of state plays an animation. A sleeping tower with enemies in
                // range wakes and takes the first hit as its target, and an awake tower with none
                // in range sleeps and drops its target.
                if (anyHit && !awake)
                {
                    if (animHasParams.WakeUp)
                    {
                        animator.SetTrigger(AnimParameter.WakeUp);
                    }

                    awake = true;
                    target = enemies.First();
                }
                else if (!anyHit && awake)
                {
                    if (animHasParams.ToSleep)
                    {
                        animator.SetTrigger(AnimParameter.ToSleep);
                    }

                    awake = false;
                    target = null;
                }

                // Sleeping towers recheck every recheckTimeWakeUp (0.25 seconds by default), so
                // they wake quickly, and awake towers every recheckTimeSleep (1.5 seconds).
                checkCooldown = !awake ? recheckTimeWakeUp : recheckTimeSleep;
            }
        }
    }   
}
