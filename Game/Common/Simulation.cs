/*
 * Runs a fixed-step game simulation either as the authority or as a non-authority copy, and keeps
 * a non-authority copy in step by rewinding to stored snapshots and replaying. Step advances one
 * 0.04-second tick, runs the timed bonus spawns and, on a non-authority copy, stores a snapshot
 * for the new frame. Player commands go through InjectInput: the simulation rewinds to the
 * command's frame, applies it, and fast-forwards back while reapplying the recorded commands.
 * Authority data arrives through ServerGameUpdate (rewind, overwrite, replay when the local
 * snapshot differs) or ServerGameRestore (full rebuild). Spawns and kills on the authority are
 * broadcast through OnEvent with group ids, so other copies can recreate them under matching
 * object ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Messages;

using Game.Utils;
using UnityEngine;
using Random = Game.Utils.MersenneTwister;

namespace Common
{
    /// <summary>
    /// Holds the game objects through its base container and owns the per-match state needed to
    /// rebuild a recent frame: the frame counter, the seeded random generator, the factory id
    /// state, the bonus tasks and the stored snapshots.
    /// </summary>
    public class Simulation : GameObjectContainer, IDisposable
    {
        /// <summary>
        /// Marks that no x position was chosen. IsNoPos treats any value below -10000 as this
        /// marker, so callers should test with IsNoPos rather than with equality.
        /// </summary>
        public const float NO_POS = float.MinValue;


        /// <summary>
        /// Player id for commands and spawns that come from the world itself, such as timed bonus
        /// units, rather than from a connected player.
        /// </summary>
        public const int WORLD_PLAYER_ID = -1;

        /// <summary>
        /// Seconds advanced by each Step. Twenty-five steps make one second of game time, so the
        /// 60-frame snapshot window kept by Rewind covers 2.4 seconds.
        /// </summary>
        public const float FIXED_DELTA = 0.04f;

        public delegate void EventHandler (object sender, SimulationEvent args);

        /// <summary>
        /// Filled only on a non-authority simulation, with at most one snapshot per frame. Step
        /// replaces any existing entry for the new frame, and Rewind trims entries more than 60
        /// frames behind.
        /// </summary>
        private List<GameStateUpdate>  states = new List<GameStateUpdate>();

        /// <summary>
        /// Every command that has passed through RewindAndInjectCommand, kept so that FastForward
        /// can reapply the ones whose frame it is replaying.
        /// </summary>
        private List<PlayerCommand>    commands = new List<PlayerCommand>();

        /// <summary>
        /// Passed by reference both to the shared factory and to the game mode's Start, so objects
        /// created at start and objects created later draw from one id sequence.
        /// </summary>
        private GameObjectIdCounter    objectIdCounter             = new GameObjectIdCounter ();

        /// <summary>
        /// Number of completed steps. The snapshot taken right after a step carries the incremented
        /// value, and SetSimulationStateData overwrites it on a rewind or restore.
        /// </summary>
        private int                    frame;

        public Globals                 globals;

        /// <summary>
        /// Seeded from the start info, so every peer with the same seed draws the same sequence.
        /// Bonus lane and position choices must therefore draw in the same order on every peer, or
        /// replays diverge.
        /// </summary>
        public Random                  random;

        private GameStartInfo          info;
        
        private int                    numTowersAtStart;

        private GameObjectFactory      factory;

        /// <summary>
        /// Timed bonus spawns. A task's index in this list is the key used in anticipate and spawn
        /// commands, and snapshots restore the tasks by that same index.
        /// </summary>
        private List<SpawnBonusTask>   spawnBonusTasks = new List<SpawnBonusTask>();

        private GameMode               gameMode;

        /// <summary>
        /// Set once the game mode reports the end. Step does nothing while it is set, and
        /// FastForward clears it before replaying.
        /// </summary>
        private bool                   finished;

        /// <summary>
        /// True on the simulation whose spawns and kills are final. Only that simulation creates
        /// units through SpawnUnit and broadcasts server commands.
        /// </summary>
        private bool                   authority;

        /// <summary>
        /// Receives spawn, kill, anticipate and broadcast-command events. DispatchEvent invokes it
        /// with no null check, so a handler must be attached before the first event fires.
        /// </summary>
        public event EventHandler<SimulationEvent> OnEvent;

        /// <summary>
        /// Sets up per-match state from the start info but does not populate the world. Start must
        /// be called before the first Step.
        /// </summary>
        public Simulation (GameStartInfo info, GameMode gameMode)
        {
            this.random = new Random(info.rseed);
            this.info = info;
            this.gameMode = gameMode;

            this.globals = new Globals(info);
            // The simulation's own factory, used for world spawns and as the fallback when a
            // player has no invoker.
            factory = new GameObjectFactory (this, null, ref objectIdCounter);
            this.spawnBonusTasks.AddRange(info.spawnBonusTasks);
            
            projectileManager = new ProjectileManager (this);
            waveManager = new WaveManager (this);
        }


        public IEnumerable<SpawnBonusTask> SpawnBonusTasks
        {
            get
            {
                return spawnBonusTasks;
            }
        }

        public int NumTowersAtStart {
            get {
                return numTowersAtStart;
            }
        }

        public void Start ()
        {
            // The game mode places the initial objects using the shared id counter, so this call
            // has to run before the towers are counted.
            gameMode.Start (this, info, ref objectIdCounter);
            numTowersAtStart = GetObjectsByType (GameObjectType.Tower).Count ();
        }

        /// <summary>
        /// Only empties the recorded command list. The objects, snapshots and tasks remain.
        /// </summary>
        public void Dispose ()
        {
            commands.Clear ();
        }

        /// <summary>
        /// Advances exactly one tick unless the game is finished. The world update and bonus timers
        /// run first, then the frame number increments, and only then is the snapshot taken. As a
        /// result, the snapshot stored under frame N is the state that Rewind(N) returns to before
        /// the commands for frame N are reapplied. A replay that passes over a frame again replaces
        /// its snapshot.
        /// </summary>
        public void Step ()
        {
            if (!finished) {
                Update (FIXED_DELTA);
                RunProgrammedEvents (FIXED_DELTA);
                frame++;
                if (!IsAuthority) {
                    states.RemoveAll (o => o.frame == frame);
                    states.Add (GetGameState ());
                }
                // Checked after the snapshot, so the final frame's snapshot is still stored.
                if (gameMode.Finished(this)) {
                    finished = true;
                }
            }
        }

        /// <summary>
        /// The lane is chosen before the position, and this fixes the order of the random draws
        /// that every peer must repeat.
        /// </summary>
        private void CalculateBonusSpawnPosition(SpawnBonusTask t, out int lane, out float posx) {
            // Lane
            lane = this.SelectBonusSpawnLane(t);
            
            // Position
            posx = this.SelectBonusSpawnPosition(t);
        }
        
        /// <summary>
        /// Returns an x value symmetric around 0, bounded by pos_f = laneLength/2 - commonZone.
        /// Zero deviation gives 0 with no random draw. The normal branch passes pos_f*deviation/2
        /// to Utils.RandomNormal and clamps the result to ±pos_f. The uniform branch spans
        /// ±pos_f*deviation. For example, laneLength 20 and commonZone 2 give pos_f 8, and with
        /// deviation 0.5 the uniform branch yields a value between -4 and 4.
        /// </summary>
        private float SelectBonusSpawnPosition(SpawnBonusTask t)
        {
            float posx;
            float pos_f = globals.laneLength/2 - globals.commonZone;
            if (t.deviation == 0f) {
                posx = 0;
            } else if (t.normalDist) {
                posx = Utils.RandomNormal(this.random, pos_f * t.deviation/2);
                if(posx > pos_f)
                    posx = pos_f;
                else if (posx < -pos_f)
                    posx = -pos_f;
            } else {
                posx = ((float)random.NextDouble() * 2 - 1)*(pos_f*t.deviation);
            }
            
            return posx;
        }

        
        /// <summary>
        /// Scores each lane by its towers. Every tower adds 1 plus 0.001 times the score of the
        /// first scored object on the tower's team, and a lane's score is the sum over its towers.
        /// For example, a lane with one tower whose team scores 500 gets 1.5, against 1.0 for a
        /// lane whose team scores 0. The scores then go through LinqEx.BestMany. A single result is
        /// returned with no random draw, several are broken with random.Next() % count, and with no
        /// towers the result is lane 0 or 1 from random.Next() % 2.
        /// </summary>
        private int SelectBonusSpawnLane(SpawnBonusTask t)
        {
            // Puntaje de las lanes
            IEnumerable<GameObject> towers = this.GetObjects().Where(o => o.type == GameObjectType.Tower);
            IEnumerable<GameObject> unitObjects = this.GetObjects().Where(o => o.ScoreComponent != null);

            Dictionary<int, float> laneScores = new Dictionary<int, float>();
            foreach (var tower in towers)
            {
                // Any object with a ScoreComponent on the tower's team counts, not only invokers.
                // If the team has none, the tower adds just 1.
                var invoker = unitObjects.FirstOrDefault(s => s.team == tower.team);
                var laneScore = 1 + (invoker == null ? 0 : invoker.ScoreComponent.GetScore() * 0.001f);
                if (!laneScores.ContainsKey(tower.lane))
                {
                    laneScores.Add(tower.lane, laneScore);
                }
                else
                {
                    laneScores[tower.lane] += laneScore;
                }
            }

            var comparison = LinqEx.BestMany(laneScores, kv => kv.Value);
            var count = comparison.Count;
            if (count == 1)
            {
                var bestLane = comparison[0].Key;
                return bestLane;
            }

            return count > 0 ? comparison[random.Next() % count].Key : random.Next()%2;
        }

        /// <summary>
        /// Returns null for an index outside the list, so command handlers can ignore keys that
        /// name no task.
        /// </summary>
        public SpawnBonusTask GetSpawnBonusTask(int i) {
            return i >= 0 && i < spawnBonusTasks.Count ? spawnBonusTasks [i] : null;
        }

        /// <summary>
        /// Counts every task down by deltaTime each step. An expired Waiting task is anticipated
        /// (or spawned at once if it has no charge), and an expired Anticipated task is spawned. A
        /// task in any other state only has timeLeft reset to 0, so it is never rescheduled here.
        /// </summary>
        private void RunProgrammedEvents (float deltaTime)
        {
            for (var i=0; i < this.spawnBonusTasks.Count; i++)
            {
                var t = spawnBonusTasks[i];
                t.timeLeft -= deltaTime;
                if (t.timeLeft <= 0) {
                    switch (t.state)
                    {
                        case TaskState.Waiting: AnticipateBonus(i, t); break;
                        case TaskState.Anticipated: SpawnBonus(i, t); break;
                        default: t.timeLeft = 0; break;
                    }
                }
            }
        }

        /// <summary>
        /// With a positive charge, the lane and position are fixed now, so the warning and the
        /// later spawn use the same spot. The spawn is then scheduled after the shorter of
        /// originalTime and charge; for example, charge 3 and originalTime 5 spawn 3 seconds after
        /// the warning. Without a charge the task spawns immediately, using whatever lane and posx
        /// it already holds.
        /// </summary>
        private void AnticipateBonus(int i, SpawnBonusTask t) {
            if (t.description.stats.charge > 0) {
                CalculateBonusSpawnPosition(t, out t.lane, out t.posx);
                t.timeLeft = Math.Min(t.originalTime, t.description.stats.charge);
                t.state = TaskState.Anticipated;
                // Only the authority announces the warning, with key carrying the task index. A
                // non-authority copy reaches the same Anticipated state by running the same timers
                // and draws.
                if (this.IsAuthority) {
                    // Acá hay que hacer didacticas antes del spawn.
                    this.DispatchEvent(new SimulationEvent {
                        serverCommand = new PlayerCommand {
                            laneId = t.lane,
                            posx = t.posx,
                            frame = GetFrame(),
                            buttonId = GameButton.ServerAnticipateBonus,
                            playerId = WORLD_PLAYER_ID,
                            agentUnitId = -1,
                            targetUnitId = -1,
                            key = i,
                            fromServer = true
                        }
                    });
                }
            } else {
                SpawnBonus(i, t);
            }
        }

        /// <summary>
        /// Marks the task Triggered before spawning, so RunProgrammedEvents no longer schedules it.
        /// SpawnUnit creates units only on the authority; on a non-authority copy this call creates
        /// nothing.
        /// </summary>
        private void SpawnBonus(int i, SpawnBonusTask t) {
            t.timeLeft = 0;
            t.state = TaskState.Triggered;
            float posx = t.posx;
            
            
            // Acá hay que hacer spawn de verdad.
            SpawnUnit(t.description, factory, t.lane, GameButton.ServerSpawnBonus, WORLD_PLAYER_ID, i, 0, -1, posx);
        }

        /// <summary>
        /// Restores the snapshot stored for toFrame, which also sets frame to toFrame. A request
        /// for the current frame returns with nothing changed. A request for a later frame, or for
        /// a frame with no snapshot, is logged and leaves the world as it is. Unless the call
        /// returned early, snapshots more than 60 frames older than the resulting frame are then
        /// dropped; rewinding to frame 100 keeps snapshots from frame 40 on.
        /// </summary>
        public void Rewind (int toFrame)
        {
            if (toFrame == frame) {
                return;
            }
            Logger.LogInfo (string.Format ("REWIND: #{0} -> #{1}", frame, toFrame), Logger.Level.Medium);

            if (toFrame > frame) {
                Logger.LogWarning ("Can't rewind to the future. Current frame: " + frame + ", requested frame: " + toFrame);
                return;
            }
            GameStateUpdate update = states.Find (u => u.frame == toFrame);
            if (update != null) {
                SetState (update);
            } else {
                Logger.LogWarning ("Rewind: State not found. Current frame: " + frame + ", requested frame: " + toFrame);
            }
            states.RemoveAll (o => o.frame < frame - 60);
        }

        /// <summary>
        /// Steps until frame reaches toframe or the game ends, and does nothing when toframe is not
        /// ahead. Before each step it reapplies the recorded commands for the current frame.
        /// Because that frame equals each command's frame, the Rewind inside RewindAndInjectCommand
        /// returns at once and only the handler runs. finished is cleared first because the rewind
        /// may have gone back to before the game ended.
        /// </summary>
        public void FastForward (int toframe)
        {
            fastForwarding = true;
            finished = false;
            while (frame < toframe && !finished) {
                commands.FindAll (c => c != null && c.frame == frame).ForEach (c => RewindAndInjectCommand (c));
                Step ();
            }
            fastForwarding = false;
        }

        public int GetFrame ()
        {
            return frame;
        }

        /// <summary>
        /// Records the command once, rewinds to its frame and applies it by button. Server
        /// minion-creation commands are recorded but return before the rewind, so the frame does
        /// not change for them. Retreat buttons do nothing here, and unknown buttons are ignored
        /// after the rewind. Stepping back to the present is left to the caller.
        /// </summary>
        private void RewindAndInjectCommand (PlayerCommand command)
        {
            if (command == null) {
                return;
            }
            if (!commands.Contains (command)) {
                commands.Add (command);
            }
            Logger.LogInfo ("Input command frame: " + command.frame, Logger.Level.Medium);

            if (command.fromServer && (command.buttonId == GameButton.ServerCreateMinion)) {
                // IGNORAR EL COMANDO: 
                // Ya no es necesario este spawn/rewind. 
                // Se hidrata el mundo con el último estado autoritativo.
                return;
            }

            Rewind (command.frame);

            switch (command.buttonId)  {
                case GameButton.ServerSpawnBonus:
                    // Goes through the public SpawnUnit, so only the authority actually creates
                    // the bonus here.
                    SpawnBonusTask bonusTask = GetSpawnBonusTask (command.key);
                    if (bonusTask != null) {
                        SpawnUnit (bonusTask.description, factory, command.laneId, command.buttonId, command.playerId, command.key, command.subKey, command.agentUnitId, command.posx);
                    }
                    break;
                case GameButton.SpawnUnit:
                case GameButton.SpawnUnitFromActivePowerUp: 
                case GameButton.SpawnUnitFromAutomaticPowerUp:
                    SpawnUnit (command); break;
                case GameButton.Powerup: DeployPowerup (command); break;
                case GameButton.RetreatBegin: case GameButton.RetreatEnd: break;
                case GameButton.SetMinionLane: SetMinionLane (command); break;
                case GameButton.SpawnMinions: SpawnMinions (command); break;
            }
        }

        /// <summary>
        /// Applies a command that may belong to an earlier frame. For example, at frame 100 a
        /// command for frame 95 restores the frame-95 snapshot, applies the command, then steps
        /// from 95 to 100 while reapplying recorded commands. A command for the current or a later
        /// frame is applied without a rewind, and FastForward then has nothing to step.
        /// </summary>
        public void InjectInput (PlayerCommand command)
        {
            int currentFrame = frame;
            RewindAndInjectCommand (command);
            FastForward (currentFrame);
        }

        /// <summary>
        /// Changes the minion-spawner lane of the invoker owned by the command's player. Nothing
        /// happens when there is no such invoker or when it has no minion spawner. Every invoker is
        /// expected to carry a SummonerComponent, because the lookup reads it unchecked.
        /// </summary>
        private void SetMinionLane (PlayerCommand command)
        {
            GameObject invoker = GetObjectsByType (GameObjectType.Invoker).FirstOrDefault (i => i.SummonerComponent.playerId == command.playerId);
            if (invoker != null && invoker.MinionSpawnerComponent != null) {
                invoker.MinionSpawnerComponent.SetLane (command.laneId);
            }
        }

        /// <summary>
        /// Uses the same invoker lookup as SetMinionLane and asks its minion spawner to spawn on
        /// the command's lane.
        /// </summary>
        private void SpawnMinions (PlayerCommand command)
        {
            GameObject invoker = GetObjectsByType (GameObjectType.Invoker).FirstOrDefault (i => i.SummonerComponent.playerId == command.playerId);
            if (invoker != null && invoker.MinionSpawnerComponent != null) {
                invoker.MinionSpawnerComponent.Spawn (command.laneId);
            }
        }

        /// <summary>
        /// Finds the unit by matching the command key against the player's unit types, then has the
        /// player's invoker summon it. A missing unit description returns quietly. Other failures,
        /// such as an unknown player or a missing invoker, throw inside the try and are logged
        /// together with the serialized command, start info and current game state.
        /// </summary>
        private void SpawnUnit (PlayerCommand command)
        {
            try {
                PlayerConfig playerConfig = info.playersConfig.Find (o => o.connection.id == command.playerId);
                UnitDescription unitDescription = playerConfig.units.Where (u => (int)u.unitType == command.key).FirstOrDefault ();
                if (unitDescription == null) {
                    return;
                }
                IEnumerable<GameObject> summoners = GetObjectsByType (GameObjectType.Invoker);
                GameObject invoker = summoners.FirstOrDefault (i => i.SummonerComponent.playerId == command.playerId);
                SummonerComponent summonerComponent = invoker.SummonerComponent;
                summonerComponent.Invoke (unitDescription, command.laneId, command.buttonId, command.playerId, (UnitType)command.key);
            } catch (Exception g) {
                Logger.LogError (string.Format ("SpawnUnit error: {0} \n Command: {1} \n GameStartInfo: {2} \n GameState: {3}",
                    g.Message,
                    command.ToDatabaseObject().ToString(),
                    info.ToDatabaseObject().ToString(),
                    GetGameState().ToDatabaseObject().ToString()));
            }
        }

        /// <summary>
        /// Starts or cancels the retreat of the first unit of the keyed type on the player's team.
        /// On the authority, the incoming command object itself is stamped with the current frame
        /// and fromServer before it is broadcast, so the caller's command changes too.
        /// </summary>
        private void Retreat (PlayerCommand command)
        {
            PlayerConfig playerConfig = info.playersConfig.Find (o => o.connection.id == command.playerId);
            if (playerConfig == null) {
                return;
            }
            GameObject gameObject = GetObjectsByType (GameObjectType.Unit, playerConfig.connection.team).Where (u => (int)u.unitType == command.key).FirstOrDefault ();
            if (gameObject == null) {
                return;
            }
            if (command.buttonId == GameButton.RetreatBegin) {
                gameObject.MoveComponent.Retreat ();
            } else if (command.buttonId == GameButton.RetreatEnd) {
                gameObject.MoveComponent.CancelRetreat ();
            }
            
            if (this.IsAuthority) {
                SimulationEvent retreatEvent = new SimulationEvent {
                    serverCommand = command
                };
                retreatEvent.serverCommand.frame = GetFrame();
                retreatEvent.serverCommand.fromServer = true;
                DispatchEvent (retreatEvent);
            }
        }

        /// <summary>
        /// The authority always charges the power-up and broadcasts the command. A non-authority
        /// copy charges only commands marked fromServer, so a local request does nothing on its
        /// own. The broadcast stamps the incoming command object itself, so the instance stored in
        /// commands also carries the new frame and fromServer. The first invoker or unit of the
        /// player's team whose type matches the key is charged with an active power.
        /// </summary>
        private void DeployPowerup (PlayerCommand command)
        {
            bool shouldDeploy = false;
            
            if (this.IsAuthority) {
                SimulationEvent powerupEvent = new SimulationEvent {
                    serverCommand = command
                };
                powerupEvent.serverCommand.frame = GetFrame();
                powerupEvent.serverCommand.fromServer = true;
                DispatchEvent (powerupEvent);
                shouldDeploy = true;
            }
            
            if (command.fromServer) {
                shouldDeploy = true;
            }

            if (shouldDeploy) {
                PlayerConfig playerConfig = info.playersConfig.Find (o => o.connection.id == command.playerId);
                if (playerConfig == null) {
                    return;
                }
                IEnumerable<GameObject> units = GetObjectsByType (GameObjectType.Invoker | GameObjectType.Unit,playerConfig.connection.team).Where (o => (int)o.unitType == command.key);
                if (units.Any ()) {
                    PowerupComponent powerupComponent = units.First ().PowerupComponent;
                    Logger.Log (string.Format ("[#{0}] Attempting to deploy power up from unit {1}.{2}", GetFrame (), 
                    playerConfig.profile.id, (UnitType)command.key), Logger.Level.Medium);
                    powerupComponent.Charge (PowerType.Active);
                }
            }
        }

        /// <summary>
        /// Reproduces a spawn from a server command. The description comes from the button, key and
        /// subKey. The player's invoker factory is used when the player has an invoker, otherwise
        /// the simulation's own factory. targetUnitId is passed as the internal id, so on a
        /// non-authority copy the new units get that id plus their index. Units spawned from a
        /// power-up by a known agent each receive a view event giving the spawner, the group size
        /// and their index.
        /// </summary>
        public void ForceSpawnUnit (PlayerCommand serverCommand)
        {
            PlayerConfig player = info.playersConfig.Find(p => p.connection.id == serverCommand.playerId);
            GameObject invoker = GetObjects().FirstOrDefault(u => u.type == GameObjectType.Invoker && u.SummonerComponent.playerId == serverCommand.playerId);
            UnitDescription spawnUnit = GetSpawnUnitDescription(serverCommand, player);
            if (spawnUnit != null) {
                GameObjectFactory spawnFactory = invoker != null ? invoker.SummonerComponent.factory : factory;
                var units = InternalSpawnUnit(spawnUnit, spawnFactory, serverCommand.targetUnitId, serverCommand.laneId, serverCommand.buttonId, serverCommand.playerId, serverCommand.key, serverCommand.subKey, serverCommand.agentUnitId, serverCommand.posx);

                if (serverCommand.agentUnitId >= 0) {
                    if (serverCommand.buttonId == GameButton.SpawnUnitFromActivePowerUp || 
                        serverCommand.buttonId == GameButton.SpawnUnitFromAutomaticPowerUp) {
                        for (var i = 0; i < units.Count; i++) {
                            var unit = units[i];
                            unit.DispatchEvent(new ViewEventArgs {
                                powerType = serverCommand.buttonId == GameButton.SpawnUnitFromActivePowerUp ? 
                                    PowerType.Active : 
                                    PowerType.Automatic,
                                type = ViewEventArgs.VIEW_SPAWNED_FROM,
                                parameters = new Dictionary<string, float>		                                
                                {
                                    { "spawner", serverCommand.agentUnitId },
                                    { "total", units.Count },
                                    { "i", i }
                                }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a command to the description it spawns: the player's minion, the bonus task named
        /// by key, a power-up unit parameter, or the player's unit whose type equals key. It
        /// returns null for other buttons, a missing player or no match. The minion and power-up
        /// cases set unitType to None on the returned description object itself.
        /// </summary>
        private UnitDescription GetSpawnUnitDescription (PlayerCommand serverCommand, PlayerConfig player) {
            UnitDescription spawnUnit = null;
            switch (serverCommand.buttonId) {
                case GameButton.ServerCreateMinion:
                    if (player == null) {
                        break;
                    }
                    spawnUnit = player.minion;
                    spawnUnit.unitType = UnitType.None;
                    break;
                case GameButton.ServerSpawnBonus:
                    SpawnBonusTask bonusTask = GetSpawnBonusTask (serverCommand.key);
                    spawnUnit = bonusTask != null ? bonusTask.description : null;
                    break;
                case GameButton.SpawnUnitFromAutomaticPowerUp:
                    if (player == null) {
                        break;
                    }
                    // For power-up spawns the leader is searched as well as the regular units.
                    spawnUnit = player.units
                        .Concat(player.leader.AsSingleElement())
                        .Where (m => (int)m.unitType == serverCommand.key)
                        .FirstOrDefault (); 
                    if (spawnUnit != null) {
                        spawnUnit = SpawnUnitFromPowerup (serverCommand, spawnUnit, spawnUnit.automatic.unitParameter);
                    }
                    break;
                case GameButton.SpawnUnitFromActivePowerUp:
                    if (player == null) {
                        break;
                    }
                    spawnUnit = player.units
                        .Concat(player.leader.AsSingleElement())
                        .Where (m => (int)m.unitType == serverCommand.key)
                        .FirstOrDefault ();
                    if (spawnUnit != null) {
                        spawnUnit = SpawnUnitFromPowerup (serverCommand, spawnUnit, spawnUnit.active.unitParameter);
                    }
                    break;
                case GameButton.SpawnUnit:
                    if (player == null) {
                        break;
                    }
                    spawnUnit = player.units.Where (u => (int)u.unitType == serverCommand.key).FirstOrDefault ();
                    break;
                default:
                    spawnUnit = null;
                    break;
            }
            return spawnUnit;
        }

        /// <summary>
        /// Picks units[subKey] with subKey clamped to the list bounds; subKey 5 on a 3-item list
        /// gives index 2, and -1 gives 0. An empty list gives index -1, and the indexer throws.
        /// </summary>
        private static UnitDescription SpawnUnitFromPowerup(PlayerCommand serverCommand, UnitDescription unitDescription, List<UnitDescription> units)
        {
            var index = Math.Min(units.Count - 1, Math.Max(0, serverCommand.subKey));
            unitDescription = units [index];
            unitDescription.unitType = UnitType.None;
            return unitDescription;
        }

        public static bool IsNoPos(float f) {
            return f < -10000.0f;
        }

        /// <summary>
        /// On the authority, spawns the full multiplicity and broadcasts the spawn. A non-authority
        /// copy gets an empty list and creates nothing.
        /// </summary>
        public List<GameObject> SpawnUnit (UnitDescription unitDescription, GameObjectFactory factory, int lane, GameButton buttonId, int playerId, int key, int subKey = 0, int agentUnitId = -1, float posx = NO_POS) {
            if (IsAuthority) {
                return InternalSpawnUnit(unitDescription, factory, 0, lane, buttonId, playerId, key, subKey, agentUnitId, posx, true);
            }
            return new List<GameObject>();
        }

        /// <summary>
        /// Creates max(1, multiplicity) units, or exactly 1 when spawnMultiple is false. On a
        /// non-authority copy each id is overwritten with internalUnitId + i; the authority keeps
        /// the factory's ids and ignores internalUnitId. All units share the first unit's id as
        /// groupId, and the UnitSpawned event sends it as targetUnitId. For example, if the
        /// authority's factory yields 40, 41 and 42, the event carries 40, and a non-authority copy
        /// given 40 assigns 40, 41 and 42.
        /// </summary>
        private List<GameObject> InternalSpawnUnit(UnitDescription unitDescription, GameObjectFactory factory, int internalUnitId, int lane, GameButton buttonId, int playerId, int key, int subKey = 0, int agentUnitId = -1, float posx = NO_POS, bool spawnMultiple = true) {
            var result = new List<GameObject>();
            for (var i = 0; i < (spawnMultiple ? Math.Max(1, unitDescription.stats.multiplicity) : 1); i++) {
                // Check if object was previously created in this frame and exists in pool
                GameObject from_pool = factory.GetState() >= 0 ? GetPool ().Find (o => o.gameObjectId == factory.GetState ()) : null;
                GameObject go = factory.Create (unitDescription, lane, agentUnitId, posx);
                if (!IsAuthority) {
                    go.gameObjectId = internalUnitId + i;
                }
                Add (go);
                result.Add(go);
            }

            // result is never empty here, because the loop always runs at least once.
            var groupId = result[0].gameObjectId;
            foreach (var unit in result)
            {
                unit.groupId = groupId;
            }
            
            DispatchEvent (new SimulationEvent {
                type = "UnitSpawned",
                serverCommand = new PlayerCommand {
                    laneId = lane,
                    posx = posx,
                    frame = GetFrame(),
                    buttonId = buttonId,
                    playerId = playerId,
                    subKey = subKey,
                    agentUnitId = agentUnitId,
                    targetUnitId = groupId,
                    key = key,
                    fromServer = true,
                }
            });
            return result;
        }

        /// <summary>
        /// Handlers run synchronously, so their effects take place before the dispatching method
        /// continues.
        /// </summary>
        public void DispatchEvent (SimulationEvent e)
        {
            OnEvent(this, e);
        }

        public bool Finished ()
        {
            return finished;
        }

        #region Sync

        /// <summary>
        /// Captures what is needed to rebuild this frame: each object's state, the factory id
        /// state, fractioned attacks, traps, bonus tasks and both managers. Units are sorted by id,
        /// so the list order does not depend on the order in which objects sit in the container.
        /// </summary>
        public GameStateUpdate GetGameState ()
        {
            GameStateUpdate state = new GameStateUpdate ();
            state.units = new List<GameObjectState> ();
            for (int i = 0; i < Count (); i++) {
                GameObject go = GetObjectAt (i);
                GameObjectState goState = go.GetState ();

                state.units.Add (goState);
            }
            state.frame = frame;
            state.factoryState = factory.GetState ();
            state.units = state.units.OrderBy (o => o.id).ToList();
            state.fractionedAttacks = BuildFractionedAttacksState();
            state.traps = BuildTrapsState();
            state.spawnBonusTasks = BuildBonusSpawnEventsState();
            state.projectileState = projectileManager.GetState ();
            state.waveState = waveManager.GetState ();
            return state;
        }

        private List<SpawnBonusTaskState> BuildBonusSpawnEventsState()
        {
            List<SpawnBonusTaskState> taskStates = new List<SpawnBonusTaskState>();
            foreach(var t in spawnBonusTasks) {
                taskStates.Add(t.GetState());
            }

            return taskStates;
        }

        private List<TrapState> BuildTrapsState()
        {
            var states = new List<TrapState>();
            foreach (var t in traps)
            {
                states.Add(t.GetState());
            }

            return states;
        }

        private List<FractionedAttackState> BuildFractionedAttacksState()
        {
            var states = new List<FractionedAttackState>();
            foreach (var t in fractionedAttacks)
            {
                states.Add(t.GetState());
            }

            return states;

        }

        /// <summary>
        /// Reconciles with an authoritative snapshot. If the update is ahead, this simulation steps
        /// up to its frame and then takes its state. Otherwise the local snapshot for that frame is
        /// compared; if it is missing or differs, the world rewinds, adopts the update and replays
        /// to the frame it was at. For example, at frame 120 a disagreeing update for frame 110
        /// rewinds to 110, overwrites, then steps from 110 to 120 with the recorded commands.
        /// </summary>
        public void ServerGameUpdate (GameStateUpdate update)
        {
            Logger.LogInfo ("ServerGameUpdate current frame: " + frame + " update frame: " + update.frame, Logger.Level.Medium);
            if (update.frame > frame) {
                FastForward (update.frame);
                SetState (update);
            } else {
                GameStateUpdate localUpdate = states.Find (o => o.frame == update.frame);
                if (localUpdate == null || !localUpdate.Equals (update)) {
                    int currentframe = frame;
                    Rewind (update.frame);
                    SetState (update);
                    FastForward (currentframe);
                }
            }
        }

        /// <summary>
        /// Rebuilds the world from a full restore without stepping. Objects absent from the restore
        /// are removed and flushed first, so every remaining object has an entry for First to find.
        /// Units new to this simulation are recreated from the spawn command whose targetUnitId
        /// equals their groupId, offset by id - groupId; on a non-authority copy, a unit with id 42
        /// in group 40 is created as 40 and then moved to 42. Units with no matching command are
        /// logged and skipped.
        /// </summary>
        internal void ServerGameRestore (GameStateRestore restore)
        {
            Logger.LogInfo ("ServerGameRestore frame: " + restore.state.frame, Logger.Level.Medium);
            
            projectileManager.SetState (restore.state.projectileState);
            waveManager.SetState (restore.state.waveState);

            var currentIds = GetObjects().Select(u => u.gameObjectId).ToArray();
            var removedIds = currentIds.Except(restore.state.units.Select(u => u.id));
            foreach (var unit in GetObjectByIds (removedIds)) {
                Remove (unit);
            }
            FlushRemoveList();
            // states holds the restore entries for objects already present; others holds the
            // entries for objects that must be recreated.
            LinqEx.Split(restore.state.units, s => currentIds.Contains(s.id), out List<GameObjectState> states, out List<GameObjectState> others);
            foreach (var unit in GetObjects()) {
                unit.SetState(states.First(s => s.id == unit.gameObjectId));
            }

            foreach (var state in others) {
                var command = restore.commands.Where(c => c.targetUnitId == state.groupId && (c.buttonId == GameButton.ServerCreateMinion ||
                                                                                              c.buttonId == GameButton.SpawnUnitFromActivePowerUp || 
                                                                                              c.buttonId == GameButton.SpawnUnitFromAutomaticPowerUp || 
                                                                                              c.buttonId == GameButton.SpawnUnit || 
                                                                                              c.buttonId == GameButton.ServerSpawnBonus)).FirstOrDefault();
                if (command != null) {
                    var index = state.id - state.groupId;
                    var invoker = GetObjects().FirstOrDefault(u => u.type == GameObjectType.Invoker && u.SummonerComponent.playerId == command.playerId);
                    var spawnFactory = invoker != null ? invoker.SummonerComponent.factory : factory;
                    var spawnUnitd = GetSpawnUnitDescription(command, info.playersConfig.FirstOrDefault(o => o.connection.id == command.playerId));
                    // spawnMultiple false creates only this unit, not its whole group; each other
                    // member gets its own pass through the loop.
                    var unit = InternalSpawnUnit(spawnUnitd, spawnFactory, command.targetUnitId, state.lane, command.buttonId, command.playerId, command.key, command.subKey, command.agentUnitId, state.posx, false)[0];
                    unit.gameObjectId += index;
                    unit.SetState(state);
                } else {
                    Logger.LogError("Couldn't find the command that spawned unit " + state.groupId);
                }
            }

            foreach (GameObject go in GetObjects()) {
                go.PostLoad ();
            }
            SetSimulationStateData (restore.state);
        }

        #endregion

        public PlayerTeam GetWinner ()
        {
            return gameMode.GetWinner(this);
        }

        /// <summary>
        /// Makes the world match a snapshot. Objects missing from it are removed and flushed, then
        /// the remaining and pooled objects are updated by id. After that, every object runs
        /// PostLoad and the simulation-level data, including the frame number, is applied. Removal
        /// comes first so that PostLoad only runs on objects present in the snapshot.
        /// </summary>
        private void SetState (GameStateUpdate state)
        {
            foreach (GameObject go in GetObjectByIds(GetObjects().Select(u => u.gameObjectId).Except(state.units.Select(u => u.id)))) {
                Remove (go);
            }
            FlushRemoveList (); 
            projectileManager.SetState (state.projectileState);
            waveManager.SetState (state.waveState);

            foreach (GameObjectState goState in state.units) {
                CorrectUnitState (goState);
            }
            foreach (GameObject go in GetObjects()) {
                go.PostLoad ();
            }

            SetSimulationStateData (state);
        }

        /// <summary>
        /// Replaces traps and fractioned attacks with new objects built from the snapshot instead
        /// of updating the existing ones. Bonus tasks are restored by index, so the snapshot must
        /// list at least as many tasks as this simulation holds. Setting frame here is what moves
        /// the counter on a rewind.
        /// </summary>
        private void SetSimulationStateData (GameStateUpdate state) {
            frame = state.frame;

            // PostLoad()s dinámicos para inicialización correcta.
            fractionedAttacks = new List<FractionedAttack>();
            foreach (var attackState in state.fractionedAttacks) {
                fractionedAttacks.Add(new Simulation.FractionedAttack(attackState, this));
            }

            traps = new List<Trap>();
            foreach (var trapState in state.traps) {
                traps.Add(new Simulation.Trap(trapState, this));
            }

            for (int i = 0; i < spawnBonusTasks.Count; i++) {
                spawnBonusTasks [i].SetState (state.spawnBonusTasks [i]);
            }

            factory.SetState (state.factoryState);
        }

        /// <summary>
        /// Updates an object from its state, bringing it back from the pool when it is not active.
        /// Returns null with a warning when the id is in neither place.
        /// </summary>
        private GameObject CorrectUnitState (GameObjectState state)
        {
            GameObject go = GetObjectById (state.id);
            if (go == null) {
                go = AddFromPool (state.id);
            }
            if (go == null) {
                Logger.LogWarning ("Object " + state.id + " not found.");
                return null;
            }
            go.SetState (state);
            return go;
        }

        /// <summary>
        /// Moves the pooled object with this id into the active set and out of the pool. Returns
        /// null when the pool has no such id.
        /// </summary>
        internal GameObject AddFromPool (int id)
        {
            GameObject go = GetPool ().Find (o => o.gameObjectId == id);
            if (go == null) {
                return go;
            }
            Add (go);
            GetPool ().Remove (go);
            Logger.Log (string.Format ("[#{0}] minion {1} drawn from pool.", GetFrame (), go.gameObjectId, go.GetHashCode ()), Logger.Level.Medium);

            return go;
        }

        /// <summary>
        /// Decides whether spawns happen locally, whether server commands are broadcast, and
        /// whether Step stores snapshots.
        /// </summary>
        public bool IsAuthority {
            get {
                return authority;
            }
            set {
                authority = value;
            }
        }

        /// <summary>
        /// True only while FastForward is stepping.
        /// </summary>
        public bool fastForwarding { get; private set; }

        public EGameMode GameMode {
            get {
                return gameMode.Mode;
            }
        }

        /// <summary>
        /// Kills only on the authority. The overload that takes a command performs the kill
        /// whatever the authority setting.
        /// </summary>
        internal void KillUnit (GameObject killer, GameObject killee) {
            if (IsAuthority) {
                InternalKillUnit (killer, killee);
            }
        }

        /// <summary>
        /// Announces the kill, removes the target, sets its health to 0 when it has a living
        /// component and notifies its view. The authority also broadcasts a KillUnit command
        /// carrying both ids, using -1 as the agent when there is no killer.
        /// </summary>
        private void InternalKillUnit (GameObject killer, GameObject killee) {
            DispatchEvent (new SimulationEvent {
                type = "UnitDestroyed",
                attacker = killer,
                target = killee
            });
            Remove (killee);
            if (killee.LivingComponent != null) {
                killee.LivingComponent.health = 0;
            }
            killee.DispatchEvent ("OnViewDestroyed", killee);
            if (IsAuthority) {
                DispatchEvent (new SimulationEvent {
                    serverCommand = new PlayerCommand {
                        frame = GetFrame (),
                        buttonId = GameButton.KillUnit,
                        agentUnitId = (killer != null ? killer.gameObjectId : -1),
                        targetUnitId = killee.gameObjectId,
                        fromServer = true
                    }
                });
            }
        }

        /// <summary>
        /// Looks for each id among the active objects first and then in the pool, so a kill still
        /// resolves for an object that is already pooled here. The killer may be absent.
        /// </summary>
        internal void KillUnit (PlayerCommand command) {
            GameObject killer = GetObjectById (command.agentUnitId) ?? GetPool ().Find (o => o.gameObjectId == command.agentUnitId);
            GameObject killee = GetObjectById (command.targetUnitId) ?? GetPool ().Find (o => o.gameObjectId == command.targetUnitId);
            InternalKillUnit (killer, killee);
        }

        /// <summary>
        /// Returns true when an odd number of commands have been recorded.
        /// </summary>
        public bool CreateDeterministicRandom ()
        {
            return commands.Count % 2 == 1;
        }
    }
}
