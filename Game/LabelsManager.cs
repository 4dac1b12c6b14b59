using UnityEngine;

/// <summary>
/// The labels of the menus' header: the player's name, gems and elo. UpdateHeader writes them again
/// from the profile after something has changed them (a new name, a reward, an upgrade).
/// </summary>
public class LabelsManager : MonoBehaviour
{
	public static LabelsManager instance;

	public UILabel labelName;
	public UILabel labelGems;
	public UILabel labelElo;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		UpdateHeader();
	}

	public void UpdateHeader()
	{
		if (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
			return;

		ServiceMessages.PlayerProfileData data = PlayerProfile.Instance.data;
		if (labelGems != null)
			labelGems.text = data.gems.ToString();
		if (data.pub == null)
			return;
		if (labelName != null)
			labelName.text = data.pub.username;
		if (labelElo != null)
			labelElo.text = data.pub.elo.ToString();
	}
}
