using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lanes;
using ServiceMessages;

public class PanelCollectibleManager : MonoBehaviour {

	// Init by other sources
	public static List<ServiceMessages.Collectible> data;

	public GameObject PrefabCollectible;
	public UIGrid grid;
	public UILabel textTotalAmount;

	/// Returns 0 if it is not found
	/// Returns number of collectibles of a type if it is found
	int GetNumCollectiblesPossessed(string collectibleId)
	{
		foreach( var collectible in data )
		{
			if( collectible.id == collectibleId ){
				return collectible.amount;
			}
		}
		return 0;
	}

	void OnEnable() {
		// Update total amount of collectibles
		int totalAmount = 0;
		foreach( var col in data )
		{
			totalAmount += col.amount;
		}
		textTotalAmount.text = totalAmount.ToString();

		NGUITools.DestroyChildren( grid.transform );
		// Every active collectible in content gets a view, owned or not, and the children are
		// rebuilt on each enable.
		foreach( var col in Content.Parser.collectibles )
		{
			// Skip disabled collectibles
			if( !col.Value.isActive ){ continue; }

			int numPossesed = GetNumCollectiblesPossessed( col.Key );
			CollectibleView prefab = GameObject.Instantiate(PrefabCollectible).GetComponent<CollectibleView>();
			prefab.transform.SetParent( grid.transform, false );
			prefab.Set(col.Value.image, col.Value.desc, numPossesed );
		}

		/// reordering only, after all childs were added
		grid.Reposition();

		// set all grid childs to proper panel depth layer - in so far as it is different from their parent depth
		UIPanel parentPanel = (transform.parent.GetComponent<UIPanel>());
		UIPanel panel = GetComponent<UIPanel>();
		// Lifts this panel and its widgets 100 above the parent; with parent 5 and panel 3 the
		// delta is 102.
		if( panel.depth <= parentPanel.depth)
		{
			int deltaDepth = (parentPanel.depth - panel.depth) + 100;
			AddDepthToAllHierarchy( panel.transform, deltaDepth );
		}
	}

	/// recursive function to change depth all panels and the widgets, whose depth will be above the default layer and so on
	private void AddDepthToAllHierarchy( Transform currentParent, int deltaDepth){
		bool bHasWidgetOrPanel = false;
		
		UIPanel panel = (currentParent.GetComponent<UIPanel>());
		if( panel != null )
		{
			panel.depth += deltaDepth;
			bHasWidgetOrPanel = true;
		}
		
		UIWidget widget = (currentParent.GetComponent<UIWidget>());
		if( widget != null )
		{
			widget.depth += deltaDepth;
			bHasWidgetOrPanel = true;
		}

		// Recursion stops at objects with neither panel nor widget, so their children keep their
		// depth.
		if( bHasWidgetOrPanel )
		{
		    foreach (Transform child in currentParent)
		    {
				AddDepthToAllHierarchy( child, deltaDepth );
		    }
		}
	}
}
