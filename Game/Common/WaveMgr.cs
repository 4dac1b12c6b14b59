/*
 * A wave is a point that sweeps along one lane each frame, hitting objects in the area it covers
 * and recording their ids so each is hit only once. WaveConfig carries the launch data, and
 * Wave.Init turns it into running state; Init is also used to reset a pooled wave. A wave ends
 * when it passes its target position, passes the lane end, or reaches its hit count. WaveManager
 * keeps live waves and a dead pool keyed by id. It also snapshots and restores id, deployer,
 * position and hit ids through GetState and SetState.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    using Messages;

    class WaveConfig
    {
        public List<string> modifiers;
        public PowerType powerType;
        public HitParams hitParams;
        public Simulation simulation;
        public Influence targettingInfluence;
        public Influence deployInfluence;
        public GameObject deployer;
        public PlayerTeam team;
        public int lane;
        public float originPosx;
        public float targetPosx;
        public float speed;
        public string powerId;
        public int powerDepth;

        public bool shoveToTarget;
        public float shoveTarget;

        /// <summary>
        /// A null radius means each step's query area is sized by the distance travelled that
        /// frame.
        /// </summary>
        public float? radius;
    }

    class Wave
    {
        AttackDeployContext deploy;
        public int id;

        Influence stepInfluence;
        Influence deployInfluence;
        PlayerTeam team;

        internal float posx;
        float targetPosx;
        float speed;
        int powerDepth;
        float? radius;
        public bool shouldDestroy;
        /// <summary>
        /// Holds the gameObjectIds hit so far. It is handed to InfluenceHelper.Affected each step
        /// and used to reduce the remaining hit count.
        /// </summary>
        List<int> affected = new List<int>();

        bool shoveToTarget;
        float shoveTarget;

        public Wave(WaveConfig config, int id)
        {
            this.id = id;
            Init(config);
        }
        
        /// <summary>
        /// Resets every field, including the hit list, so a pooled wave behaves like a new one. The
        /// id is left unchanged.
        /// </summary>
        public void Init(WaveConfig config)
        {
            deploy = new AttackDeployContext(config.simulation, config.deployer, config.lane, config.powerId, config.deployInfluence, config.modifiers,
                config.powerType, config.hitParams);
            // The influence is copied because Update edits distance, radius, type, count and flags
            // on it each step. The two cleared flags would otherwise alter the area computed here.
            stepInfluence = config.targettingInfluence.Copy();
            stepInfluence.flags &= ~(InfluenceFlags.ExtendAreaByLength | InfluenceFlags.RegularAttackRange);
            deployInfluence = config.deployInfluence;
            team = config.team;
            posx = config.originPosx;
            targetPosx = config.targetPosx;
            // Speed is signed toward the target: origin 4, target -6 and speed 3 give -3. Equal
            // origin and target give a speed of 0.
            speed = config.speed*Math.Sign(config.targetPosx - config.originPosx);
            powerDepth = config.powerDepth;


            shouldDestroy = false;
            affected.Clear();
            shoveToTarget = config.shoveToTarget;
            shoveTarget = config.shoveTarget;
            radius = config.radius;
        }

        public GameObject Deployer {
            get {
                return deploy.attacker;
            }
            set {
                deploy.attacker = value;
            }
        }

        internal IEnumerable<int> Affected {
            get {
                return affected;
            }
            set {
                // ToList stores a separate list rather than the caller's sequence.
                affected = value.ToList();
            }
        }

        public void Update(float deltaTime)
        {
            if(shouldDestroy) return;
            
            posx += speed*deltaTime;

            if (radius.HasValue)
            {
                // With a fixed radius, the area is centred on the new posx.
                stepInfluence.distance = 0;
                stepInfluence.radius = radius.Value;
            }
            else
            {
                // Otherwise the area is sized by this frame's travel: speed -3 and deltaTime 0.5
                // give a step of -1.5, a distance of 1.5 and a radius of 1.5.
                var distanceStep = speed * deltaTime;
                stepInfluence.distance = -distanceStep;
                stepInfluence.radius = Math.Abs(distanceStep);
            }

            var orgType = stepInfluence.type;
            // Type is forced to Area only for this query and restored afterwards.
            // ForceSameLaneValue is left set on the copy.
            stepInfluence.type = InfluenceType.Area;
            stepInfluence.flags |= InfluenceFlags.ForceSameLaneValue;
            var lastCount = stepInfluence.count;
            // A count of 0 means no limit. Otherwise the query asks only for the remaining hits:
            // count 5 with 2 already hit asks for 3. The count is restored right after.
            if (lastCount != 0)
                stepInfluence.count -= affected.Count;
            var affectedObjs = InfluenceHelper.Affected(deploy.simulation, deploy.attacker, team, posx, deploy.lane, speed, stepInfluence, null, affected).ToArray();
            stepInfluence.count = lastCount;
            stepInfluence.type = orgType;

            // Ids are recorded before the impacts run.
            affected.AddRange(affectedObjs.Select(a => a.gameObjectId));

            foreach (var enemy in affectedObjs)
            {
                Impact(enemy);
            }
            { // lambda excluded variables
                int sign = Math.Sign(speed);
                // The wave ends once posx has passed targetPosx in the direction of travel, or is
                // beyond the lane end. For example, target 10, sign +1 and posx 10.5 give (10 -
                // 10.5) * 1 < 0. posx then snaps to targetPosx.
                if ((targetPosx - posx) * sign < 0 || posx * sign > deploy.simulation.globals.laneLength / 2)
                {
                    posx = targetPosx;
                    shouldDestroy = true;
                }
                else if (lastCount > 0 && affected.Count >= lastCount)
                {
                    // With a limited count, the wave also ends once the total hits reach it.
                    shouldDestroy = true;
                }
            }
        }

        void Impact(GameObject enemy)
        {
            if (shoveToTarget)
            {
                // The absolute shoveTarget is turned into a shove_amount. Without an attacker it
                // is measured from the wave's posx in the travel direction; otherwise it is
                // measured from the attacker's posx times its SpeedFactor. This writes into
                // deploy.hitParams, so the value carries over to later hits.
                deploy.hitParams.shove_amount = deploy.attacker == null ? (shoveTarget - posx)*Math.Sign(speed) : // if attacker is null, then we're in pure simulation. the shove amount is tested/calculated by the backend
                    (shoveTarget - deploy.attacker.posx) * GameUtils.SpeedFactor(deploy.attacker);

                deploy.hitParams.shove_to_distance = true;
            }
            // The secondary deploy influence is centred on the wave's posx, on the enemy's lane,
            // with the enemy as target.
            GameUtils.DeployAttack(deploy,
                InfluenceHelper.Affected(deploy.simulation, deploy.attacker, team, posx, enemy.lane, speed, deployInfluence, enemy, null),
                    powerDepth, true);
        }
    }

    /// <summary>
    /// Works like ProjectileManager, but sends no thrower notification and has no updating guard.
    /// </summary>
    public class WaveManager
    {
        Simulation simulation;

        List<Wave> waves = new List<Wave>();
        List<Wave> deadPool = new List<Wave>();
        List<Wave> stateHold = new List<Wave>();
        
        public WaveManager(Simulation simulation)
        {
            this.simulation = simulation;
        }

        public void SetState(WaveManagerState s)
        {
            stateHold.Clear();
            stateHold.AddRange(waves); // Save everything as a backup
            waves.Clear(); // Clear the actual waves

            foreach (Messages.WaveState w in s.waves)
            {
                // Reverse picks the most recently added wave with that id. Removing it from
                // stateHold lets a repeated id match an older one.
                Wave waveObj = stateHold.Reverse<Wave>().FirstOrDefault(o => o.id == w.id);
                if (waveObj != null)
                {
                    waveObj.Deployer = simulation.GetObjectById(w.deployerId);
                    waveObj.posx = w.posx;
                    waveObj.shouldDestroy = false;
                    // Restoring the hit ids keeps objects already hit from being hit again after
                    // the state is applied.
                    waveObj.Affected = w.affected;
                    waves.Add(waveObj);
                    stateHold.Remove(waveObj);
                }
            }
            // Whatever was not in the server state, we destroy
            foreach (Wave p in stateHold)
            {
                KillWave(p);
            }
        }

        public WaveManagerState GetState()
        {
            var result = new WaveManagerState();
            foreach (var p in waves)
            {
                var ps = new WaveState();
                ps.deployerId = p.Deployer != null ? p.Deployer.gameObjectId : -1;
                ps.id = p.id;
                ps.posx = p.posx;
                ps.affected = p.Affected.ToList();
                result.waves.Add(ps);
            }

            return result;
        }

        internal Wave GetWave(int id)
        {
            return waves.Find(o => o.id == id);
        }

        internal IEnumerable<Wave> GetWaves(GameObject thrower) {
            return waves.Where(o => o.Deployer == thrower);
        }

        /// <summary>
        /// Looks up a matching id in the dead pool first, then in the live list. A reused wave is
        /// reset through Init, and its deployer comes from waveConfig.
        /// </summary>
        internal Wave CreateNew(WaveConfig waveConfig, int id, GameObject gameObject)
        {
            Wave wave = deadPool.Find(o => o.id == id);
            if (wave == null)
            {
                wave = waves.Find(o => o.id == id);
            }

            if (wave != null)
            {
                if (!waves.Contains(wave))
                    waves.Add(wave);
                deadPool.Remove(wave);
                wave.Init(waveConfig);
            }
            else
            {
                wave = new Wave(waveConfig, id);
                waves.Add(wave);
            }
            return wave;
        }

        public void Update(float deltaTime)
        {
            var toDie = new List<Wave>();

            // As in ProjectileManager, finished waves are collected first and removed afterwards,
            // so the list is not changed during the foreach.
            foreach (var wave in waves)
            {
                if (!wave.shouldDestroy)
                {
                    wave.Update(deltaTime);
                }
                if (wave.shouldDestroy)
                {
                    toDie.Add(wave);
                }
            }
            foreach (var p in toDie)
            {
                if (!deadPool.Contains(p))
                {
                    deadPool.Add(p);
                }
                waves.Remove(p);
            }
        }

        internal void AbortWave(Wave p)
        {
            // Only flags the wave, and the next Update retires it.
            p.shouldDestroy = true;
        }

        internal void KillWave(int id)
        {
            KillWave(GetWave(id));
        }

        /// <summary>
        /// Removes the wave at once, unlike AbortWave.
        /// </summary>
        void KillWave(Wave wave)
        {
            if (wave != null)
            {
                if (!deadPool.Contains(wave))
                {
                    deadPool.Add(wave);
                }
                waves.Remove(wave);
            }
        }
    }
}
