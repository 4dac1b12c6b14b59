/*
 * Fills one received-gift row from a server gift entry: the sender name in upper case, the token
 * quantity as "x3", the token icon and the sender avatar.
 */
using UnityEngine;

public class GiftReceived : MonoBehaviour 
{
	public GameObject playerAvatar;
	public UILabel labelName;
	public UILabel labelValue;
	public UISprite iconToken;
	
	public void LoadReceivedGift(ServiceMessages.GiftReceived gift)
	{
		if( labelName )
			labelName.text = gift.profile.username.ToUpper();
		
		if( labelValue )
			labelValue.text = string.Format( "x{0}", gift.token.quantity );
		
		if( iconToken )
			iconToken.spriteName = gift.token.id+ "_token2d";
		
		AvatarManager.Instance.Show(this.playerAvatar,gift.profile.avatar, AvatarManager.Type.sprite);
	}
}
