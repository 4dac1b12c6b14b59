using UnityEngine;

/// <summary>
/// Shows a player's country flag: the flag code, lower-case, becomes the sprite name of the
/// UISprite on this object or under it; Clear empties it.
/// </summary>
public class PlayerCountryDisplay : MonoBehaviour
{
	public string flag { get; private set; }

	public void SetFlag(string flag)
	{
		this.flag = flag;
		UISprite sprite = GetComponentInChildren<UISprite>(true);
		// Flag sprites are named after the lower-case flag id, as the flag picker names them.
		if (sprite != null)
			sprite.spriteName = string.IsNullOrEmpty(flag) ? string.Empty : flag.ToLower();
	}

	public void Clear()
	{
		SetFlag(string.Empty);
	}
}
