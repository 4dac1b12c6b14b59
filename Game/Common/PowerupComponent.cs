/*
 * Runs a unit's active and automatic powers as a frame-timed state machine. Charge picks targets
 * and starts charging, and Update deploys the power when nextStateFrame is reached. After
 * recovering, the power repeats, moves on to the next power in its chainPower chain, or returns to
 * Idle. Deploy work goes to a helper for each action, such as ProjectilePowerup, and that helper
 * returns the next State. Update never advances Deploying; OnShoveFinished and
 * OnProjectileRiddenDeath move it to Recovering. Active powers drain mana from the owning player's
 * invoker and start a cooldown, which Interrupt, or a hit on a waiting projectile power, can give
 * back.
 */
using System;
using InGame;
using InGame.Utils;
using System.Linq;
using System.Collections.Generic;

namespace Common
{
    public class PowerupComponent : Component
    {
        /// <summary>
        /// Charging and Recovering end when the frame reaches nextStateFrame. Deploying is not
        /// timed by Update and waits for a shove or a ridden projectile to end.
        /// </summary>
        public enum State
        {
            Idle,
            Charging,
            Recovering,
            Deploying,
        }

        /// <summary>
        /// One flag per power: the active chain comes first and the automatic chain follows at
        /// offset powerDepth. CurrentPowerHalts reads it.
        /// </summary>
        bool[] halting;
        /// <summary>
        /// Set by a selfDestruct power when it deploys; the unit then dies at the end of recovery,
        /// or when interrupted.
        /// </summary>
        public bool mustDieAfterPowerup;
        /// <summary>
        /// Taken from the power's shove_wait parameter at deploy; while it is true the power stays
        /// Deploying until OnShoveFinished.
        /// </summary>
        public bool waitForShove;

        private Simulation simulation;
        private GameObject gameObject;
        /// <summary>
        /// Looked up in OnAdded among this team's invokers by playerId. While it is null, Charge
        /// skips the mana check and the drain.
        /// </summary>
        private GameObject invoker;
        private Messages.UnitDescription unitDescription;
        internal int playerId;

        /// <summary>
        /// Which chain is running; None until the first successful Charge, and left unchanged when
        /// the power ends.
        /// </summary>
        private PowerType currentPowerup;

        private State state;
        /// <summary>
        /// Frame at which the current Charging or Recovering phase ends. Frames are 0.04 seconds
        /// apart.
        /// </summary>
        private int nextStateFrame;
        /// <summary>
        /// First frame at which an active power may be charged again; a refund sets it to 0, so the
        /// power is free at once.
        /// </summary>
        private int nextCooldownFrame;
        /// <summary>
        /// Frame after which a first charge can no longer be interrupted; -1 means there is no such
        /// limit.
        /// </summary>
        private int noReturnFrame;
        /// <summary>
        /// Position in the running chain: 0 for the root power, plus one for each chained power
        /// reached.
        /// </summary>
        private int depth;

        /// <summary>
        /// repeatCount counts the deploys of the current power, and repeat, read from its "repeat"
        /// parameter, caps them.
        /// </summary>
        private int repeatCount;
        private int repeat;
        /// <summary>
        /// Last value parsed from "requireTarget"; Repeat reuses it for the power it repeats.
        /// </summary>
        private bool requireTarget;
        /// <summary>
        /// Seconds between repeated charges, read from "repeat_cooldown".
        /// </summary>
        private float repeatCooldown;
        /// <summary>
        /// Number of powers in the active chain; it is also the offset of the automatic chain's
        /// flags in halting.
        /// </summary>
        private int powerDepth;
        /// <summary>
        /// Ids of the targets picked at charge time; InternalDeploy resolves them and then clears
        /// the list.
        /// </summary>
        private List<int> targets = new List<int>();

        private Messages.Destination savedDestination = new Messages.Destination(); // only for storing place trap destination


        /// <summary>
        /// Builds the halting table once from the unit description; the invoker is found later, in
        /// OnAdded.
        /// </summary>
        public PowerupComponent(GameObject gameObject, Simulation simulation, Messages.UnitDescription unitDescription, int playerId)
        {
            this.simulation = simulation;
            this.gameObject = gameObject;
            this.unitDescription = unitDescription;

            var activeChain = unitDescription.active.GetChain(p => p.chainPower);
            var automaticChain = unitDescription.automatic.GetChain(p => p.chainPower);

            // In the halting array below, a null entry or a power without a "halt" parameter
            // counts as halting.
            powerDepth = activeChain.Count();
            // Concat keeps every entry, so a power object that appears in both chains gets one
            // flag per chain and the automatic offset stays at powerDepth.
            halting = activeChain.Concat(automaticChain).Select(p => p == null || Parameter.ParseBool(p.parameters, "halt", true)).ToArray();
            this.playerId = playerId;
        }

        public override void OnAdded ()
        {
            // Only looked up once, so a later OnAdded keeps the invoker it already has;
            // FirstOrDefault leaves it null when no invoker matches.
            if (invoker == null)
            {
                invoker = simulation.GetObjectsByType(GameObjectType.Invoker, gameObject.team).Where(o => o.SummonerComponent.playerId == playerId).FirstOrDefault();
            }
        }

        /// <summary>
        /// With an active chain of 2 and an automatic power at depth 1, the index read is 2 + 1 =
        /// 3.
        /// </summary>
        public bool CurrentPowerHalts
        {
            get
            {
                switch (currentPowerup)
                {
                    case PowerType.None:
                        return false;
                    case PowerType.Active:
                        return halting[depth];
                    case PowerType.Automatic:
                        return halting[powerDepth + depth];
                }
                return false;
            }
        }

        /// <summary>
        /// True only while a power is in use and that power's flag asks for a halt.
        /// </summary>
        public bool Halting { get { return Attacking && CurrentPowerHalts; } }

        public bool Attacking { get { return state == State.Charging || state == State.Deploying || state == State.Recovering; } }

        /// <summary>
        /// Unlike Attacking, this leaves out Recovering.
        /// </summary>
        public bool Launching { get { return state == State.Charging || state == State.Deploying; } }

        public bool Charging { get { return state == State.Charging; } }

        /// <summary>
        /// If the power is still Deploying, recovery starts with the current power's recover time;
        /// in any other state the call does nothing.
        /// </summary>
        internal void OnProjectileRiddenDeath()
        {
            if (state == State.Deploying)
            {
                var currentPower = GetPowerup (currentPowerup, depth);

                nextStateFrame = FutureFrame (currentPower.recover);
                state = State.Recovering;
            }
        }

        /// <summary>
        /// Does nothing unless the power is Deploying and still waiting, so a second call is
        /// ignored.
        /// </summary>
        internal void OnShoveFinished()
        {
            if (state == State.Deploying && waitForShove)
            {
                waitForShove = false;
                var currentPower = GetPowerup (currentPowerup, depth);
                nextStateFrame = FutureFrame (currentPower.recover);
                state = State.Recovering;
            }
        }

        /// <summary>
        /// Truncates to whole frames: 0.5 seconds is 12.5 frames, which becomes 12 frames after the
        /// current one.
        /// </summary>
        private int FutureFrame(float time)
        {
            return simulation.GetFrame() + (int)(time/0.04f);
        }

        /// <summary>
        /// Returns true after stopping a running power and going Idle, and false when nothing runs.
        /// A refused interrupt also returns false, but sets fakeInterrupt first.
        /// </summary>
        internal bool Interrupt(ref bool fakeInterrupt)
        {
            if (Attacking)
            {
                // The AutomaticComponent is told before the no-return check, so it is told even
                // when the interrupt is then refused.
                if (currentPowerup == PowerType.Automatic && gameObject.AutomaticComponent != null)
                {
                    gameObject.AutomaticComponent.Interrupt();
                }

                // Only the first charge of the root power can be refunded or refused; after any
                // deploy, or during a chained charge, the interrupt goes ahead without a refund.
                if (state == State.Charging && depth == 0 && repeatCount == 0)
                {
                    // If noReturn is 0.5 seconds and the charge starts at frame 100, noReturnFrame
                    // is 112: an interrupt at frame 111 refunds, and one at frame 112 is refused.
                    if (noReturnFrame < 0 || simulation.GetFrame() < noReturnFrame)
                    {
                        var power = GetPowerup(currentPowerup, depth);
                        // Only an active power drained mana and set the cooldown, so only it is
                        // refunded. The invoker may be missing.
                        if (currentPowerup == PowerType.Active)
                        {
                            if (invoker != null) invoker.ManaComponent.IncreaseMana(power.cost);
                            nextCooldownFrame = 0;
                        }
                    }
                    else
                    {
                        fakeInterrupt = true;
                        return false;
                    }
                }
                
                depth = 0;
                state = State.Idle;
                
                // A self-destructing power kills the unit even when it is interrupted.
                if (mustDieAfterPowerup)
                {
                    Die();
                }
                
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Idle and Deploying do nothing here; Charge, SetState and the outside callbacks move them
        /// on.
        /// </summary>
        public override void Update(float deltaTime)
        {
            switch (state)
            {
                case State.Idle:
                    break;

                case State.Charging:
                    if (simulation.GetFrame() >= nextStateFrame)
                    {
                        var currentPower = GetPowerup (currentPowerup, depth);
                        // Raised before the deploy, so the deploy event already carries a count
                        // that includes this deploy.
                        repeatCount++;
                        // The result is the helper's next state, made Deploying when the power has
                        // shove_wait.
                        state = InternalDeploy (currentPower, currentPowerup);
                        
                        if (Parameter.ParseBool(currentPower.parameters, "selfDestruct"))
                        {
                            mustDieAfterPowerup = true;
                        }
                        noReturnFrame = -1;

                        bool repeating = false;
                        // Repeats are tried here only when the deploy finished at once. With
                        // repeat 2, the first deploy makes repeatCount 1 and Repeat recharges; the
                        // second makes it 2, and recovery follows.
                        if (state == State.Recovering && repeatCount < repeat)
                        {
                            repeating  = Repeat ();
                        }
                        
                        // A successful Repeat has already set the timer from repeat_cooldown and
                        // put the state back to Charging, so recover time is only set otherwise.
                        if (!repeating)
                        {
                            nextStateFrame = FutureFrame (currentPower.recover);
                        }
                    }
                    break;

                // Once no repeat runs, either because the limit is reached or because Repeat found
                // no required target, the next power in the chain is tried, and it must find
                // targets if it sets requireTarget.
                case State.Recovering:
                    if (simulation.GetFrame() >= nextStateFrame)
                    {
                        if (mustDieAfterPowerup)
                        {
                            Die();
                        }
                        else if (repeatCount >= repeat || !Repeat())
                        {
                            // Depth + 1 is the chained power; GetPowerup returns null past the end
                            // of the chain.
                            var power = GetPowerup (currentPowerup, depth + 1);
                            bool chained = false;

                            if (power != null)
                            {
                                var affected = GetAffected (power);
                                requireTarget = Parameter.ParseBool(power.parameters, "requireTarget");
                                if (!requireTarget || affected.Any())
                                {
                                    chained = true;
                                    depth++;
                                    nextStateFrame = simulation.GetFrame () + (int)(power.charge / 0.04f);
                                    noReturnFrame = power.noReturn <= 0 ? -1 : FutureFrame(power.noReturn);
                                    // SetupFirstRepeat sets repeatCount back to 0, so each chained
                                    // power counts its own repeats.
                                    SetupFirstRepeat (power);
                                    ChargeWithTargets (affected, power);
                                    DispatchChargeEvent (power, affected, currentPowerup);
                                }
                            }

                            // When there is no chained power, or none with its required targets,
                            // the attack ends at depth 0 and the view gets OnViewAttackIdle.
                            if (!chained)
                            {
                                depth = 0;
                                state = State.Idle;
                                ViewEventArgs viewData;
                                viewData = new ViewEventArgs
                                {
                                    type = "OnViewAttackIdle",
                                    powerType = currentPowerup,
                                    parameters = new Dictionary<string, float>()
                                    {
                                        { "depth", 0 }
                                    }
                                };
                                gameObject.DispatchEvent (viewData);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Repeats the current powerup
        /// </summary>
        /// <returns><c>true</c>, if execution was repeated, <c>false</c> otherwise.</returns>
        private bool Repeat()
        {
            // Recharges the same power at the same depth with fresh targets. The charge lasts
            // repeat_cooldown, not the power's charge time, and requireTarget keeps its last
            // parsed value.
            var power = GetPowerup (currentPowerup, depth);
            var affected = GetAffected (power);
            if (!requireTarget || affected.Any())
            {
                nextStateFrame = FutureFrame (repeatCooldown);
                // ChargeWithTargets puts the state back to Charging; when the power's own charge
                // is 0 or less, it also runs Update straight away.
                ChargeWithTargets (affected, power);
                DispatchChargeEvent (power, affected, PowerType.Active);
                return true;
            }
            return false;
        }

        /// <summary>
        /// State and flag are reset before GameUtils.OnUnitDied runs, so a later Interrupt finds no
        /// attack and cannot call Die again.
        /// </summary>
        private void Die()
        {
            var hitParams = new Messages.HitParams();
            var attackContext = new AttackContext(null, gameObject, simulation, hitParams, null);
            
            depth = 0;
            state = State.Idle;
            mustDieAfterPowerup = false;
            
            GameUtils.OnUnitDied (attackContext);
        }

        /// <summary>
        /// Starts a power from its root and returns whether it started. A unit with stunCooldown
        /// above 0 starts nothing. An automatic power needs Idle; an active one may also replace a
        /// running automatic power once its cooldown is over. On a false return, state, mana and
        /// cooldown are left as they were.
        /// </summary>
        public bool Charge(PowerType powerupType)
        {
            if (gameObject.stunCooldown > 0)
            {
                return false;
            }
            if (state == State.Idle && powerupType == PowerType.Automatic)
            {
                var power = GetPowerup (powerupType);

                if (power == null)
                {
                    return false;
                }

                var affected = GetAffected (power);
                requireTarget = Parameter.ParseBool(power.parameters, "requireTarget");
                if (!requireTarget || affected.Any())
                {

                    currentPowerup = powerupType;
                    depth = 0;

                    SetupFirstRepeat (power);

                    nextStateFrame = FutureFrame (power.charge);
                    noReturnFrame = power.noReturn <= 0 ? -1 : FutureFrame(power.noReturn);
                    ChargeWithTargets (affected, power);
                    DispatchChargeEvent (power, affected, powerupType);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (powerupType == PowerType.Active && CanDeployActive())
            {
                var power = GetPowerup (powerupType);


                // True only when this unit is the invoker itself; the value is passed on to the
                // mana check.
                bool hasInvokerAnimation = (gameObject == invoker);
                var invokerMana = invoker != null ? invoker.ManaComponent : null;

                if (power == null)
                {
                    return false;
                }

                if (invokerMana != null && !invokerMana.Has(power.cost, hasInvokerAnimation))
                {
                    return false;
                }

                else
                {
                    // Mana is drained only once targets are found, so a failed activation costs
                    // nothing.
                    var affected = GetAffected (power);
                    requireTarget = Parameter.ParseBool(power.parameters, "requireTarget");
                    if (!requireTarget || affected.Any())
                    {
                        if (invokerMana != null) invokerMana.Drain(power.cost);

                        currentPowerup = powerupType;
                        depth = 0;

                        SetupFirstRepeat (power);

                        nextStateFrame = FutureFrame (power.charge);
                        noReturnFrame = power.noReturn <= 0 ? -1 : FutureFrame(power.noReturn);
                        // The cooldown starts at charge time, not at deploy; Interrupt may set it
                        // back to 0.
                        nextCooldownFrame = FutureFrame (power.cooldown);
                        ChargeWithTargets (affected, power);
                        DispatchChargeEvent (power, affected, powerupType);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Defaults are repeat 0 and repeat_cooldown 0 when the parameters are absent.
        /// </summary>
        private void SetupFirstRepeat(Messages.UnitPower powerup)
        {
            repeatCount = 0;
            repeat = Parameter.ParseInt(powerup.parameters, "repeat", 0);
            repeatCooldown = Parameter.ParseFloat(powerup.parameters, "repeat_cooldown", 0);
            noReturnFrame = -1;
        }

        /// <summary>
        /// Gives results only between ChargeWithTargets and the end of InternalDeploy, which clears
        /// the id list.
        /// </summary>
        public IEnumerable<GameObject> GetDeployTargets()
        {
            return simulation.GetObjectByIds (targets);
        }

        /// <summary>
        /// Shows which objects the power at this depth would hit from the given position, lane and
        /// speed, without changing any state.
        /// </summary>
        public IEnumerable<GameObject> PredictDeployTargets(PowerType powerType, int depth, float posx, int lane, float speed, bool useProjectile = false)
        {
            var power = GetPowerup (powerType, depth);
            return PredictDeployTargets (power, posx, lane, speed, useProjectile);
        }

        private IEnumerable<GameObject> PredictDeployTargets(Messages.UnitPower powerup, float posx, int lane, float speed, bool useProjectile = false)
        {
            if (powerup == null)
            {
                return Enumerable.Empty<GameObject> ();
            }
            // The projectile influence is used only when asked for and when the power defines one;
            // otherwise the power's own influence applies.
            return InfluenceHelper.Affected (simulation, gameObject, gameObject.team, posx, lane, speed, (useProjectile && powerup.projectile_influence != null) ? powerup.projectile_influence : powerup.influence);
        }

        /// <summary>
        /// elasticTarget is 1 when the power's influence has the ElasticTarget flag, and 0
        /// otherwise.
        /// </summary>
        private void DispatchDeployEvent(Messages.UnitPower power, PowerType powerType, int depth)
        {
            var viewData = new ViewEventArgs
            {
                type = "OnViewDeploy",
                powerType = powerType,
                position = gameObject.posx,
                target = null, // Deploy has no target
                lane = gameObject.lane,
                powerId = power.id,
                parameters = new Dictionary<string, float>
                {
                    { "depth", depth },
                    { "repeat", repeatCount },
                    { "elasticTarget", (power.influence.flags &  InfluenceFlags.ElasticTarget) == 0 ? 0 : 1 }

                }
            };
                
            gameObject.DispatchEvent (viewData);
        }

        /// <summary>
        /// Spawn and PlaceTrap aim at their computed destination. Other actions aim at the first
        /// target and list the target ids as target0, target1 and so on. With no targets, the aim
        /// point lies influence.distance ahead, scaled by GameUtils.SpeedFactor. "depth" comes from
        /// the field, so callers set depth first.
        /// </summary>
        private void DispatchChargeEvent(Messages.UnitPower powerup, IEnumerable<GameObject> affected, PowerType powerType)
        {
            var chainCritter = (powerup.influence.flags &  InfluenceFlags.ElasticTarget) != 0;
            var viewData = new ViewEventArgs
            {
                type = "OnViewCharge",
                target = null, // No target on charge
                position = gameObject.posx,
                lane = gameObject.lane,
                parameters = new Dictionary<string, float>()
            };
            viewData.powerId = powerup.id;
            switch (powerup.action)
            {
                case ActionType.Spawn:
                case ActionType.PlaceTrap:
                    // The destination is worked out again here from the power's parameters and
                    // does not read savedDestination.
                    var dest = DestinationUtils.CalculateDestination(simulation.globals, ContentParser.ParseDestinationParameters(powerup.parameters), gameObject);
                    viewData.position = dest.posx;
                    viewData.lane = dest.lane;
                    break;
                default:
                    if (affected.Any())
                    {
                        int targetCount = affected.Count();

                        if (targetCount > 0)
                        {
                            viewData.target = affected.FirstOrDefault();
                            viewData.position = viewData.target.posx;
                            viewData.lane = viewData.target.lane;

                            int i = 0;
                            foreach (var enemy in affected)
                            {
                                // Ids go into the float dictionary as float values.
                                viewData.parameters.Add("target" + (i++), enemy.gameObjectId);
                            }
                        }
                    }
                    else
                    {
                        viewData.position = gameObject.posx + powerup.influence.distance * GameUtils.SpeedFactor(gameObject);
                        viewData.lane = gameObject.lane;
                    }
                break;
            }

            viewData.powerType = powerType;
            viewData.parameters.Add("depth", depth);
            viewData.parameters.Add("repeat", repeatCount);
            viewData.parameters.Add("elasticTarget", chainCritter ? 1 : 0);
               
            gameObject.DispatchEvent (viewData);
        }

        /// <summary>
        /// An active power may start from Idle, or during any state of a running automatic power,
        /// once the cooldown frame is reached.
        /// </summary>
        public bool CanDeployActive()
        {
            return (state == State.Idle || currentPowerup == PowerType.Automatic) && simulation.GetFrame() >= nextCooldownFrame;
        }

        /// <summary>
        /// Time left in seconds, never negative: 50 frames left gives about 2 seconds.
        /// </summary>
        public float GetCooldown()
        {
            float cooldown = (nextCooldownFrame - simulation.GetFrame()) * 0.04f;
            cooldown = Math.Max (0, cooldown);
            return cooldown;
        }

        public float GetStateTimeLeft()
        {
            float timeLeft = (nextStateFrame - simulation.GetFrame()) * 0.04f;
            timeLeft = Math.Max (0, timeLeft);
            return timeLeft;
        }

        public float GetCost()
        {
            var power = GetPowerup(PowerType.Active);
            return power == null ? 0 : power.cost;
        }

        /// <summary>
        /// AddRange enumerates the Select here, so the stored ids are the targets found at charge
        /// time. A charge time of 0 or less runs Update at once. When nextStateFrame came from that
        /// same charge, the deploy happens inside this call, before the caller sends its charge
        /// event.
        /// </summary>
        void ChargeWithTargets(IEnumerable<GameObject> affected, Messages.UnitPower power)
        {
            state = State.Charging;
            waitForShove = false;
            targets.Clear();
            targets.AddRange (affected.Select (o => o.gameObjectId));

            if (power.charge <= 0)
            {
                Update(0f);
            }
        }

        /// <summary>
        /// Picks targets through the helper for the power's action. PlaceTrap also writes the trap
        /// destination into savedDestination, which InternalDeploy later passes to
        /// PlaceTrapPowerup.Deploy. Any other action falls back to GenericPowerup and logs a
        /// warning.
        /// </summary>
        IEnumerable<GameObject> GetAffected(Messages.UnitPower power)
        {
            switch (power.action)
            {
                case ActionType.GenericPowerup:
                    return GenericPowerup.Charge (simulation, gameObject, power);
                case ActionType.Projectile:
                    return ProjectilePowerup.Charge(simulation, gameObject, power);
                case ActionType.Nothing:
                    return Enumerable.Empty<GameObject> ();
                case ActionType.ModifyStats:
                    return ModifyStatsPowerup.Charge(simulation, gameObject, power);
                case ActionType.Teleport:
                    return TeleportPowerup.Charge(simulation, gameObject, power);
                case ActionType.Spawn:
                    return SpawnPowerup.Charge(simulation, gameObject, power);
                case ActionType.PlaceTrap:
                    return PlaceTrapPowerup.Charge(simulation, gameObject, power, out savedDestination);
                case ActionType.Wave:
                    return WavePowerup.Charge(simulation, gameObject, power);
            }
            Logger.LogWarning("Powerup" + power.action + " charge not implemented - charging a GenericPowerup");
            return GenericPowerup.Charge (simulation, gameObject, power);
        }


        /// <summary>
        /// Fires the power through its action's helper, using the targets stored at charge time.
        /// After the helper runs, the deploy event is sent, shove_wait forces Deploying whatever
        /// the helper returned, and the stored ids are cleared.
        /// </summary>
        State InternalDeploy(Messages.UnitPower power, PowerType powerType)
        {
            // This local holds the resolved objects, while this.targets, cleared below, is the id
            // list.
            var targets = GetDeployTargets ();
            var currentState = state;
            switch (power.action)
            {
                case ActionType.Nothing:
                    currentState = State.Recovering;
                    break;
                case ActionType.GenericPowerup:
                    currentState = GenericPowerup.Deploy(simulation, gameObject, power, powerType, targets, depth);
                    break;
                case ActionType.ModifyStats:
                    currentState = ModifyStatsPowerup.Deploy(simulation, gameObject, power, powerType, targets, depth);
                    break;
                case ActionType.Projectile:
                    currentState = ProjectilePowerup.Deploy(simulation, gameObject, power, powerType, targets, depth);
                    break;
                case ActionType.Teleport:
                    currentState = TeleportPowerup.Deploy(simulation, gameObject, power, powerType, targets, playerId, depth);
                    break;
                case ActionType.Spawn:
                    currentState = SpawnPowerup.Deploy(simulation, gameObject, power, powerType, playerId, depth);
                    break;
                case ActionType.PlaceTrap:
                    currentState = PlaceTrapPowerup.Deploy(simulation, gameObject, power, powerType, depth, savedDestination);
                    break;
                case ActionType.Wave:
                    currentState = WavePowerup.Deploy(simulation, gameObject, power, powerType, depth);
                    break;
                default:
                    Logger.LogWarning("Powerup" + power.action + " deploy not implemented - deploying a GenericPowerup");
                    currentState = GenericPowerup.Deploy(simulation, gameObject, power, powerType, targets, depth);
                    break;
            }

            DispatchDeployEvent(power, currentPowerup, depth);

            waitForShove = Parameter.ParseBool(power.parameters, "shove_wait");
            if (waitForShove)
            {
                currentState = State.Deploying;
            }

            this.targets.Clear();
            return currentState;
        }

        /// <summary>
        /// currentPowerup and depth are set before the power lookup further down, because the
        /// lookup reads them.
        /// </summary>
        public override void SetState(Messages.GameObjectState s)
        {
            currentPowerup = s.powerupState.currentPowerup;
            state = s.powerupState.state;
            depth = s.powerupState.depth;
            nextStateFrame = s.powerupState.nextStateFrame;
            nextCooldownFrame = s.powerupState.nextCooldownFrame;
            noReturnFrame = s.powerupState.noReturnFrame;
            mustDieAfterPowerup = s.powerupState.mustDieAfterPowerup;
            // The list is copied from the message, as GetState hands out a copy, so a kept
            // snapshot never shares the live list.
            targets = new List<int>(s.powerupState.targets);
            playerId = s.powerupState.playerId;
            repeatCount = s.powerupState.repeatCount;
            waitForShove = s.powerupState.waitForShoveEnd;
            // repeat, repeatCooldown and requireTarget are not saved. They are read again from the
            // current power here, and set again when SetupFirstRepeat or Charge next runs.
            var restoredPower = GetPowerup(currentPowerup, depth);
            if (restoredPower != null)
            {
                repeat = Parameter.ParseInt(restoredPower.parameters, "repeat", 0);
                repeatCooldown = Parameter.ParseFloat(restoredPower.parameters, "repeat_cooldown", 0);
                requireTarget = Parameter.ParseBool(restoredPower.parameters, "requireTarget");
            }
            // savedDestination keeps its own object; only its two fields are overwritten.
            savedDestination.lane = s.powerupState.savedDestination.lane;
            savedDestination.posx = s.powerupState.savedDestination.posx;
        }

        /// <summary>
        /// Fills a fresh PowerupComponentState with its own copies of the target list and the
        /// destination. powerDepth, halting, unitDescription and invoker are not written; they come
        /// from the constructor and OnAdded.
        /// </summary>
        public override void GetState(Messages.GameObjectState s)
        {
            s.powerupState = new Messages.PowerupComponentState ();
            s.powerupState.currentPowerup = currentPowerup;
            s.powerupState.state = state;
            s.powerupState.playerId = playerId;
            s.powerupState.depth = depth;
            s.powerupState.repeatCount = repeatCount;
            s.powerupState.nextCooldownFrame = nextCooldownFrame;
            s.powerupState.nextStateFrame = nextStateFrame;
            s.powerupState.noReturnFrame = noReturnFrame;
            s.powerupState.mustDieAfterPowerup = mustDieAfterPowerup;
            s.powerupState.targets = targets != null ? new List<int>(targets) : null;
            s.powerupState.waitForShoveEnd = waitForShove;
            s.powerupState.savedDestination = new Messages.Destination ();
            s.powerupState.savedDestination.lane = savedDestination.lane;
            s.powerupState.savedDestination.posx = savedDestination.posx;
        }

        public State CurrentState
        {
            get { return state; }
        }

        /// <summary>
        /// Follows chainPower seekDepth times from the root of the chosen chain: depth 2 gives the
        /// third power, or null if the chain is shorter. None gives null, and a seekDepth of 0 or
        /// less gives the root.
        /// </summary>
        public Messages.UnitPower GetPowerup(PowerType powerupType, int seekDepth = 0)
        {
            Messages.UnitPower power = null;
            switch (powerupType)
            {
                case PowerType.Active:
                    power = unitDescription.active;
                    break;
                case PowerType.Automatic:
                    power = unitDescription.automatic;
                    break;
                default:
                    return null; // No power;
            }

            if (power != null)
            {
                // The loop body is empty; all the work happens in its header.
                for (; seekDepth > 0 && power != null; power = power.chainPower, seekDepth--);
            }
            
            return power;
        }
        public Messages.UnitPower GetActivePowerup()
        {
            return GetPowerup(PowerType.Active);
        }

        public PowerType CurrentPowerup { get { return currentPowerup; } }

        public int RepeatCount { get { return repeatCount; } }

        public int Depth { get { return depth; } }

        /// <summary>
        /// If powerDepth is 3, this is 2, the deepest depth of the active chain.
        /// </summary>
        public int MaxActiveDepth { get { return powerDepth - 1; } }

        /// <summary>
        /// True while a projectile power with the ride parameter is Deploying.
        /// </summary>
        internal bool IsRiding
        {
            get
            {
                return state == State.Deploying && IsRidePowerup(GetPowerup(currentPowerup, depth));
            }
        }

        /// <summary>
        /// Reacts only while Deploying. A riding unit is interrupted when the hit shoves and the
        /// attack's own parameters carry shove_wait. Any other hit on a riding unit has its shove
        /// and stun removed in context.hitParams.
        /// </summary>
        internal void OnAttacked(AttackContext context)
        {
            if (state == State.Deploying)
            {
                var currentPower = GetPowerup(currentPowerup, depth);
                if (IsRidePowerup(currentPower))
                {
                    if (GameUtils.Shoves(context.hitParams) && Parameter.ParseBool(context.parameters, "shove_wait"))
                    {
                        gameObject.Interrupt();
                    }
                    else
                    {
                        // Cancel shove if unit doesn't stop
                        context.hitParams.shove_speed = 0;
                        context.hitParams.shove_amount = 0;
                        context.hitParams.shove_to_distance = false;
                        context.hitParams.stun_time = 0;
                    }
                }
                else if (NeedsToCancelShoveWait(context, currentPower))
                {
                    // A waiting projectile power that gets shoved or stunned loses its in-flight
                    // projectiles. A root active power's cost goes back to the invoker.
                    AbortProjectiles(currentPower);
                    // Only the root active power is refunded, because Charge drains only the
                    // root's cost. Unlike in Interrupt, the cooldown stays in place.
                    if (currentPowerup == PowerType.Active && depth == 0 && invoker != null)
                    {
                        invoker.ManaComponent.IncreaseMana(currentPower.cost);
                    }
                }
            }
        }

        /// <summary>
        /// True for a shove_wait projectile power hit by anything that shoves or stuns.
        /// </summary>
        private static bool NeedsToCancelShoveWait(AttackContext context, Messages.UnitPower power)
        {
            return power.action == ActionType.Projectile && (GameUtils.Shoves(context.hitParams) || context.hitParams.stun_time != 0) && Parameter.ParseBool(power.parameters, "shove_wait");
        }

        /// <summary>
        /// Matches this unit's projectiles by powerId. ToArray fixes the set first, so the loop
        /// does not walk the manager's collection while aborting from it.
        /// </summary>
        private void AbortProjectiles(Messages.UnitPower power)
        {
            foreach (var projectile in simulation.ProjectileManager.GetProjectiles(gameObject).Where(p => p.config.powerId == power.id).ToArray())
            {
                simulation.ProjectileManager.AbortProjectile(projectile);
            }
        }

        private static bool IsRidePowerup(Messages.UnitPower power)
        {
            return power.action == ActionType.Projectile && Parameter.ParseBool(power.parameters, "ride");
        }

        /// <summary>
        /// Predicts, without charging, whether the active power at this depth would find targets.
        /// It checks from the unit's own position and speed, or, for PlaceTrap, from the computed
        /// trap destination.
        /// </summary>
        internal bool HasTargets(int depth = 0)
        {
            var active = GetPowerup(PowerType.Active, depth);

            return active.action != ActionType.PlaceTrap 
                ? PredictDeployTargets(PowerType.Active, depth, gameObject.posx, gameObject.lane, gameObject.Stats.speed).Any()
                : PredictDeployTargetsDestination(active);
        }

        private bool PredictDeployTargetsDestination(Messages.UnitPower power)
        {
            var dest = DestinationUtils.CalculateDestination(simulation.globals, ContentParser.ParseDestinationParameters(power.parameters), gameObject);
            return PredictDeployTargets(power, dest.posx, dest.lane, gameObject.Stats.speed).Any();
        }

        /// <summary>
        /// Builds a new list without the given id; Except also collapses any duplicate ids that
        /// remain. The parameter hides the gameObject field.
        /// </summary>
        internal void RemoveTarget(GameObject gameObject)
        {
            if (targets != null)
            {
                targets = targets.Except(gameObject.gameObjectId.AsSingleElement()).ToList();
            }
        }
    }
}
