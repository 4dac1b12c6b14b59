using ServiceMessages;
using UnityEngine;

/// <summary>
/// Shows a player's avatar: the avatar's sprite ("name_token2d") is set on the UISprite on this
/// object or under it. show activates the object; Clear empties the sprite and hides it.
/// </summary>
public class PlayerAvatarDisplay : MonoBehaviour
{
	public string AvatarName { get; private set; }

	public void SetAvatar(PublicProfile profile, bool show)
	{
		SetAvatarName(profile.avatar, show);
	}

	public void SetAvatarName(string avatar, bool show)
	{
		AvatarName = avatar;
		UISprite sprite = GetComponentInChildren<UISprite>(true);
		// Avatar sprites are named as AvatarManager names them: the avatar plus "_token2d".
		if (sprite != null)
			sprite.spriteName = string.IsNullOrEmpty(avatar) ? string.Empty : avatar + "_token2d";
		if (show)
			gameObject.SetActive(true);
	}

	public void Clear()
	{
		SetAvatarName(string.Empty, false);
		gameObject.SetActive(false);
	}
}
