/*
 * Shows one 3D token for a unit and labels its amount. The common, rare or epic model is picked by
 * the unit's rarity and textured with the unit's avatar. Collect then reveals tokenBought and
 * replays the object's tweens.
 */
using Lanes;
using System.Linq;
using UnityEngine;

public class ShowToken3D : MonoBehaviour 
{
	public UILabel amount_lbl;
	public GameObject token_common;
	public GameObject token_rare;
	public GameObject token_epic;
	public UIGrid grid;
	
	public GameObject tokenBought;

	public void Show(string token, int amount)
	{
		// Rarity comes from the first unit whose id equals token; any rarity other than these
		// three leaves all models hidden.
		Common.Rarity rarity = Content.UnitsData.Values.Where( u => u.id == token).FirstOrDefault().rarity;

		token_common.SetActive(false);
		token_rare.SetActive(false);
		token_epic.SetActive(false);
		
		switch( rarity )
		{
		case Common.Rarity.Common:
		{
			ChangeUVtoken( token_common, token );
			token_common.SetActive(true);
		}
		break;
		
		case Common.Rarity.Rare:
		{
			ChangeUVtoken( token_rare, token );
			token_rare.SetActive(true);
		}
		break;
		
		case Common.Rarity.Epic:
		{
			ChangeUVtoken( token_epic, token );
			token_epic.SetActive(true);
		}
		break;
		}

		// For example, 3 gives "×3"; zero or a negative amount hides the label.
		amount_lbl.text = (amount <= 0)? string.Empty : "×" + amount;
		amount_lbl.gameObject.SetActive(amount > 0);
		// Asks the grid to re-lay out its children, since the visible set changed.
		grid.repositionNow = true;
	
	}

	private void ChangeUVtoken(GameObject token, string heroName)
	{
		// Expects a child named "token" carrying the mesh; the UV mapping below matches
		// ShowBox3D's.
		var renderer = token.transform.FindChild( "token" ).GetComponent<MeshRenderer>();
		if (renderer != null && renderer.material)
		{
			var avatar = UnitExtensions.GetUnitAvatar(heroName, Lanes.Avatar.Circle);
			if (avatar && avatar.texture)
			{
				float texWidth = avatar.texture.width;
				float texHeight = avatar.texture.height;
				
				renderer.material.SetTexture("_MainTex", avatar.texture);
				float x, y, ox, oy;
				x = avatar.rect.width / texWidth;
				y = avatar.rect.height / texHeight;
				ox = avatar.rect.x / texWidth;
				oy = avatar.rect.y / texHeight;
				renderer.material.SetTextureScale("_MainTex", new Vector2(x, y));
				renderer.material.SetTextureOffset("_MainTex", new Vector2(ox, oy));
			}
		}
	}
	
	public void Collect()
	{
		tokenBought.SetActive(true);
		PlayTweens.ResetAndPlay(gameObject);
	}
}
