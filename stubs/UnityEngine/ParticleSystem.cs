// Stand-in for UnityEngine.ParticleSystem (Unity engine): holds its play state and settings; emits nothing.
namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public class ParticleSystem : Component
    {
        // Unity's modules are structs that write through to their system.
        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }

        internal bool emissionEnabled = true;
        private bool playing;
        private float playTime;

        public bool playOnAwake = true;
        public bool loop;
        public float duration = 5f;
        public Color startColor = Color.white;
        public float startRotation;
        public float startSize = 1f;
        public float startSpeed = 5f;
        public float startLifetime = 5f;
        public float simulationSpeed = 1f;
        public float playbackSpeed { get { return simulationSpeed; } set { simulationSpeed = value; } }
        public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;

        public EmissionModule emission { get { return new EmissionModule { system = this }; } }
        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }
        /// <summary>
        /// time changes only through this setter and Simulate; in Unity it also advances by itself
        /// while the system plays.
        /// </summary>
        public float time { get { return playTime; } set { playTime = value; } }
        public int particleCount { get { return 0; } }

        private System.Collections.Generic.IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false; }
        public void Pause() { Pause(true); }
        /// <summary>
        /// Pause works the same as Stop here, so isStopped becomes true; in Unity a paused system
        /// reports isPaused rather than isStopped.
        /// </summary>
        public void Pause(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }

        /// <summary>Alive while playing: nothing is emitted, so nothing lingers after a stop.</summary>
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) if (ps.playing) return true; return false; }

        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playTime = restart ? t : ps.playTime + t;
                ps.playing = false;
            }
        }
    }
}
