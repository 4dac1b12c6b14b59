/*
 * Rebuilds a grid with one row per required token and material of a bundle. Each row shows the
 * player's count against the amount needed. Old rows are destroyed first, entries with zero or
 * negative quantity get no row, and the grid is repositioned once at the end.
 */
using ServiceMessages;
using UnityEngine;

public class GridBundles : MonoBehaviour
{
	public GameObject prefab;
	UIGrid grid;

	public void Initialize(Bundle bundle, string heroName)
	{
		grid = GetComponent<UIGrid> ();
		// Clearing first keeps repeated calls from stacking rows.
		NGUITools.DestroyChildren(grid.transform);
		
		foreach (Token token in bundle.tokens){
			if(token.quantity <= 0) {continue;}
			Debug.Log(heroName);
			
			GameObject child = NGUITools.AddChild(grid.gameObject, prefab);
			// The prefab must have children named "current_value" and "icon".
			UILabel current_value = child.transform.FindChild("current_value").GetComponent<UILabel>();
			UISprite icon = child.transform.FindChild("icon").GetComponent<UISprite>();
			icon.spriteName = token.id + "_token2d";
			
			int tokens_needed = token.quantity;
			
   			// Every token row counts the tokens of heroName, not of token.id.
   			SetTokenValue(heroName, tokens_needed, current_value);
		}
		
		foreach (ServiceMessages.Material mat in bundle.materials){
			if(mat.quantity <= 0) {continue;}
			
			GameObject child = NGUITools.AddChild(grid.gameObject, prefab);
			UILabel current_value = child.transform.FindChild("current_value").GetComponent<UILabel>();
			UISprite icon = child.transform.FindChild("icon").GetComponent<UISprite>();
			icon.spriteName = mat.icon;
			
			int materials_needed = mat.quantity;
			
			SetMaterialValue(mat.id, materials_needed, current_value);
		}
		
		grid.Reposition ();
	}
	
	
	private void SetTokenValue(string hero, int tokens_needed, UILabel label){
		int tokens_in_player = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, hero);
		
		// Having exactly enough counts as enough. For example, 20 held of 20 needed gets the
		// enough tag, while 19 gets the shortage tag.
		if (tokens_in_player >= tokens_needed) {
			label.text = "[B5FF49FF]" + tokens_in_player.ToString() + "[FFFFFFFF]/" + tokens_needed.ToString();
		}
		else {
			label.text = "[D51D1DFF]" + tokens_in_player.ToString() + "[FFFFFFFF]/" + tokens_needed.ToString();
		}
	}
	
	private void SetMaterialValue(string mat_id, int materials_needed, UILabel label){
		int materials_in_player = Lanes.UnitExtensions.GetNumMaterials(PlayerProfile.Instance.data, Lanes.Content.Parser, mat_id);
			
		if(materials_in_player >= materials_needed){
			label.text = "[B5FF49FF]" + materials_in_player.ToString() + "[FFFFFFFF]/" + materials_needed.ToString();
		}
		else{
			label.text = "[D51D1DFF]" + materials_in_player.ToString() + "[FFFFFFFF]/" + materials_needed.ToString();
		}
	}
}
