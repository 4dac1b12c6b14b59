/*
 * Drives the visual and audio effects of one game unit in response to view events from its game
 * model: spawn and death effects, charging, hits, projectiles, ground effects, stun and shove HUD
 * indicators, and hooks. OnViewStart captures the model, assigns hit effect names from unit data
 * and sets a flag so PostStart runs on the next Update. Attack visuals are looked up through
 * GetAttackData from the power type and the chain depth carried in the event parameters.
 * OnViewCharge and OnViewProjectile spawn a projectile held in chargedProjectile and hand it off,
 * while OnViewAttack places hit effects on the target's own CharacterEffects. Particle and ground
 * effect lists collected during attacks are stopped and cleared on interrupts, on destruction and
 * after the game finishes.
 */
using UnityEngine;

using System.Collections;
using System.Linq;
using System.Collections.Generic;
using InGame.Utils;


public class CharacterEffects : UseViewEffectsData, Common.ViewInterface
{
    /// <summary>
    /// Set true in OnViewDestroyed and false in OnViewStart; an attacker's DoHit checks it before
    /// adding a hit effect to this unit.
    /// </summary>
    public bool isDestroyed { get; private set; }

    /// <summary>
    /// Sentinel hit effect name: DoHit turns it into an empty string, so an attack carrying it
    /// shows no hit effect instead of falling back to "hit".
    /// </summary>
    private const string EFFECT_NONE = "<none>";
    [Header("Regular attack")]
    public AttackData regular;

    [Header("Active powerup")]
    public AttackData powerup1;
    /// <summary>
    /// Indexed by depth - 1 in GetAttackData; depth 0 selects powerup1 itself.
    /// </summary>
    public List<AttackData> chainPowerup1;
    public Color spotlightColor = new Color(1f, 1f, 0f, 0.7f);
    public string shoveHUDEffect = "shove";
    public string spawnFX = "spawn";
    public string deathFx = "die";

    [Header("Automatic powerup")]
    public AttackData automatic;
    public List<AttackData> chainAutomatic;
    [Lanes.Comment(" ")]
    [Tooltip("Loaded when the unit is shoved")]
    public GameObject shoveEffect;

    private AnimBridge animBridge;
    private Common.GameObject model;
    /// <summary>
    /// Projectile spawned but not yet released; while it is set, SpawnProjectile returns without
    /// spawning another.
    /// </summary>
    private GameObject chargedProjectile;
    public string stunHUDEffect;

    /// <summary>
    /// Particle systems from hit effects spawned in DoHit; StopParticles stops them, and attack
    /// start and stop only forget them.
    /// </summary>
    private List<ParticleSystem> hitParticles = new List<ParticleSystem>();
    /// <summary>
    /// Ground effect instances from the latest DoGroundEffect call; the list is cleared, not
    /// destroyed, at each call.
    /// </summary>
    private List<GameObject> groundEffects = new List<GameObject>();
    /// <summary>
    /// Attacking as sampled in the last FixedUpdate; comparing it with the current Attacking gives
    /// the start and stop edges below.
    /// </summary>
    private bool prevAttacking;
    internal bool resetOriginalMaterialsOnPostStart;
    /// <summary>
    /// Set by OnViewStart and consumed by Update so PostStart runs once on the following frame.
    /// </summary>
    private bool postStart;
    /// <summary>
    /// True only on a rising edge: prevAttacking false while Attacking now reports true.
    /// </summary>
    private bool StartAttacking { get { return !prevAttacking && Attacking; } }
    private bool StopAttacking { get { return !Attacking && prevAttacking; } }
    /// <summary>
    /// Number of projectiles spawned; its parity picks anchor or anchorAlt, and it is reset when a
    /// projectile marked "last" is deployed.
    /// </summary>
    private int spawnedProjectiles;
    /// <summary>
    /// Targets this unit applied a hit effect to; StopParticles removes currentHitEffect from each.
    /// A target may appear more than once.
    /// </summary>
    private List<CharacterEffects> hitTargetsFx = new List<CharacterEffects>();
    /// <summary>
    /// Keeps Start from running twice, since OnViewStart calls it directly as well as Unity.
    /// </summary>
    private bool started = false;
    /// <summary>
    /// Particle systems whose duration plus startLifetime exceed this many seconds are sped up when
    /// stopped in StopParticles.
    /// </summary>
    public float longParticleThreshold = 3f;
    public float timeToCancelLongParticles = 1f;

    /// <summary>
    /// Hit effect name last applied by DoHit; empty when the latest hit produced none.
    /// </summary>
    private string currentHitEffect;

    /// <summary>
    /// Hit effect applied to this unit with endsWithModifier set; kept until viewEffect lists its
    /// name as finished.
    /// </summary>
    private struct HitEffect
    {
        public string fxName;
        public string powerId;

        public HitEffect(string fxName, string powerId)
        {
            this.fxName = fxName;
            this.powerId = powerId;
        }
    }

    private List<HitEffect> hitEffects = new List<HitEffect>();
    /// <summary>
    /// Chain depths read from ModelConnection; they pick which active and automatic attack carries
    /// the unit-data hit effect.
    /// </summary>
    private int powerupChainNumber;
    private int autoChainNumber;

    /// <summary>
    /// Caches AnimBridge and the chain depths once; the started flag makes repeated calls harmless.
    /// </summary>
    void Start()
    {
        if (!started)
        {
            animBridge = GetComponent<AnimBridge>();

            ModelConnection modelChoice = GetComponent<ModelConnection>();
            if (modelChoice)
            {
                powerupChainNumber = modelChoice.powerupChainNumber;
                autoChainNumber = modelChoice.autoChainNumber;
            }

            started = true;
        }
    }

    /// <summary>
    /// Runs a pending PostStart, then the base update, then drops tracked hit effects whose fx has
    /// finished.
    /// </summary>
    private void Update()
    {
        if (postStart)
        {
            PostStart();
            postStart = false;
        }

        base.Update();

        // Iterates backward so RemoveAt does not shift unvisited entries.
        for (int i = hitEffects.Count - 1; i >= 0; i--)
        {
            if (viewEffect.finishedFx.Contains(hitEffects[i].fxName))
            {
                hitEffects.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Samples Attacking once per physics step, so StartAttacking and StopAttacking stay true for
    /// all view events until the next step.
    /// </summary>
    private void FixedUpdate()
    {
        prevAttacking = Attacking;

        if (animBridge)
            animBridge.Attacking = prevAttacking;
    }

    /// <summary>
    /// Releases the view effect state when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        viewEffect.Dispose();
    }

    /// <summary>
    /// Resets state for a new view, assigns hit effect names from unit data and clears this
    /// player's HUD indicators; spawn effects wait for PostStart.
    /// </summary>
    public void OnViewStart(Common.ViewEventArgs args)
    {
        Start();
        isDestroyed = false;
        model = args.target;

        if (model != null && GameManager.Instance != null)
        {
            // Unit data is looked up by the model's stats name.
            Lanes.UnitData data = Lanes.Content.UnitsData[model.Stats.name];
            this.regular.HitEffect = data.regular_hit_fx;
            string hit = data.powerup_hit_fx;
            // Only the attack at powerupChainNumber keeps the unit's powerup hit fx; every other
            // active attack gets EFFECT_NONE. For example, powerupChainNumber 2 gives
            // chainPowerup1[1] the fx and powerup1 none. When the depth has no attack, nothing is
            // changed.
            var mainAttack = GetAttackData(Common.PowerType.Active, this.powerupChainNumber);
            if (mainAttack != null)
            {
                foreach (var fx in this.powerup1.AsSingleElement().Union(this.chainPowerup1).Where(fx => fx != null && fx != mainAttack))
                {
                    fx.HitEffect = EFFECT_NONE;
                }
                mainAttack.HitEffect = hit;
            }

            // Same selection as above for automatic attacks, using autoChainNumber.
            string hitAuto = data.auto_hit_fx;
            var mainAuto = GetAttackData(Common.PowerType.Automatic, this.autoChainNumber);
            if (mainAuto != null)
            {
                foreach (var fx in this.automatic.AsSingleElement().Union(this.chainAutomatic).Where(fx => fx != null && fx != mainAuto))
                {
                    fx.HitEffect = EFFECT_NONE;
                }
                mainAuto.HitEffect = hitAuto;
            }

            // HUD stun indicator is "freeze" when the powerup hit fx name contains freeze, frost
            // or froze; otherwise "stun".
            stunHUDEffect = "stun";
            if (hit.Contains("freeze") || hit.Contains("frost") || hit.Contains("froze"))
            {
                stunHUDEffect = "freeze";
            }

            var player = GameManager.Instance.GetPlayerInvoker();

            // HUD indicators are only reset for units owned by the local player.
            if (model.type == Common.GameObjectType.Unit && model.owner == player.owner)
            {
                var hud = Hud_HeroDeploy.Get(model.unitType);
                if (hud != null)
                {
                    hud.setStunEffect(string.Empty, 0.0f);
                    hud.setShoveEffect(string.Empty, 0.0f);
                }
            }
        }

        postStart = true;
        prevAttacking = false;
    }

    /// <summary>
    /// Optionally restores original materials, resets effects, then starts the spawn effect as the
    /// permanent effect; EffectName must be set before StartPermanentEffect.
    /// </summary>
    private void PostStart()
    {
        if (resetOriginalMaterialsOnPostStart)
        {
            ResetOriginalMaterials();
        }
        ResetFx();

        EffectName = spawnFX;
        StartPermanentEffect();
    }

    public void OnViewIdle(Common.ViewEventArgs args)
    {
        // Forgets the thrown hook without notifying it, so a later AbortHook does nothing for that
        // hook.
        thrownHook = null;
    }

    public void OnViewWalk(Common.ViewEventArgs args)
    {
    }

    public void OnViewTeleport(Common.ViewEventArgs args)
    {

    }

    /// <summary>
    /// Spawns the attack's ground effect either on every listed target or at one position chosen by
    /// spawnGroundEffectPosition, recording the instances for StopParticles.
    /// </summary>
    private void DoGroundEffect(AttackData data, Common.ViewEventArgs args)
    {
        groundEffects.Clear();
        if (data.groundEffect == null)
            return;

        if (data.spawnGroundEffectOnAllTargets)
        {
            // Reads target0, target1, and so on until a key is missing; keys target0 and target1
            // give two effects.
            for (int i = 0; args.parameters.Keys.Contains("target" + i); i++)
            {
                GameObject target = CoreGame.GameUtils.FindUnityGameObject((int)args.parameters["target" + i]);
                Vector3 position = target.transform.position;
                // When ViewSpeedFactor for the player's team is negative, the effect is rotated
                // 180 degrees about the vertical axis.
                GameObject fx = Instantiate(data.groundEffect, position, Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam()) >= 0 ? Quaternion.identity : Quaternion.AngleAxis(180f, Vector3.up)) as GameObject;
                fx.name = gameObject.name + "'s " + data.groundEffect.name.Replace("(Clone)", string.Empty);
                // Parented to the target so the effect moves with it.
                fx.transform.parent = target.transform;
                groundEffects.Add(fx);
            }
        }
        else
        {
            // Default position comes from the event's lane and position; Position mode keeps it
            // unchanged.
            Vector3 position = CoreGame.GameUtils.GetPosition(GameManager.Instance.Globals, args.position, args.lane);
            GameObject anchorObject = null;
            switch (data.spawnGroundEffectPosition)
            {
                case AttackData.GroundEffectPosition.Position:
                    break;
                case AttackData.GroundEffectPosition.Self:
                    position = transform.position;
                    anchorObject = gameObject;
                    break;
                // Anchors on the event target when found; otherwise the lane position is kept with
                // this unit's z.
                case AttackData.GroundEffectPosition.BestTarget:
                    if (args.target != null)
                        anchorObject = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
                    if (anchorObject)
                        position = anchorObject.transform.position;
                    else
                        position.z = transform.position.z;
                    break;
            }

            GameObject fx = Instantiate(data.groundEffect, position, Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam()) >= 0 ? Quaternion.identity : Quaternion.AngleAxis(180f, Vector3.up)) as GameObject;
            fx.name = gameObject.name + "'s " + data.groundEffect.name.Replace("(Clone)", string.Empty);
            // Short-circuit order means elasticTarget is only read for active powers with an
            // anchor; only then does the effect follow the anchor, otherwise it stays in world
            // space.
            if (args.powerType == Common.PowerType.Active && anchorObject != null && args.parameters["elasticTarget"] > 0f)
            {
                fx.transform.parent = anchorObject.transform;
            }
            groundEffects.Add(fx);
        }
    }

    public void OnViewDeploy(Common.ViewEventArgs args)
    {
        hitTargetsFx.Clear();
        groundEffects.Clear();
    }

    /// <summary>
    /// On an attack's rising edge, clears earlier attack effects; then spawns a projectile early
    /// when allowed, spawns the ground effect, sets the charge effect and may stop the permanent
    /// effect.
    /// </summary>
    public void OnViewCharge(Common.ViewEventArgs args)
    {
        if (StartAttacking)
        {
            if (animBridge)
                animBridge.ClearAttackFX();
            hitParticles.Clear();
        }

        // Depth is read as a float and truncated; missing parameters mean depth 0.
        int depth = (int)(args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0f : args.parameters["depth"]);
        AttackData attackData = GetAttackData(args.powerType, depth);

        // Signed distance to the target scaled by ViewSpeedFactor; zero when there is no target.
        float distance = (args.target != null ? (args.target.posx - model.posx) * Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam()) : 0f);
        Messages.UnitPower power = model.PowerupComponent != null ? model.PowerupComponent.GetPowerup(args.powerType, depth) : null;

        if (attackData != null)
        {
            // Spawns on charge only if the attack has a projectile, charge spawning or
            // projectileToDestination is enabled, and the absolute distance is at most
            // minimumProjectileDistance.
            if (attackData.projectile && (attackData.spawnProjectileOnCharge || (power != null && Common.Parameter.ParseBool(power.parameters, "projectileToDestination", false))) &&
                System.Math.Abs(distance) <= attackData.minimumProjectileDistance)
            {
                var parameters = power;
                SpawnProjectile(attackData, args, depth, null, parameters);
            }

            // Runs for any attack with data, whether or not a projectile was spawned.
            DoGroundEffect(attackData, args);

            if (!string.IsNullOrEmpty(attackData.chargeEffect))
            {
                EffectName = attackData.chargeEffect;
            }

            if (attackData.losePermanentEffect)
            {
                StopPermanentEffect();
            }
        }
    }

    /// <summary>
    /// Depth 0 returns the base attack, depths 1 to Count return chain[depth - 1], and any other
    /// depth returns null; with two chain entries, depth 3 gives null. StopFX relies on that null
    /// to end its walk.
    /// </summary>
    private AttackData GetAttackData(Common.PowerType type, int depth = 0)
    {
        if (type == Common.PowerType.Automatic)
        {
            return depth == 0 ? automatic : depth <= chainAutomatic.Count && depth >= 0 ? chainAutomatic[depth - 1] : null;
        }
        else if (type == Common.PowerType.Active)
        {
            return depth == 0 ? powerup1 : depth <= chainPowerup1.Count && depth >= 0 ? chainPowerup1[depth - 1] : null;
        }
        else if (type == Common.PowerType.None)
        {
            return regular;
        }
        return null;
    }

    public void OnViewAttack(Common.ViewEventArgs args)
    {
        DoHit(args);
    }

    public void OnViewDamaged(Common.ViewEventArgs args)
    {
    }


    /// <summary>
    /// Listens for game finish only while enabled, so a disabled unit misses the event.
    /// </summary>
    private void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinish);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinish);
    }

    private void OnGameFinish()
    {
        StartCoroutine(DelayedOnGameFinish());
    }

    /// <summary>
    /// WaitForSeconds uses scaled time; afterwards frames are skipped until timeScale is exactly 1
    /// before effects are stopped.
    /// </summary>
    private IEnumerator DelayedOnGameFinish()
    {
        yield return new WaitForSeconds(1.0f);
        do
        {
            yield return null;
        }
        while (Time.timeScale != 1.0f);
        StopFX();
    }

    /// <summary>
    /// Ends an attack: a real interrupt stops particles, the falling edge forgets attack effects,
    /// trackers release the hit anchor after half a second, and an unused held projectile is
    /// cleaned.
    /// </summary>
    public void OnViewAttackIdle(Common.ViewEventArgs args)
    {
        bool interrupt = false, fakeInterrupt = false;
        if (args.parameters != null)
        {
            // A parameter counts as set only when present and nonzero; fakeInterrupt suppresses
            // the stop.
            interrupt = args.parameters.ContainsKey("interrupt") && args.parameters["interrupt"] != 0f;
            fakeInterrupt = args.parameters.ContainsKey("fakeInterrupt") && args.parameters["fakeInterrupt"] != 0f;
        }
        if (interrupt && !fakeInterrupt)
            StopParticles();

        if (StopAttacking)
        {
            hitParticles.Clear();
            if (animBridge)
                animBridge.ClearAttackFX();
        }

        float depth = args.parameters == null || !args.parameters.ContainsKey("depth") ? 0f : args.parameters["depth"];
        AttackData attackData = GetAttackData(args.powerType, (int)depth);
        if (attackData != null)
        {
            foreach (var track in attackData.trackHitAnchor.Where(o => o))
            {
                track.ClearTrackedAfter(0.5f);
            }

            foreach (var look in attackData.lookAtHitAnchor.Where(o => o))
            {
                look.ClearTrackedAfter(0.5f);
            }
        }

        CleanProjectile();
    }

    /// <summary>
    /// Stops particles and releases trackers immediately for every chain depth of active and
    /// automatic attacks, plus the regular attack.
    /// </summary>
    private void StopFX()
    {
        StopParticles();
        var powers = LinqEx.Sequence(new Common.PowerType[] { Common.PowerType.Active, Common.PowerType.Automatic, Common.PowerType.None });
        foreach (var power in powers)
        {
            AttackData attackData;

            int depth = 0;
            switch (power)
            {
                case Common.PowerType.Active:
                case Common.PowerType.Automatic:
                    // Post-increment calls depth 0, 1, 2 and so on; with two chain entries depths
                    // 0 to 2 are handled and depth 3 ends the loop.
                    while ((attackData = GetAttackData(power, depth++)) != null)
                    {
                        foreach (var track in attackData.trackHitAnchor.Where(o => o))
                        {
                            track.ClearTrackedAfter(0.0f);
                        }

                        foreach (var look in attackData.lookAtHitAnchor.Where(o => o))
                        {
                            look.ClearTrackedAfter(0.0f);
                        }
                    }
                    break;
                default:
                    attackData = GetAttackData(power, 0);
                    foreach (var track in attackData.trackHitAnchor.Where(o => o))
                    {
                        track.ClearTrackedAfter(0.0f);
                    }

                    foreach (var look in attackData.lookAtHitAnchor.Where(o => o))
                    {
                        look.ClearTrackedAfter(0.0f);
                    }
                    break;
            }
        }
        CleanProjectile();
    }

    /// <summary>
    /// Stops attack effects, hit particles and ground effect particles, then removes the current
    /// hit effect from every target it was applied to.
    /// </summary>
    private void StopParticles()
    {
        if (animBridge)
        {
            animBridge.StopAttackFX();
        }

        // Union drops duplicates between the child and self particle lists.
        var allParticles = hitParticles
            .Union(groundEffects.Where(o => o).SelectMany(fx => fx.GetComponentsInChildren<ParticleSystem>(true)))
            .Union(groundEffects.Where(o => o).SelectMany(fx => fx.GetComponents<ParticleSystem>()));

        foreach (var p in allParticles)
        {
            if (p != null)
            {
                // Turning off looping and calling Stop lets existing particles finish instead of
                // vanishing.
                p.loop = false;
                p.Stop();
                if (timeToCancelLongParticles > 0f && p.duration + p.startLifetime > longParticleThreshold)
                {
                    // Speeds playback so remaining lifetime ends in about
                    // timeToCancelLongParticles seconds: startLifetime 5, time 1 and a cancel time
                    // of 1 give at least speed 4.
                    p.playbackSpeed = Mathf.Max(p.playbackSpeed, (p.startLifetime - p.time) / timeToCancelLongParticles);
                }
            }
        }

        hitParticles.Clear();
        groundEffects.Clear();

        // Only the latest hit effect name is removed from targets.
        if (!string.IsNullOrEmpty(this.currentHitEffect))
        {
            foreach (var fx in hitTargetsFx.Where(fx => fx != null))
            {
                fx.viewEffect.Remove(this.currentHitEffect, true);
            }
        }
    }

    /// <summary>
    /// Destroys the held projectile only when it has a ProjectileController that is disabled.
    /// </summary>
    private void CleanProjectile()
    {
        if (chargedProjectile)
        {
            var projectileController = chargedProjectile.GetComponent<ProjectileController>();
            if (projectileController && !projectileController.enabled)
            {
                DestroyProjectile();
            }
        }
    }

    /// <summary>
    /// Places the attack's hit effect at the target's hit anchor, plays the hit sound, points
    /// trackers at the anchor and adds a named hit effect to the target's CharacterEffects.
    /// </summary>
    private void DoHit(Common.ViewEventArgs args)
    {
        int depth = (int)(args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0f : args.parameters["depth"]);
        AttackData attackData = GetAttackData(args.powerType, depth);

        GameObject target = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
        if (attackData == null || target == null)
            return;

        CharacterEffects targetFx = target.GetComponent<CharacterEffects>();
        // Uses the target's named hit anchor when it has CharacterEffects, else its root
        // transform.
        Transform hitAnchorTransform = targetFx ? targetFx.GetAnchor(attackData.hitAnchor) : target.transform;
        if (attackData.hit != null)
        {
            if (hitAnchorTransform == null)
                hitAnchorTransform = target.transform;

            Vector3 position = hitAnchorTransform.position;
            // On the root transform the effect is lifted 4 units.
            if (hitAnchorTransform == target.transform)
            {
                position += Vector3.up * 4.0f;
            }

            GameObject fx = Instantiate(attackData.hit, position, Quaternion.identity) as GameObject;
            fx.transform.parent = hitAnchorTransform.transform;
            fx.transform.localScale = attackData.hitUseScale ? hitAnchorTransform.transform.localScale : Vector3.one;
            fx.name = "FX-Hit - " + attackData.hit;

            var particles = fx.GetComponentsInChildren<ParticleSystem>(true);
            hitParticles.AddRange(particles);

            // Detached so it keeps its own rotation, while Follow keeps it on the anchor.
            if (attackData.hitRotationIndependent)
            {
                fx.transform.SetParent(null);

                NGUITools.AddMissingComponent<Follow>(fx).follow = hitAnchorTransform;
            }
        }

        if (attackData.hitSound != null && SoundSettings.GetSoundLevel() > 0f)
        {
            // Prefers the attack's audio source, else the first AudioSource in children; nothing
            // plays when sound is off.
            var source = attackData.hitAudioSource ?? GetComponentInChildren<AudioSource>();
            if (source)
                source.PlayOneShot(attackData.hitSound);
        }

        foreach (var track in attackData.trackHitAnchor.Where(o => o))
        {
            track.Tracked = hitAnchorTransform;
        }

        foreach (var look in attackData.lookAtHitAnchor.Where(o => o))
        {
            look.Tracked = hitAnchorTransform;
        }

        this.currentHitEffect = string.Empty;
        if (targetFx && !targetFx.isDestroyed)
        {
            // EFFECT_NONE gives empty, a null or empty name gives "hit", otherwise the attack's
            // own name.
            this.currentHitEffect = attackData.HitEffect == EFFECT_NONE ? string.Empty : !string.IsNullOrEmpty(attackData.HitEffect) ? attackData.HitEffect : "hit";

            // Names containing stun or freeze are skipped while the target has unstoppableTime
            // above zero.
            if (!string.IsNullOrEmpty(this.currentHitEffect) &&
                !(args.target.LivingComponent != null && args.target.LivingComponent.unstoppableTime > 0.0f && (currentHitEffect.Contains("stun") || currentHitEffect.Contains("freeze"))))
            {
                targetFx.AddHitEffect(this.currentHitEffect, args.powerId, attackData.hitFxEndsWithModifier);

                hitTargetsFx.Add(targetFx);
            }
        }
    }

    /// <summary>
    /// Ends hooks, kills effects, stops every child particle system, clears this player's HUD
    /// indicators, plays the death effect and destroys a held projectile.
    /// </summary>
    public void OnViewDestroyed(Common.ViewEventArgs args)
    {
        isDestroyed = true;

        FinishHooks();

        viewEffect.KillFx(0);
        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem particle in particles)
        {
            particle.Stop();
        }

        if (model != null && model.type == Common.GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            var hud = Hud_HeroDeploy.Get(model.unitType);
            if (hud != null)
            {
                hud.setStunEffect(string.Empty, 0.0f);
                hud.setShoveEffect(string.Empty, 0.0f);
            }
        }

        EffectName = deathFx;
        DestroyProjectile();
    }

    /// <summary>
    /// Aborts this unit's thrown hook; for the local player's units, shows a shove or stun HUD
    /// indicator taken from the event target's CharacterEffects, falling back to "shove" or "stun".
    /// </summary>
    public void OnViewStunnedBegin(Common.ViewEventArgs args)
    {
        AbortHook();

        if (model.type == Common.GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            var hud = Hud_HeroDeploy.Get(model.unitType);
            if (hud == null)
                return;

            GameObject target = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
            if (target == null)
                return;

            CharacterEffects targetFx = target.GetComponent<CharacterEffects>();
            if (targetFx == null)
                return;

            // Expects "shove" and "time" parameters; a shove value above zero picks the shove
            // indicator.
            bool shove = args.parameters["shove"] > 0f;
            float time = args.parameters["time"];
            if (shove)
            {
                var shoveFx = !string.IsNullOrEmpty(targetFx.shoveHUDEffect) ? targetFx.shoveHUDEffect : "shove";
                hud.setShoveEffect(shoveFx, time);
            }
            else
            {
                var stunFx = !string.IsNullOrEmpty(targetFx.stunHUDEffect) ? targetFx.stunHUDEffect : "stun";
                hud.setStunEffect(stunFx, time);
            }
        }
    }

    /// <summary>
    /// Clears both HUD indicators for the local player's units.
    /// </summary>
    public void OnViewStunnedEnd(Common.ViewEventArgs args)
    {
        if (model.type == Common.GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            var hud = Hud_HeroDeploy.Get(model.unitType);
            if (hud == null)
                return;
            hud.setStunEffect(string.Empty, 0.0f);
            hud.setShoveEffect(string.Empty, 0.0f);
        }
    }

    /// <summary>
    /// Hooks attached to this unit; notified on shove start, and ended and cleared by FinishHooks.
    /// </summary>
    private List<Hook> hooks = new List<Hook>();
    public void AddHook(Hook hook)
    {
        hooks.Add(hook);
    }

    /// <summary>
    /// Hook component of the projectile this unit threw, set in SpawnProjectile.
    /// </summary>
    private Hook thrownHook = null;
    /// <summary>
    /// Spawns the shove effect at anchorTargetHit, or 4 units up at this unit, destroys it after
    /// the "time" parameter, and tells each attached hook.
    /// </summary>
    public void OnViewShovedBegin(Common.ViewEventArgs args)
    {
        if (shoveEffect != null)
        {
            GameObject fx = Instantiate(shoveEffect, anchorTargetHit ? ((Component)anchorTargetHit).transform.position : new Vector3(transform.position.x, 4.0f, transform.position.z), Quaternion.identity) as GameObject;
            fx.transform.SetParent(anchorTargetHit ? ((Component)anchorTargetHit).transform : transform);
            Destroy(fx, args.parameters["time"]);
        }

        foreach (Hook hook in hooks)
        {
            hook.OnViewShovedBegin(this);
        }
    }

    public void OnViewShovedEnd(Common.ViewEventArgs args)
    {
        FinishHooks();
    }

    public void OnViewProjectileAborted(Common.ViewEventArgs args)
    {
        AbortHook();
    }

    /// <summary>
    /// Sends the hook a begin with no target followed by an end, then forgets it.
    /// </summary>
    private void AbortHook()
    {
        if (thrownHook)
        {
            thrownHook.OnViewShovedBegin(null);
            thrownHook.OnViewShovedEnd();
            thrownHook = null;
        }
    }

    /// <summary>
    /// Ends every attached hook and empties the list so each is ended once.
    /// </summary>
    private void FinishHooks()
    {
        foreach (Hook hook in hooks)
        {
            hook.OnViewShovedEnd();
        }
        hooks.Clear();
    }

    public void OnViewProjectile(Common.ViewEventArgs args)
    {
        int depth = (int)(args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0f : args.parameters["depth"]);
        AttackData attackData = GetAttackData(args.powerType, depth);
        DeployProjectile(attackData, args);
        CleanProjectile();
    }

    /// <summary>
    /// Returns false with no projectile, during rewind, or when the target is closer than
    /// minimumProjectileDistance. Otherwise it spawns a projectile, unless one spawned on charge is
    /// still held, and sets up its controller.
    /// </summary>
    private bool DeployProjectile(AttackData attackData, Common.ViewEventArgs args)
    {
        if (attackData.projectile == null)
        {
            return false;
        }

        if (GameManager.Instance && GameManager.Instance.IsRewind())
            return false;

        GameObject target = args.target == null ? null : CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);

        if (target != null)
        {
            float distance = (args.target.posx - model.posx) * Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam());
            if (System.Math.Abs(distance) < attackData.minimumProjectileDistance)
            {
                return false;
            }
        }

        int depth = (int)(args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0f : args.parameters["depth"]);
        SpawnProjectile(attackData, args, depth, target);

        bool lastProjectile = args.parameters != null && args.parameters.ContainsKey("last") && args.parameters["last"] > 0f;
        if (chargedProjectile)
        {
            bool chainProjectile = args.parameters != null && args.parameters.ContainsKey("chain") && args.parameters["chain"] > 0f;
            // Without a target, the data aims at the event's lane and position.
            ProjectileData projectileData = target == null ? new ProjectileData(args, gameObject, args.lane, args.position) : new ProjectileData(args, gameObject, target, args.target);

            var projectileController = chargedProjectile.GetComponent<ProjectileController>();
            if (projectileController)
                projectileController.Setup(projectileData);

            // A chain projectile that is not the last stays held, so later spawns are blocked
            // until the last one releases it.
            if (!chainProjectile || (chainProjectile && lastProjectile != false))
                chargedProjectile = null;
        }
        if (lastProjectile)
        {
            spawnedProjectiles = 0;
        }
        return true;
    }

    private void SpawnProjectile(AttackData attackData, Common.ViewEventArgs args, int depth, GameObject target = null, Messages.UnitPower power = null)
    {
        if (attackData.projectile == null)
        {
            return;
        }

        if (chargedProjectile != null)
        {
            return;
        }
        // Repeat index of the projectile; missing parameters mean 0.
        int repeat = (int)(args.parameters == null || !args.parameters.Keys.Contains("repeat") ? 0f : args.parameters["repeat"]);

        // With a power, unit "archer", power "p1", depth 1, repeat 2 and projectile "arrow" give
        // "proj_archer_p1.1x2_arrow"; without one, "proj_archer_ATK_arrow".
        string name = string.Format(
            power != null ? "proj_{0}_{1}.{2}x{3}_{4}" : "proj_{0}_{1}_{4}", 
            model.Stats.name, power != null ? power.id : "ATK", depth, repeat, attackData.projectile.name
        );

        bool fastForwarding = GameManager.Instance.GetSimulation().fastForwarding;
        // While fast-forwarding, an existing object with the same name skips the spawn.
        if (fastForwarding && GameObject.Find(name)) {
            return;
        }

        // Even counts use anchor or this transform; odd counts use anchorAlt when set. Counts 0
        // and 1 give anchor, then anchorAlt.
        Transform anchor = ((spawnedProjectiles & 1) != 1 || attackData.anchorAlt == null) ? (attackData.anchor != null ? attackData.anchor : transform) : attackData.anchorAlt;

        spawnedProjectiles++;

        chargedProjectile = Instantiate(attackData.projectile, anchor.position, transform.rotation) as GameObject;
        chargedProjectile.name = name;

        bool toDestination = power != null && Common.Parameter.ParseBool(power.parameters, "projectileToDestination", false);

        if (power == null || !toDestination)
        {
            NGUITools.AddMissingComponent<ProjectileController>(chargedProjectile);
        }
        else
        {
            var projectileToDestination = NGUITools.AddMissingComponent<ProjectileToDestination>(chargedProjectile);
            // The first repeat waits power.charge and later ones repeat_cooldown; only the first
            // gets the extra delayFirstProjToDest.
            float cooldown = repeat == 0 ? power.charge : Common.Parameter.ParseFloat(power.parameters, "repeat_cooldown");
            projectileToDestination.Setup(cooldown, GameManager.Instance.Globals, gameObject, model, Common.DestinationUtils.CalculateDestination(GameManager.Instance.Globals, Common.ContentParser.ParseDestinationParameters(power.parameters), model));
            if (repeat == 0)
                projectileToDestination.timeOffset += Common.Parameter.ParseFloat(power.parameters, "delayFirstProjToDest", 0f);
        }

        thrownHook = chargedProjectile.GetComponent<Hook>();
        if (thrownHook)
        {
            thrownHook.SetLooseEnd(anchor);
            thrownHook.Hooking = target;
            thrownHook.hookThrower = GetComponent<MinionView>();
        }

        if (target != null)
        {
            // Needs a "speed" parameter: a distance of 10 and speed 4 give 0.8 * 10 / 4 = 2
            // seconds, capping each move duration.
            float duration = 0.8f * Mathf.Abs(chargedProjectile.transform.position.x - target.transform.position.x) / args.parameters["speed"];
            foreach (var move in chargedProjectile.GetComponentsInChildren<MoveLocalPosition>())
            {
                move.duration = Mathf.Min(move.duration, duration);
            }
        }

        // Destination projectiles are not held, so they never block spawns or get cleaned here.
        if (toDestination)
        {
            chargedProjectile = null;
        }
    }

    private void DestroyProjectile()
    {
        if (chargedProjectile != null)
        {
            Destroy(chargedProjectile);
            chargedProjectile = null;
        }
    }

    public void OnViewRideEnd(Common.ViewEventArgs args)
    {

    }

    public void OnViewEvadeBegin(Common.ViewEventArgs args) { }

    public void OnViewEvadeEnd(Common.ViewEventArgs args) { }

    public void OnViewBonusActivate(Common.ViewEventArgs args) { }

    public void OnViewSpawnedFrom(Common.ViewEventArgs args) { }

    public void OnRemoved() { }

    /// <summary>
    /// True when the model's attack or powerup component reports attacking; false without a model.
    /// </summary>
    public bool Attacking
    {
        get
        {
            return model != null && ((model.AttackComponent != null && model.AttackComponent.Attacking) || model.PowerupComponent != null && model.PowerupComponent.Attacking);
        }
    }

    /// <summary>
    /// Plays the named effect; with endsWithModifier it is also tracked under powerId until Update
    /// sees it finished.
    /// </summary>
    internal void AddHitEffect(string fxName, string powerId, bool endsWithModifier)
    {
        this.EffectName = fxName;
        if (endsWithModifier)
        {
            hitEffects.Add(new HitEffect(fxName, powerId));
        }
    }
}
