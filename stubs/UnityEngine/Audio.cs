// Stand-in for UnityEngine.AudioClip, AudioSource and AudioListener (Unity engine): a source holds its clip and settings; no sound is played or heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        private bool playing;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;

        /// <summary>Playing from Play until Stop; a clip has no length to run out here.</summary>
        public bool isPlaying { get { return playing; } }

        public void Play() { playing = clip != null; }
        public void Play(ulong delay) { Play(); }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
    }
}
