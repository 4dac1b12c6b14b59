/*
 * Shows a season avatar border on a UISprite, or hides it. The instance setters fetch the sprite
 * from this GameObject on first use and pass it to the static Set. The static Set maps the rank to
 * a sprite name through GetSpriteName.
 */
using UnityEngine;

using Model;

public class AvatarBorderSetter : MonoBehaviour
{
	private UISprite sprite;

	private void UpdateSprite()
	{
		if( sprite == null )
		{
			sprite = GetComponent<UISprite>();
		}
	}
	
	public Season.AvatarBorder Data
	{
		set
		{
			UpdateSprite();
			Set( sprite, value );
		}
	}

	public string SpriteName
	{
		set
		{
			UpdateSprite();
			// A null or empty name hides the sprite's GameObject instead of assigning the name.
			bool bHasBorder = !string.IsNullOrEmpty( value );
			sprite.gameObject.SetActive( bHasBorder );
			if( bHasBorder ){
				sprite.spriteName = value;
			}
		}
	}

	public static string GetSpriteName( Season.AvatarBorder data ){
		switch( data ){
		case Season.AvatarBorder.TOP1:
			return "collectibles_frame_1";
		case Season.AvatarBorder.TOP2:
			return "collectibles_frame_2";
		case Season.AvatarBorder.TOP3:
			return "collectibles_frame_3";
		case Season.AvatarBorder.TOP10:
			return "collectibles_frame_10";
		case Season.AvatarBorder.TOP100:
			return "collectibles_frame_100";
		case Season.AvatarBorder.TOP500:
			return "collectibles_frame_500";
		case Season.AvatarBorder.TOP2000:
			return "collectibles_frame_2000";
		}
		return null;
	}

	public void Set( Season.AvatarBorder data ){
		UpdateSprite();
		Set( sprite, data );
	}
	public static void Set( UISprite sprite, Season.AvatarBorder data ){
		if( sprite == null ) {
			return;
		}
		// NONE hides the sprite's GameObject rather than assigning the null that GetSpriteName
		// returns for it; e.g. TOP10 shows "collectibles_frame_10".
		bool bHasBorder = data != Season.AvatarBorder.NONE;
		sprite.gameObject.SetActive( bHasBorder );
		if( bHasBorder ){
			sprite.spriteName = GetSpriteName( data );
		}
	}

}
