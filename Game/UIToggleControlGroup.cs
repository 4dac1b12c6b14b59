using System.Collections.Generic;
using UnityEngine;

public class UIToggleControlGroup : MonoBehaviour {
	public List<UIPanel> panels;
	public int group = 1;
	
	void Start () {
		// The handler is added in Start and removed in OnDestroy, so it stops firing once this object is
		// destroyed.
		UICamera.onClick += CheckToggleGroup;
	}

	void OnDestroy () {
		UICamera.onClick -= CheckToggleGroup;
	}
	
	void Update () {
	
	}

	/// <summary>
	/// A click on anything that is not a toggle clears every toggle in this group, unless the
	/// clicked widget belongs to one of the listed panels.
	/// </summary>
	public void CheckToggleGroup(GameObject go){
		UIWidget widget = go.GetComponent<UIWidget>();
		UIToggle uiToggle = go.GetComponent<UIToggle>(); 
		
		if (uiToggle == null){
			if( widget != null ){
				if(panels.Contains(widget.panel)){
					return;
				}
			}

			// Group 0 means no group, so nothing is cleared.
			if (group != 0)
			{
				for (int i = 0, imax = UIToggle.list.size; i < imax; ++i)
				{
					UIToggle toggle = UIToggle.list[i];
					if (toggle.group == group ) toggle.Set(false);
					// Set(false) may change UIToggle.list, so the loop restarts from the beginning
					// whenever the list size changes.
					if (UIToggle.list.size != imax)
					{
						imax = UIToggle.list.size;
						i = -1;
					}
				}
			}
		}
		
	}
}
