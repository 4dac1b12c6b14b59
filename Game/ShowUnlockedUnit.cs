/*
 * Displays an unlocked unit's 3D model inside ContainerUnit3D, scaled by that unit's
 * UI3D_HeroScale and moved to the UI_3D layer, and destroys the model when disabled.
 * SetPanelToClose stores a panel that ClosePanel later hides, if one was set.
 */
using Lanes;
using UnityEngine;

public class ShowUnlockedUnit : MonoBehaviour 
{
	public GameObject ContainerUnit3D;
	
	private GameObject unit3d;
	
	private GameObject panelToClose;

	void OnDisable()
	{
		if (unit3d != null)
		{
			Destroy(unit3d);
		}
	}

	public void Show(string unitName, bool activeBackground = false)
	{	
		var scale = Content.UnitsData[unitName].UI3D_HeroScale;
		ContainerUnit3D.transform.localScale = new Vector3(scale, scale, scale);
		unit3d = MainMenuCamera.LoadPrefab(unitName, MainMenuCamera.PrefabLoadContext.ClanUnlock, ContainerUnit3D.transform, false, null, true);		
		// The layer is set on the whole loaded hierarchy, so every child is on UI_3D.
		InGame.Utils.UnityUtils.SetLayerRecursively(unit3d, LayerMask.NameToLayer("UI_3D"));
		
		if(activeBackground)
		{
			PlayTweens.ResetAndPlay(gameObject);
		}
	}

	public void SetPanelToClose(GameObject panel)
	{
		panelToClose = panel;
	}

	public void ClosePanel()
	{
		if(panelToClose)
		{
			panelToClose.SetActive(false);
		}
	}
}
