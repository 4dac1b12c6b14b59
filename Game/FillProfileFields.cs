/*
 * Copies a public profile into whichever profile widgets are assigned and skips the rest. With
 * listen set, it subscribes in Awake to profile, gem and notification messages, refreshes from
 * PlayerProfile on every enable, and unsubscribes on destroy. Without listen, the owner calls
 * UpdateProfile, UpdateGems, UpdateTimestamp and Clear directly. UpdateProfile also records the
 * avatar id that notification checks compare against.
 */
using System;
using System.Collections.Generic;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class FillProfileFields:MonoBehaviour
{
	public RankVisual rank;
	public UILabel trophies_value;
	public UILabel userID;
	public UILabel userName;
	public PlayerAvatarDisplay avatar;
	public UISprite avatarBorder;
	public GameObject avatarMask;
	public PlayerCountryDisplay country;
	public PlayerClanDisplayer clan;
	public bool listen;
	public List<CopyValuesFromObj>  copiers;
	public UILabel xp;
	public UILabel gems;
	public UILabel timestamp;

	public GameObject notification;

	private string profileAvatar;

	/// <summary>
	/// Set only when listeners were added, so OnDestroy removes exactly what Awake registered.
	/// </summary>
	private bool isInitialized;
	
	void Awake()
	{
		if (listen)
		{
			isInitialized = true;
			Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
			Messenger<PublicProfile>.AddListener(MessengerEventsEnum.UPDATE_PROFILE, UpdateProfile);
			Messenger.AddListener(MessengerEventsEnum.GEMS_UPDATED, GemsUpdated);
			Messenger<bool>.AddListener(MessengerEventsEnum.HEADER_AVATAR_NOTIFICATION, ShowNotification);
		}
	}

	private void GemsUpdated()
	{
		if (PlayerProfile.Instance && PlayerProfile.Instance.data != null)
		{
			UpdateGems(PlayerProfile.Instance.data.gems);
		}
	}

	public void OnEnable()
	{
		if (listen)
		{
			OnProfileLoaded();
		}
	}
	
	void OnDestroy()
	{
		if (listen && isInitialized)
		{
			Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
			Messenger<PublicProfile>.RemoveListener(MessengerEventsEnum.UPDATE_PROFILE, UpdateProfile);
			Messenger.RemoveListener(MessengerEventsEnum.GEMS_UPDATED, GemsUpdated);
			Messenger<bool>.RemoveListener(MessengerEventsEnum.HEADER_AVATAR_NOTIFICATION, ShowNotification);
		}
	}

	/// <summary>
	/// Does nothing until PlayerProfile and its data exist, so an early enable leaves the fields
	/// unchanged until PROFILE_LOADED fires.
	/// </summary>
	void OnProfileLoaded()
	{
		PlayerProfile playerProfile = PlayerProfile.Instance;
		if (playerProfile != null && playerProfile.data != null)
		{
			UpdateProfile(playerProfile.data.pub);
		}
	}
	
	public void UpdateProfile(PublicProfile profile)
	{
		if (rank != null)
		{
			rank.init(profile.rank, false, "0", false);
		}
		if (trophies_value != null)
		{
			trophies_value.text = profile.elo.ToString();
		}
		if (userID != null)
		{
			userID.text = profile.usercode.ToString();
		}
		if (userName != null)
		{
			userName.text = profile.username.ToString();
		}
		// When avatarMask is assigned, the avatar is drawn through AvatarManager further down
		// instead, so only one of the two paths runs.
		if (avatar != null && avatarMask == null) // we don't want to create the sprite with the api 
		{
			avatar.SetAvatar(profile, true);
		}

		AvatarBorderSetter.Set(avatarBorder, profile.avatar_border);

		if (country != null)
		{
			country.SetFlag(profile.flag);
		}
		if (clan != null)
		{
			clan.Display(profile.clan);
		}
		if (xp != null)
		{
			xp.text = Model.Profile.GetLevel(profile, Content.Parser).ToString();
		}
		if(avatarMask != null)
		{
			AvatarManager.Instance.Show(avatarMask, profile.avatar, AvatarManager.Type.sprite);
		}
		// copiers is iterated without a null check, so the list must exist, even if it is empty.
		foreach (var copier in copiers)
		{
			copier.Copy();
		}
		// Stored before ShowNotification runs, because the notification check reads it.
		profileAvatar = profile.avatar;
		ShowNotification(true);
	}

	public void UpdateGems(int gems)
	{
		if(this.gems != null)
		{
			this.gems.text = gems.ToString();
		}
	}

	public void UpdateTimestamp(DateTime timestamp)
	{
		if(this.timestamp != null)
		{
			this.timestamp.text = timestamp.ToShortDateString();
		}
	}

	/// <summary>
	/// Hides rank instead of blanking it and leaves trophies, gems and timestamp untouched.
	/// </summary>
	public void Clear()
	{
		if (rank != null)
		{
			rank.gameObject.SetActive(false);
		}

		if (userID != null)
		{
			userID.text = string.Empty;
		}

		if (userName != null)
		{
			userName.text = string.Empty;
		}

		if (avatar != null)
		{
			avatar.Clear();
		}

		if (country != null)
		{
			country.Clear();
		}

		if (clan != null)
		{
			clan.Clear();
		}

		if (xp != null)
		{
			xp.text = string.Empty;
		}

		foreach (var copier in copiers)
		{
			copier.Clear();
		}
	}

	/// <summary>
	/// True as soon as one claimed achievement's reward lists at least one avatar. Every claimed id
	/// must exist in Content.Achievements.
	/// </summary>
	private bool checkAvailableAvatars()
	{
		foreach(var achiev in PlayerProfile.Instance.data.achievements)
		{
			if(achiev.claimed)
			{
				if(Content.Achievements[achiev.id.ToString()].reward.avatars.Count > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	void ShowNotification(bool b)
	{
		if(notification == null)
			return;
		// The badge shows only when asked to, an avatar reward has been claimed, and the stored
		// avatar id is the literal "empty"; any other case hides it.
		if(b && checkAvailableAvatars() && profileAvatar == "empty"){
			notification.SetActive(true);
		} else {
			notification.SetActive(false);
		}
	}
}
