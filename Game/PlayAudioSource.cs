/*
 * Plays an AudioSource after a delay when enabled, gated by the music or sound level from
 * SoundSettings, and stops and disables it when this component is disabled.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]

public class PlayAudioSource : MonoBehaviour
{
	public AudioSource audioSource;
	public float delay;
	public bool isMusic = true;
	public bool playOnEnable = true;
	
	void Awake()
	{
		// A missing source is looked up on this object; if none is found, the error is logged and
		// one is added.
		if (audioSource == null) {
			audioSource = GetComponent<AudioSource> ();
		}
		if (audioSource == null) {
			Debug.LogError (string.Format ("PlayAudioSource: It was suposed to have an AudioSource in gameObject {0}.", gameObject.name));
			audioSource = gameObject.AddComponent<AudioSource> ();
		}
	}
	
	void OnEnable()
	{
		if(playOnEnable) Play();
	}

	public void Play()
	{
		// The ternary uses the music level only when a source exists and isMusic is set; otherwise
		// the sound level decides. A level of 0 starts nothing.
		if ((audioSource != null && isMusic) ? SoundSettings.GetMusicLevel() > 0 : SoundSettings.GetSoundLevel() > 0)
			StartCoroutine(PlayImpl());
	}

	IEnumerator PlayImpl()
	{
		yield return new WaitForSeconds(delay);
		if (audioSource != null) {
			audioSource.enabled = true;
			audioSource.Play ();
		} else {
			Debug.LogError("PlayerAudioSource : no audio source found in object : " + gameObject.name);
		}
	}

	void OnDisable()
	{
		if (audioSource != null) {
			audioSource.enabled = false;
			audioSource.Stop();
		}
	}
}
