using GameObject = UnityEngine.GameObject;
using Common;
using InGame.Utils;
using ServiceMessages;
using UnityEngine;

/// <summary>
/// Fills the achievements grid with either gem challenges or avatar rewards and shows claimable
/// counts on the two tab badges.
/// </summary>
public class FillAchievements : MonoBehaviour {
	/// <summary>
	/// Prefab of the achievement us user friendly
	/// </summary>
	public GameObject achievementPrefab;
	
	public UIScrollView scrollView;
	public UIGrid grid;
	
	public int childDepth;

	public GameObject ChallengeNotification;
	public GameObject AvatarNotification;

	public GameObject[] ButtonGameServicesOff;
	
	private PlayerProfileData profile;

	private float prevDragX;
	private float prevDragY;
	private bool isAvatar;
	private bool isStarted;

	private GameServicesManager gps_manager;

	private void Awake()
	{
		// The profile reference is cached once. Reload replaces the grid contents but keeps this
		// same reference.
		profile = PlayerProfile.Instance.data;

		gps_manager = FindObjectOfType<GameServicesManager>();
	}
	
	/// <summary>
	/// Populate the grid with client loaded achievements and store you in the prefabs associated with this script
	/// </summary>
	private void Start() {
		prevDragX = 0f;
		prevDragY = 0f;
		isAvatar = false;
		
		notificationLogic();
		
		PopulateGrid();

		isStarted = true;

		gps_manager.UpdateAchievements();

		// Applies the current login state right away instead of waiting for the first
		// GAMESERVICE_ID_CHANGED event.
		OnGameServicesLogin(gps_manager.GameServiceId);

		Messenger<string>.AddListener(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, OnGameServicesLogin);
	}

	private void OnDestroy()
	{
		// The listener is added only in Start, so it is removed only if Start has run.
		if (isStarted)
		{
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, OnGameServicesLogin);
		}
	}

	private void OnGameServicesLogin(string gameServiceId)
	{
		if (ButtonGameServicesOff == null)
			return;

		foreach (var button in ButtonGameServicesOff)
		{
			button.SetActive(!gps_manager.IsLoggedIn && !gps_manager.IsLoggingIn);
		}
	}

	private void PopulateGrid()
	{
		// The scroll position is saved before the children are destroyed and restored after the
		// reposition, so switching tabs or reloading keeps the view in place.
		UnityUtils.GetDragAmount(scrollView, out prevDragX, out prevDragY);
		NGUITools.DestroyChildren(grid.transform);
		
		for (int i = 0; i < profile.achievements.Count; i++)
		{
			Achievement achievementDisplay = profile.achievements[i];
			Model.Achievement achievement = Lanes.Content.Achievements[achievementDisplay.id];
			
			// Filters
			if (isAvatar && achievement.reward.avatars.Count == 0)
			{
				continue;
			}
			if (!isAvatar && achievement.reward.gems == 0)
			{
				continue;
			}
			
			GameObject newObj = NGUITools.AddChild(grid.gameObject, achievementPrefab);
			UIDragScrollView newObjComponent = newObj.GetComponent<UIDragScrollView>();
			newObjComponent.scrollView = scrollView;
			
			newObj.GetComponent<UIWidget>().depth = childDepth;
			newObj.GetComponent<AchievementWidgetController>().Setup(this, profile, i, achievement);
			// The name is the zero-padded order, for example order 7 gives "Achievement_007". This
			// makes alphabetic sorting follow order for values up to 999.
			newObj.name = "Achievement_" + achievement.order.ToString("000");
		}
		grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.Reposition();
		scrollView.RestrictWithinBounds(true);
		scrollView.SetDragAmount(prevDragX, prevDragY, true);
	}

	public void Reload()
	{
		// This is a one-shot listener that removes itself in MsgReceiveProfileLoaded. Calling
		// Reload twice before the profile loads would register it twice.
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);
		Lanes.ClientSession.instance.Send("ProfileRequest");
		Messenger<PublicProfile>.Broadcast(MessengerEventsEnum.UPDATE_PROFILE, profile.pub);
	}
	
	private void MsgReceiveProfileLoaded()
	{
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);
		notificationLogic();
		PopulateGrid();
	}

	public void showChallenges() {
		isAvatar = false;
		PopulateGrid();
	}

	public void showAvatars() {
		isAvatar = true;
		PopulateGrid();
	}

	public void showAchievementsUI()
	{
		if (gps_manager)
		{
			if (gps_manager.IsLoggedIn)
			{
				gps_manager.ShowAchievementsUI();
			}
			else
			{
				gps_manager.SignIn();
			}
		}
	}

	private void notificationLogic() {
		int challenges_count = 0;
		int avatar_count = 0;
		for (int i = 0; i < profile.achievements.Count; i++)
		{
			Achievement achievementTool = profile.achievements[i];
			Model.Achievement achievement = Lanes.Content.Achievements[achievementTool.id];
			// Count possible notifications
			if (Model.Achievements.CanClaim(achievementTool) && achievement.reward.gems != 0) {
				challenges_count++;
			}
			if (Model.Achievements.CanClaim(achievementTool) && achievement.reward.avatars.Count > 0) {
				avatar_count++;
			}
		}
		
		ChallengeNotification.SetActive(challenges_count != 0);
		ChallengeNotification.GetComponent<UILabel>().text = challenges_count.ToString();

		AvatarNotification.SetActive(avatar_count != 0);
		AvatarNotification.GetComponent<UILabel>().text = avatar_count.ToString();
	}
}
