/*
 * Fills one collectible tile's icon, localized description and amount, either from a server record
 * resolved through parsed content or from raw values.
 */
using UnityEngine;

using InGame.Utils;
using Lanes;
using ServiceMessages;

public class CollectibleView : MonoBehaviour {

	public UISprite sprite;
	public UILabel textDesc;
	public UILabel textAmount;

	public void Set( ServiceMessages.Collectible data ){
		textAmount.text =  "x" + data.amount;
		var collectibles = Content.Parser.collectibles;
		var collectible = collectibles[data.id];
		sprite.spriteName = collectible.image;
		textDesc.text = LocUtils.Localize( collectible.desc );
	}

	public void Set( string spriteName, string desc, int amount ){
		this.sprite.spriteName = spriteName;
		this.textDesc.text = LocUtils.Localize( desc );
		this.textAmount.text = amount.ToString();
		// A zero amount tints the icon translucent black and hides the amount label.
		if( amount == 0 ){
			this.sprite.color = new Color(0,0,0,0.25f);
		}
		this.textAmount.gameObject.SetActive(amount>0);
	}
}
