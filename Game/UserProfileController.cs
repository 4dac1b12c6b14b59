using ServiceMessages;
using UnityEngine;

/// <summary>
/// The player's own profile panel: the avatar and flag pickers change the profile through it. A
/// change is written to the local profile, saved to the server and announced with UPDATE_PROFILE.
/// Singleton set in Awake and cleared in OnDestroy.
/// </summary>
public class UserProfileController : MonoBehaviour
{
	public static UserProfileController Instance { get; private set; }

	/// <summary>
	/// The panel's big avatar; it holds the avatar shown, which the avatar picker starts on.
	/// </summary>
	public PlayerAvatarDisplay avatar;
	public PlayerCountryDisplay country;

	private GameObject currentFlagMarker;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	void OnEnable()
	{
		PublicProfile profile = PlayerProfile.Instance != null && PlayerProfile.Instance.data != null ? PlayerProfile.Instance.data.pub : null;
		if (profile == null)
			return;
		if (avatar != null)
			avatar.SetAvatar(profile, true);
		if (country != null)
			country.SetFlag(profile.flag);
	}

	/// <summary>
	/// The flag of the player's profile.
	/// </summary>
	public string FlagId
	{
		get { return PlayerProfile.Instance.data.pub.flag; }
	}

	/// <summary>
	/// The marker shown on the card of the current flag: setting it hides the previous marker and
	/// shows the new one.
	/// </summary>
	public GameObject CurrentFlagMarker
	{
		get { return currentFlagMarker; }
		set
		{
			if (currentFlagMarker != null && currentFlagMarker != value)
				currentFlagMarker.SetActive(false);
			currentFlagMarker = value;
			if (currentFlagMarker != null)
				currentFlagMarker.SetActive(true);
		}
	}

	public void SetFlag(string flagId, GameObject flagMarker)
	{
		CurrentFlagMarker = flagMarker;
		if (FlagId == flagId)
			return;

		PlayerProfile.Instance.data.pub.flag = flagId;
		if (country != null)
			country.SetFlag(flagId);
		SaveAndAnnounce();
	}

	public void SetAvatar(string avatarName)
	{
		if (avatar != null)
			avatar.SetAvatarName(avatarName, true);
		if (PlayerProfile.Instance.data.pub.avatar == avatarName)
			return;

		PlayerProfile.Instance.data.pub.avatar = avatarName;
		SaveAndAnnounce();
	}

	void SaveAndAnnounce()
	{
		PlayerProfile.Instance.Save();
		Messenger<PublicProfile>.Broadcast(MessengerEventsEnum.UPDATE_PROFILE, PlayerProfile.Instance.data.pub);
	}
}
