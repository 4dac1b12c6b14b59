/*
 * Button handler for one language: switches LocUtils to languageCode, sends two tracking events
 * with the new code, and broadcasts LANGUAGE_CHANGED with this object's label text, which the
 * settings panel shows as the current language.
 */
using UnityEngine;
using InGame.Utils;
using System.Collections.Generic;

public class LanguageSelector : MonoBehaviour
{
	public string languageCode;

	public void OnClick()
	{
		LocUtils.SetLanguage(languageCode);
		string msg = "change_settings";
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("changed_value", "language");
		parameters.Add("new_values", languageCode);
		TrackingClient.trackCustomEvent(msg, parameters);

		TrackingClient.trackEvent("options", Tracking.Params("option", "language", "action", languageCode), true);

		Messenger<string>.Broadcast(MessengerEventsEnum.LANGUAGE_CHANGED, GetComponent<UILabel>().text);
	}
}
