/*
 * Applies its configured quality level when clicked, doing nothing if that level is already
 * current. It reports each change through two tracking events.
 */
using UnityEngine;
using System.Collections.Generic;

public class QualitySelector : MonoBehaviour
{
	public QualityManager.QualityLevel level;
	
	void OnClick()
	{
		if(level != QualityManager.GetQualityLevel()){
			QualityManager.SetQualityLevel(level);
			string eventName = "change_settings";
			Dictionary<string, string> changeValue = new Dictionary<string, string>();
			changeValue.Add ("changed_value", "quality");
			changeValue.Add ("new_values",level.ToString());
			TrackingClient.trackCustomEvent(eventName, changeValue);
			TrackingClient.trackEvent ("options", Tracking.Params ("option", "quality" , "action", level.ToString()),true);
		}
	}
}
