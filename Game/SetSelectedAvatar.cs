using UnityEngine;

/// <summary>
/// The confirm button of the avatar picker: it makes the framed avatar the profile's avatar.
/// </summary>
public class SetSelectedAvatar : MonoBehaviour
{
	/// <summary>
	/// The card framed last in the picker.
	/// </summary>
	public SelectAvatar selected;

	void OnClick()
	{
		if (selected == null || UserProfileController.Instance == null)
			return;
		UserProfileController.Instance.SetAvatar(selected.avatarName);
	}
}
