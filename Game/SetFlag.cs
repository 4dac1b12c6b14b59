using UnityEngine;

/// <summary>
/// One card of the flag picker: a click makes its flag the profile's flag and moves the current
/// flag marker onto this card.
/// </summary>
public class SetFlag : MonoBehaviour
{
	public UserProfileController userProfileController;
	public string id;
	public GameObject flagMarker;

	void OnClick()
	{
		userProfileController.SetFlag(id, flagMarker);
	}
}
