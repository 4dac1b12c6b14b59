using UnityEngine;

/// <summary>
/// Sign-in to the platform's game services (achievements, account linking). This player has no
/// game services: no sign-in starts and their screens never open.
/// </summary>
public class GameServicesManager : MonoBehaviour
{
	/// <summary>
	/// True while a sign-in runs; the lobby session is kept while the app is paused for it.
	/// </summary>
	public static bool LoginInProgress { get; private set; }

	/// <summary>
	/// True while the services' own screens are open over the game.
	/// </summary>
	public static bool IsServicesUIOpen { get; private set; }

	public static GameServicesManager instance { get; private set; }

	/// <summary>
	/// Never signed in, so there is no game services id.
	/// </summary>
	public bool IsLoggedIn { get { return false; } }

	public string GameServiceId { get { return string.Empty; } }

	/// <summary>
	/// Whether this manager's sign-in is running (LoginInProgress).
	/// </summary>
	public bool IsLoggingIn { get { return LoginInProgress; } }

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Asks the platform to sign in. With no game services nothing starts: the player stays signed
	/// out.
	/// </summary>
	public void SignIn()
	{
		Debug.Log("GameServicesManager.SignIn : no game services on this platform");
	}

	/// <summary>
	/// Opens the platform's achievements screen; only a signed-in player has one.
	/// </summary>
	public void ShowAchievementsUI()
	{
		if (!IsLoggedIn)
		{
			Debug.Log("GameServicesManager.ShowAchievementsUI : not signed in");
			return;
		}
		IsServicesUIOpen = true;
	}

	/// <summary>
	/// Reports the profile's completed achievements to the platform; only a signed-in player's are
	/// reported.
	/// </summary>
	public void UpdateAchievements()
	{
		if (!IsLoggedIn)
		{
			Debug.Log("GameServicesManager.UpdateAchievements : not signed in, nothing reported");
			return;
		}
	}
}
