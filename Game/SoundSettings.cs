/*
 * Keeps music and sound levels in PlayerPrefs and applies them by enabling or disabling audio in
 * the scene. Awake writes a default level of 1 for each missing key, loads both into fields,
 * applies them, then listens for SETTINGS_CHANGED to repeat this. The static getters and setters
 * touch only PlayerPrefs, so the fields and the scene change only when SettingsChanged runs.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class SoundSettings : MonoBehaviour {

	private const string MUSIC = "Music";
	private const string SOUND = "Sound";

    public static SoundSettings Instance { get; private set; }

    private float musicLevel = 1;
    public float MusicLevel
    {
        get
        {
            return musicLevel;
        }
        private set
        {
            musicLevel = value;
            PlayerPrefs.SetFloat(MUSIC, musicLevel);
        }
    }

    private float soundLevel = 1;
    public float SoundLevel
    {
        get
        {
            return soundLevel;
        }
        private set
        {
            soundLevel = value;
            // The sound level also drives NGUI's global UI sound volume.
            NGUITools.soundVolume = value;
            PlayerPrefs.SetFloat(SOUND, soundLevel);
        }
    }

    void Awake()
    {
        Instance = this;

        // Defaults are written only for keys not yet saved, so a level the player chose survives
        // restarts.
        if( ! PlayerPrefs.HasKey(SOUND))
        {
            SetSoundLevel(soundLevel);
        }

        if( ! PlayerPrefs.HasKey(MUSIC))
        {
            SetMusicLevel(musicLevel);
        }

        SettingsChanged();

        Messenger.AddListener(MessengerEventsEnum.SETTINGS_CHANGED, SettingsChanged);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.SETTINGS_CHANGED, SettingsChanged);
    }

    void SettingsChanged()
    {
        MusicLevel = GetMusicLevel();
        SoundLevel = GetSoundLevel();

        ApplySoundSettings();
    }

    public static float GetSoundLevel()
    {
        return PlayerPrefs.GetFloat(SOUND, 1);
    }

    public static float GetMusicLevel()
    {
        return PlayerPrefs.GetFloat(MUSIC, 1);
    }

    public static void SetSoundLevel(float value)
    {
        PlayerPrefs.SetFloat(SOUND, value);
    }

    public static void SetMusicLevel(float value)
    {
        PlayerPrefs.SetFloat(MUSIC, value);
    }

    /// <summary>
    /// PlayAudioSource objects are split by isMusic: music sources follow the music level and the
    /// rest follow the sound level. Every other AudioSource, on a GameObject not already handled,
    /// also follows the sound level.
    /// </summary>
    public void ApplySoundSettings()
    {
        List<GameObject> playerSources = new List<GameObject>();
        List<GameObject> soundSources = new List<GameObject>();

        PlayAudioSource[] objectsWithPlayer = FindObjectsOfType<PlayAudioSource>();
        foreach (var p in objectsWithPlayer)
        {
            if (p.isMusic && p.audioSource)
            {
                playerSources.Add(p.audioSource.gameObject);
                SetupSource(p.audioSource, musicLevel, p);
            }
            else if (p.audioSource)
            {
                soundSources.Add(p.audioSource.gameObject);
            }
        }
        foreach(var p in soundSources)
        {
            var playAudio = p.GetComponent<PlayAudioSource>();
            SetupSource(playAudio.audioSource, soundLevel, playAudio);
        }

        var soundObjects = FindObjectsOfType<AudioSource>();
        foreach (var p in soundObjects)
        {
            if (p && !playerSources.Contains(p.gameObject) && !soundSources.Contains(p.gameObject))
            {
                SetupSource(p, soundLevel, null);
            }
        }
    }

    /// <summary>
    /// A level only switches sources on or off: any level above 0 enables and 0 disables, and
    /// volume is never set. Disabling a PlayAudioSource runs its OnDisable, which stops the source.
    /// Re-enabling one runs OnEnable, which plays again when playOnEnable is set.
    /// </summary>
    void SetupSource(AudioSource source, float level, PlayAudioSource player = null)
    {
        bool enable = level > 0;
        source.enabled = enable;      
        if (player)
        {
            player.enabled = enable;
        }
    }
}
