/*
 * Rewrites the attached label every frame with the number of armies in the player profile.
 */
using Lanes;
using UnityEngine;

public class NumTeamsLabel : MonoBehaviour {

	UILabel label;

	private void Awake() {
		label = GetComponent<UILabel>();
	}

	private void Update() {
		label.text = PlayerProfile.Instance.data.armies.Count.ToString();
	}

}
