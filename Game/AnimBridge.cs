/*
 * Connects animation events to effects on this object and its descendants: sounds, particle
 * systems, trail renderers and child objects are played, enabled or stopped by name, and several
 * names can be passed at once separated by ';'. Awake caches every particle system and trail
 * (inactive ones too), deactivates the children listed in disableOnStart while remembering them
 * for later lookup, and hashes the time trigger names; Start then fetches the Animator and
 * resolves time trigger layers. While Attacking is true, each effect started is also recorded in
 * attackFX together with the current base-layer state hash, so StopAttackFX can turn them all off
 * later, and the stop methods prune the matching records.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(Animator))]
public class AnimBridge : MonoBehaviour
{
    /// <summary>
    /// Sounds are picked by their clip's name; an entry without an audioSource falls back to
    /// NGUITools in PlayAnimSound, while the dedicated play and stop methods only log a warning for
    /// it.
    /// </summary>
    public AudioClipEntry[] audioClipsEntries;
    [HideInInspector]
    public ParticleSystem[] particleSystems;
    [HideInInspector] public TrailRenderer[] trailRenderer;

    /// <summary>
    /// Assigned in Start rather than Awake, so it is null for any event handled before Start has
    /// run.
    /// </summary>
    Animator animator;

    /// <summary>
    /// Receives one entry per effect started with endWithAnim, tagged with the base-layer state
    /// hash current at that moment.
    /// </summary>
    List<EffectToStop> effectsToStop = new List<EffectToStop>();
    /// <summary>
    /// Holds effects started while Attacking was true; StopAttackFX drains it, and the stop and
    /// disable methods remove the entries for what they turn off.
    /// </summary>
    List<EffectToStop> attackFX = new List<EffectToStop>();
    public List<TimeTrigger> timeTriggers = new List<TimeTrigger>();

    /// <summary>
    /// Names matched exactly against every descendant's name, at any depth, in Awake.
    /// </summary>
    public string[] disableOnStart;
    /// <summary>
    /// Keyed by object name so FindGameObject can still return these objects when FindDeepChild
    /// yields null.
    /// </summary>
    Dictionary<string, GameObject> disabledObjects = new Dictionary<string, GameObject>();

    internal int AttackFXCount { get { return attackFX.Count; } }

    /// <summary>
    /// When true, PlayParticleImpl and EnableGameObjectImpl also add what they start to attackFX.
    /// </summary>
    internal bool Attacking { get; set; }

    /// <summary>
    /// Only forgets the recorded effects; anything still playing keeps playing.
    /// </summary>
    internal void ClearAttackFX()
    {
        attackFX.Clear();
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift unvisited entries; an entry is removed only when
    /// its Stop reports that it actually turned something off. Example: [A playing, B already
    /// stopped] leaves [B].
    /// </summary>
    internal void StopAttackFX()
    {
        for (int i = attackFX.Count - 1; i >= 0; i--)
        {
            if (attackFX[i].Stop())
            {
                attackFX.RemoveAt(i);
            }
        }
    }

    void Awake()
    {
        // Collection includes inactive objects, so particle systems under children deactivated in
        // the next step are still cached.
        RefreshParticles();

        DisableChildrenByName(transform);

        // The hashes must exist before Start searches the layers by nameHash.
        for (int i = 0; i < timeTriggers.Count; i++)
        {
            var timeTrigger = timeTriggers[i];
            // TimeTrigger is a class, so writing through the local variable updates the entry in
            // the list.
            timeTrigger.nameHash = Animator.StringToHash(timeTrigger.name);
            timeTrigger.triggerHash = Animator.StringToHash(timeTrigger.trigger);
        }
    }

    /// <summary>
    /// The arrays are snapshots; call this again after effects are added to or removed from the
    /// hierarchy.
    /// </summary>
    public void RefreshParticles()
    {
        particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        trailRenderer = gameObject.GetComponentsInChildren<TrailRenderer>(true);
    }

    void Start()
    {
        animator = GetComponent<Animator>();
        if (timeTriggers.Count > 0)
        {
            foreach (var timeTrigger in timeTriggers)
            {
                // -1 asks for a search; the loop does not break, so a state found on several
                // layers ends on the highest index (layers 0 and 2 give 2), and a state found
                // nowhere keeps -1.
                if (timeTrigger.layer < 0)
                {
                    for (int i = 0; i < animator.layerCount; i++)
                    {
                        if (animator.HasState(i, timeTrigger.nameHash))
                        {
                            timeTrigger.layer = i;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits for the configured time measured from the state's start, minus the seconds already
    /// played. Example: time 1.5, length 2, normalizedTime 0.25 gives elapsed 0.5 and a wait of 1.0
    /// seconds.
    /// </summary>
    IEnumerator RunTimeTrigger(TimeTrigger timeTrigger, AnimatorControllerParameterType type, AnimatorStateInfo info)
    {
        float waitTime = timeTrigger.time - info.length * info.normalizedTime;
        yield return new WaitForSeconds(waitTime);
        switch (type)
        {
            case AnimatorControllerParameterType.Trigger:
                animator.SetTrigger(timeTrigger.triggerHash);
                break;
            case AnimatorControllerParameterType.Bool:
                animator.SetBool(timeTrigger.triggerHash, true);
                // Keeps the bool true until the resolved layer leaves the named state, so
                // timeTrigger.layer must already be a valid index.
                while (animator.GetCurrentAnimatorStateInfo(timeTrigger.layer).shortNameHash == timeTrigger.nameHash)
                {
                    yield return null;
                }
                if (timeTrigger.waitForReset > 0)
                {
                    yield return new WaitForSeconds(timeTrigger.waitForReset);
                }
                animator.SetBool(timeTrigger.triggerHash, false);

                break;
            default:
                Debug.LogError(type.ToString() + "unsupported");
                break;
        }
        // A null handle marks the trigger as idle.
        timeTrigger.coroutine = null;
    }

    /// <summary>
    /// Looks up the parameter type by hash: a bool is reset to false, while a trigger is left
    /// alone. It then stops the coroutine, so it expects timeTrigger.coroutine to hold a running
    /// one.
    /// </summary>
    void StopTimeTrigger(TimeTrigger timeTrigger)
    {
        var p = animator.parameters.FirstOrDefault(p2 => p2.nameHash == timeTrigger.triggerHash);
        switch (p.type)
        {
            case AnimatorControllerParameterType.Trigger:
                break;
            case AnimatorControllerParameterType.Bool:
                animator.SetBool(timeTrigger.triggerHash, false);
                break;
        }

        StopCoroutine(timeTrigger.coroutine);
        timeTrigger.coroutine = null;
    }

    /// <summary>
    /// Plays every entry whose clip name is among the ';'-separated names, so "hit;swing" plays
    /// both, and entries sharing a clip all play. Nothing plays while the sound level is 0.
    /// </summary>
    public void PlayAnimSound(string soundName)
    {
        if (SoundSettings.Instance.SoundLevel > 0)
        {
            string[] words = soundName.Split(';');

            foreach (AudioClipEntry audioEntry in audioClipsEntries.Where(o => words.Contains(o.clip.name)))
            {
                if (audioEntry.audioSource != null)
                {
                    audioEntry.audioSource.PlayOneShot(audioEntry.clip);
                }
                else
                {
                    NGUITools.PlaySound(audioEntry.clip);
                }
            }
        }
    }

    /// <summary>
    /// Assigning the clip and calling Play cuts whatever that source was playing before; unlike
    /// PlayOneShot, only one dedicated clip per source can sound at a time.
    /// </summary>
    public void PlayDedicatedSound(string soundName)
    {
        if (SoundSettings.Instance.SoundLevel > 0)
        {
            string[] words = soundName.Split(';');

            foreach (AudioClipEntry audioEntry in audioClipsEntries.Where(o => words.Contains(o.clip.name)))
            {
                if (audioEntry.audioSource != null)
                {
                    audioEntry.audioSource.clip = audioEntry.clip;
                    audioEntry.audioSource.Play();
                }
                else
                {
                    Debug.LogWarning("PlayDedicatedSound: no Audiosource selected for " + soundName + "!");
                }
            }
        }
    }

    /// <summary>
    /// Stops a source only while its current clip is this entry's clip, so a sound later assigned
    /// to the same source is not cut. Like the play methods, it does nothing while the sound level
    /// is 0.
    /// </summary>
    public void StopDedicatedSound(string soundName)
    {
        if (SoundSettings.Instance.SoundLevel > 0)
        {
            string[] words = soundName.Split(';');

            foreach (AudioClipEntry audioEntry in audioClipsEntries.Where(o => words.Contains(o.clip.name)))
            {
                if (audioEntry.audioSource != null)
                {
                    if (audioEntry.audioSource.clip == audioEntry.clip)
                    {
                        audioEntry.audioSource.Stop();
                    }
                    else if (audioEntry.audioSource.clip != null)
                    {
                        Debug.LogWarning("StopDedicatedSound: Audiosource found for " + soundName + ", but it's playing " + audioEntry.audioSource.clip.name + " instead!");
                    }
                }
                else
                {
                    Debug.LogWarning("StopDedicatedSound: no Audiosource selected for " + soundName + "!");
                }
            }
        }
    }

    /// <summary>
    /// Does not record the effect for ending with the animation, but still adds it to attackFX when
    /// Attacking is true.
    /// </summary>
    public void PlayParticle(string particleName)
    {
        PlayParticleImpl(particleName, endWithAnim: false);
    }

    /// <summary>
    /// Exceptions are logged with the particle names and object name instead of propagating out of
    /// the animation event.
    /// </summary>
    public void PlayAnimParticle(string particleName)
    {
        try
        {
            PlayParticleImpl(particleName, endWithAnim: true);
        }
        catch (System.Exception e)
        {
            Debug.LogError(string.Format("Error PlayParticle('{0}') in object {1}: {2}", particleName, gameObject.name, e.ToString()));
        }
    }

    void PlayParticleImpl(string particleName, bool endWithAnim)
    {
        // Only base layer 0 is read; with no animator yet (before Start), effects still play but
        // nothing is recorded.
        var info = animator == null ? default(AnimatorStateInfo?) : animator.GetCurrentAnimatorStateInfo(0);
        string[] words = particleName.Split(';');

        // Cached entries may have been destroyed since RefreshParticles, so null ones are skipped.
        foreach (ParticleSystem o in particleSystems.Where(o => o != null))
        {
            // Exact name match; several systems with the same name all start.
            if (words.Contains(o.name))
            {
                if (!o.gameObject.activeSelf)
                {
                    o.gameObject.SetActive(true);
                }

                o.Play();
                if (info.HasValue)
                {
                    var i = info.Value;
                    if (endWithAnim && effectsToStop != null)
                    {
                        effectsToStop.Add(new EffectToStop(i.shortNameHash, o, null, null));
                    }
                    if (Attacking)
                    {
                        attackFX.Add(new EffectToStop(i.shortNameHash, o, null, null));
                    }
                }
            }
        }

        // Trails have no play call; they are shown by activating their object and enabling the
        // renderer.
        foreach (TrailRenderer o in trailRenderer.Where(o => o != null))
        {
            if (words.Contains(o.name))
            {
                if (!o.gameObject.activeSelf)
                {
                    o.gameObject.SetActive(true);
                }
                o.enabled = true;
                if (info.HasValue)
                {
                    var i = info.Value;
                    if (endWithAnim && effectsToStop != null)
                    {
                        effectsToStop.Add(new EffectToStop(i.shortNameHash, null, o, null));
                    }
                    if (Attacking)
                    {
                        attackFX.Add(new EffectToStop(i.shortNameHash, null, o, null));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses transform.FindChild rather than FindGameObject, so it neither consults disabledObjects
    /// nor warns when the child is missing.
    /// </summary>
    public void Deactivate(string childName)
    {
        var go = transform.FindChild(childName);
        if (go)
        {
            go.gameObject.SetActive(false);
        }
    }

    public void Activate(string childName)
    {
        var go = transform.FindChild(childName);
        if (go)
        {
            go.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stops every cached particle system and trail and drops their attackFX entries; entries for
    /// enabled objects stay.
    /// </summary>
    public void StopAllParticles()
    {
        try
        {
            foreach (var particle in particleSystems)
            {
                if (particle == null)
                {
                    attackFX.RemoveAll(fx => fx.particle == particle);
                    continue;
                }
                particle.Stop();
                attackFX.RemoveAll(fx => fx.particle == particle);
            }

            foreach (var trail in trailRenderer)
            {
                if (trail == null)
                {
                    attackFX.RemoveAll(fx => fx.trail == trail);
                    continue;
                }
                trail.enabled = false;
                attackFX.RemoveAll(fx => fx.trail == trail);
            }

        }
        catch (System.Exception e)
        {
            Debug.LogError(string.Format("Error StopAllParticlel() in object {0}: {1}", gameObject.name, e.ToString()));
        }
    }

    /// <summary>
    /// Same as StopAllParticles, but only for particle systems and trails whose name is among the
    /// ';'-separated names.
    /// </summary>
    public void StopParticle(string particleName)
    {
        try
        {
            string[] words = particleName.Split(';');
            foreach (var particle in particleSystems)
            {
                if (particle == null)
                {
                    attackFX.RemoveAll(fx => fx.particle == particle);
                    continue;
                }
                if (words.Contains(particle.name))
                {
                    particle.Stop();
                    attackFX.RemoveAll(fx => fx.particle == particle);
                }
            }
            foreach (var trail in trailRenderer)
            {
                if (trail == null)
                {
                    attackFX.RemoveAll(fx => fx.trail == trail);
                    continue;
                }
                if (words.Contains(trail.name))
                {
                    trail.enabled = false;
                    attackFX.RemoveAll(fx => fx.trail == trail);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(string.Format("Error StopParticle('{0}') in object {1}: {2}", particleName, gameObject.name, e.ToString()));
        }
    }

    public void OnAttack(string particleName)
    {
    }

    /// <summary>
    /// Walks the whole hierarchy depth first; when two children share a listed name, both are
    /// disabled and the map keeps the last one found.
    /// </summary>
    void DisableChildrenByName(Transform transform)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (disableOnStart.Contains(t.name))
            {
                // Storing it by name lets FindGameObject reach the object after it has been
                // deactivated.
                disabledObjects[t.name] = t.gameObject;
                t.gameObject.SetActive(false);
            }
            DisableChildrenByName(t);
        }
    }


    /// <summary>
    /// Searches the whole hierarchy by name first, then the objects disabled at start; logs a
    /// warning and returns null when both fail.
    /// </summary>
    Transform FindGameObject(string _objectName)
    {
        Transform t = transform.FindDeepChild(_objectName);

        if (t == null && disabledObjects.ContainsKey(_objectName))
        {
            t = disabledObjects[_objectName].transform;
        }

        if (t == null)
        {
            Debug.LogWarning("AnimBridge.FindGameObject : object not found: " + _objectName);
        }

        return t;
    }

    /// <summary>
    /// Reads animator directly, unlike PlayParticleImpl, so it needs Start to have run.
    /// </summary>
    public void EnableGameObjectImpl(string objectName, bool endWithAnim)
    {
        Transform t = FindGameObject(objectName);
        if (t != null)
        {
            t.gameObject.SetActive(true);
            var info = animator.GetCurrentAnimatorStateInfo(0);

            if (endWithAnim)
            {
                effectsToStop.Add(new EffectToStop(info.shortNameHash, null, null, t));
            }

            if (Attacking)
            {
                attackFX.Add(new EffectToStop(info.shortNameHash, null, null, t));
            }
        }
    }

    /// <summary>
    /// Enables without recording the object in effectsToStop; the Attacking record still applies.
    /// </summary>
    public void EnableGameObjectKeep(string objectName)
    {
        EnableGameObjectImpl(objectName, endWithAnim: false);
    }

    public void EnableGameObject(string objectName)
    {
        EnableGameObjectImpl(objectName, endWithAnim: true);
    }

    /// <summary>
    /// Removes only the object's attackFX entries; effectsToStop is left as it is.
    /// </summary>
    public void DisableGameObject(string objectName)
    {
        Transform t = FindGameObject(objectName);
        if (t != null && t.gameObject != null)
        {
            t.gameObject.SetActive(false);
            attackFX.RemoveAll(fx => fx.transform == t);
        }
    }

    /// <summary>
    /// Re-enables the object after the delay regardless of what happened to it during the wait.
    /// </summary>
    public IEnumerator DisableGameObjectTempImpl(string objectName, float time)
    {
        Transform t = FindGameObject(objectName);
        if (t != null && t.gameObject != null)
        {
            t.gameObject.SetActive(false);
            yield return new WaitForSeconds(time);
            t.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Expects "name, seconds": spaces are removed and the number is parsed with the invariant
    /// culture, so "Shield, 1.5" hides Shield for 1.5 seconds. Missing or unparsable input is
    /// ignored, and extra fields are dropped.
    /// </summary>
    public void DisableGameObjectTemp(string args)
    {
        var strings = args.Replace(" ", string.Empty).Split(',');
        float time;
        if (strings.Length >= 2 && float.TryParse(strings[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out time))
        {
            StartCoroutine(DisableGameObjectTempImpl(strings[0], time));
        }
    }

    /// <summary>
    /// Each entry targets one kind of effect; Stop checks particle, then trail, then transform, and
    /// acts on the first that is not null.
    /// </summary>
    struct EffectToStop
    {
        public int animHash;
        public ParticleSystem particle;
        public TrailRenderer trail;
        public Transform transform;

        public EffectToStop(int _animHash, ParticleSystem _particle, TrailRenderer _trail, Transform _transform)
        {
            animHash = _animHash;
            particle = _particle;
            trail = _trail;
            transform = _transform;
        }

        /// <summary>
        /// Returns true only when it actually turned something off (it was playing, enabled or
        /// active), and false when the target was already off or every field is null.
        /// </summary>
        internal bool Stop()
        {
            bool stopped = false;
            if (particle != null)
            {
                stopped |= particle.isPlaying;
                particle.Stop();
            }
            else if (trail != null)
            {
                stopped |= trail.enabled;
                trail.enabled = false;
            }
            else if (transform != null)
            {
                stopped |= transform.gameObject.activeSelf;
                transform.gameObject.SetActive(false);
            }
            return stopped;
        }
    }

    /// <summary>
    /// Does nothing if this object has no UseViewEffectsData component.
    /// </summary>
    public void SetMaterialEffect(string effectName)
    {
        UseViewEffectsData item = GetComponent<UseViewEffectsData>();
        if (item)
        {
            item.EffectName = effectName;
        }
    }

    public void DeactivateShadow()
    {
    }

    [System.Serializable]
    public class TimeTrigger
    {
        /// <summary>
        /// name is the animator state name, and trigger is the parameter set when the wait ends.
        /// </summary>
        public string name;
        public string trigger;
        /// <summary>
        /// Seconds measured from the start of the state.
        /// </summary>
        public float time;
        [Lanes.Comment("Only for bool")]
        public float waitForReset;
        public bool requireStay = true;
        [Lanes.Comment("Leave as -1 to search for the animation name in all layers")]
        public int layer = -1;

        /// <summary>
        /// Filled in Awake from name and trigger.
        /// </summary>
        internal int nameHash;
        internal int triggerHash;
        /// <summary>
        /// Handle of the running RunTimeTrigger; null when idle.
        /// </summary>
        internal Coroutine coroutine;
    }

    [System.Serializable]
    public struct AudioClipEntry
    {
        public AudioClip clip;
        public AudioSource audioSource;
    }
}
