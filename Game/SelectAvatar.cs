using UnityEngine;

/// <summary>
/// One card of the avatar picker. A click frames it as the picked avatar; SetSelectedAvatar then
/// applies the pick. bgUnlocked shows on avatars the player has unlocked.
/// </summary>
public class SelectAvatar : MonoBehaviour
{
	public string avatarName;
	public GameObject bgUnlocked;
	public GameObject frame;
	public SetSelectedAvatar setSelected;

	void OnClick()
	{
		frameOn();
	}

	/// <summary>
	/// Frames this card and takes the frame off the card picked before.
	/// </summary>
	public void frameOn()
	{
		if (setSelected != null)
		{
			if (setSelected.selected != null && setSelected.selected != this)
				setSelected.selected.frameOff();
			setSelected.selected = this;
		}
		if (frame != null)
			frame.SetActive(true);
	}

	public void frameOff()
	{
		if (frame != null)
			frame.SetActive(false);
	}
}
