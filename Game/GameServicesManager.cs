using UnityEngine;
using GooglePlayGames;

/// <summary>
/// Sign-in to the platform's game services (achievements, account linking). A sign-in starts with
/// the manager; the signed-in player's id is handed to the account linking and broadcast
/// (GAMESERVICE_ID_CHANGED).
/// </summary>
public class GameServicesManager : MonoBehaviour
{
	/// <summary>
	/// True while a sign-in runs; the lobby session is kept while the app is paused for it.
	/// </summary>
	public static bool LoginInProgress { get { return instance && instance.IsLoggingIn; } }

	/// <summary>
	/// True while the services' own screens are open over the game.
	/// </summary>
	public static bool IsServicesUIOpen { get { return instance && instance.servicesUIOpen; } }

	public static GameServicesManager instance { get; private set; }

	public bool IsLoggedIn { get { return PlayGamesPlatform.Instance.IsAuthenticated(); } }

	/// <summary>
	/// The signed-in player's id; empty while signed out.
	/// </summary>
	public string GameServiceId { get { return PlayGamesPlatform.Instance.GetUserId(); } }

	/// <summary>
	/// Whether this manager's sign-in is running (LoginInProgress).
	/// </summary>
	public bool IsLoggingIn { get; private set; }

	bool servicesUIOpen;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		SignIn();
	}

	/// <summary>
	/// The services' screens are closed once the game comes back.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (!pause)
			servicesUIOpen = false;
	}

	/// <summary>
	/// Asks the platform to sign in; the answer comes later.
	/// </summary>
	public void SignIn()
	{
		if (IsLoggingIn)
			return;
		IsLoggingIn = true;
		PlayGamesPlatform.Instance.Authenticate(OnSignIn);
	}

	void OnSignIn(SignInStatus status)
	{
		IsLoggingIn = false;
		Debug.Log("GameServicesManager.OnSignIn : status=" + status + " id=" + GameServiceId);
		if (status == SignInStatus.Success)
		{
			if (AccountManager.Instance != null)
				AccountManager.Instance.CheckGameServiceIdChanged(GameServiceId);
			UpdateAchievements();
		}
		Messenger<string>.Broadcast(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, GameServiceId, MessengerMode.DONT_REQUIRE_LISTENER);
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
		servicesUIOpen = true;
		PlayGamesPlatform.Instance.ShowAchievementsUI();
	}

	/// <summary>
	/// Reports the profile's completed achievements to the platform; only a signed-in player's are
	/// reported.
	/// </summary>
	public void UpdateAchievements()
	{
		if (!IsLoggedIn || !PlayerProfile.IsLoaded)
		{
			Debug.Log("GameServicesManager.UpdateAchievements : not signed in, nothing reported");
			return;
		}
		foreach (var achievement in PlayerProfile.Instance.data.achievements)
		{
			Model.Achievement model;
			if (achievement.completed && Lanes.Content.Achievements.TryGetValue(achievement.id, out model) && !string.IsNullOrEmpty(model.idGooglePlay))
				PlayGamesPlatform.Instance.ReportProgress(model.idGooglePlay, 100.0, null);
		}
	}
}
