/*
 * Shows a giftable token with its amount and, when clicked, passes the stored token id to
 * FriendsController as the gift request.
 */
using UnityEngine;

public class GiftToken : MonoBehaviour 
{
	public UILabel labelValue;
	public UISprite iconToken;

	private string tokenId;
	
	public void LoadTokenGift(string tokenId, int amount )
	{	
		this.tokenId = tokenId;
		this.labelValue.text = amount.ToString();
		this.iconToken.spriteName = tokenId + "_avatar_long";
	}

	void OnClick()
	{
		FriendsController.Instance.SetGiftRequest (tokenId);
	}
}
