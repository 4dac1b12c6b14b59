/*
 * Each frame, while music is on and a simulation is running, chooses a clip by the player's tier
 * and restarts playback only when that clip differs from the current one.
 */
using UnityEngine;

public class AudioTier : MonoBehaviour { 
	
	AudioSource audioSource;
    public AudioClip[] audioTiers;
	// Use this for initialization
	public void Start () {

		audioSource = GetComponentInParent<AudioSource>();
		
	}
	
	// Update is called once per frame
	public void Update () {
	
		if (SoundSettings.GetMusicLevel() > 0) {
			Common.Simulation simulation = GameManager.Instance.GetSimulation ();
			if(simulation!=null && !simulation.Finished ())
			{
				AudioClip previousClip = audioSource.clip;
	            // The tier is used directly as the array index, so audioTiers needs an entry for
	            // every tier.
	            audioSource.clip = audioTiers[GameManager.Instance.GetPlayerTier()];
	
				if(previousClip != audioSource.clip)
				{
						audioSource.Play();
				}
			}
		}

	}
}
