/*
 * Settings panel that, on each enable, sets its labels and toggles from the profile, sound levels,
 * language, quality and link state, and scrolls the language list to the current language. It
 * listens for quality, language and link-account changes only while enabled. On disable it
 * broadcasts PANEL_SETTINGS_CLOSED. Music and sound clicks flip an on/off state, store a level of
 * 0 or 1, broadcast SETTINGS_CHANGED and send tracking events.
 */
using UnityEngine;
using InGame.Utils;

public class PanelSettingsController : MonoBehaviour
{	
	/// <summary>
	/// Fallback used as the initial url of each LinkButtonData and again when a configured url is
	/// empty.
	/// </summary>
	private const string DEFAULT_URL = "http://dorrinia.net";

	public UILabel LabelUserId;
	public UILabel LabelLanguage;
	public GameObject ButtonLinkAccount;
	public UILabel LabelLinkAccount;
	public UIToggle MusicButton;
	public UIToggle SoundButton;
	public GameObject languagesParent;
	public GameObject[] qualityLevelSelection;
	
	ServiceMessages.PublicProfile profile;
	
	/// <summary>
	/// Inspector setting whose enable flag decides whether the button is interactable when the
	/// panel opens.
	/// </summary>
	[System.Serializable]
	public class ButtonData
	{
		public bool enable;
		public UIButton button;
	}
	
	[System.Serializable]
	public class LinkButtonData : ButtonData
	{
		public string url = DEFAULT_URL;
	}	
	public ButtonData facebook;
	public ButtonData youtube;
	public ButtonData twitter;
	public LinkButtonData credits;
	public LinkButtonData support;
	public LinkButtonData privacy;

	/// <summary>
	/// Mirror the saved levels; the click handlers flip them.
	/// </summary>
	bool musicEnabled, soundEnabled;
	private void Awake ()
	{
		// Syncs the quality toggles once at load; later changes arrive through QUALITY_CHANGED
		// while enabled.
		updateQualityButton();
	}
	
	void OnEnable()
	{
		profile = PlayerProfile.Instance.data.pub;
		
		if (LabelUserId)
		{
			LabelUserId.text = profile.usercode;
		}
		
		// A level above 0.01 counts as on, so 0.005 reads as off.
		musicEnabled = SoundSettings.GetMusicLevel() > 0.01f;
		soundEnabled = SoundSettings.GetSoundLevel() > 0.01f;		
		
		if (MusicButton)
		{
			// The toggles are set inversely, so checked means off.
			MusicButton.Set(!musicEnabled);
		}
		
		if (SoundButton)
		{
			SoundButton.Set(!soundEnabled);
		}
		
		Messenger.AddListener(MessengerEventsEnum.QUALITY_CHANGED, updateQualityButton);
		Messenger<string>.AddListener(MessengerEventsEnum.LANGUAGE_CHANGED, updateLanguageButton);
		
		string lang = LocUtils.GetLanguage();
		
		int idx = 0;
		
		// The nearest enclosing scroll view, if any, is reset to the top before the list is
		// walked.
		var scrollViews = languagesParent.GetComponentsInParent<UIScrollView>(true);
		var scrollWin = scrollViews.GetLength(0) <= 0 ? null : scrollViews[0];
		
		if (scrollWin != null)
		{
			scrollWin.SetDragAmount(0f, 0f, true);
		}
		
		LanguageSelector[] languageSelectors = languagesParent.GetComponentsInChildren<LanguageSelector>(true);
		foreach (LanguageSelector languageSelector in languageSelectors)
		{
			bool isCurrentLanguage = languageSelector.languageCode == lang;
			// Buttons whose own language is not supported are disabled; the current language's
			// button is checked only if it is supported.
			bool isSupportedLanguage = LocUtils.HasLanguage(languageSelector.languageCode);
			if(!isSupportedLanguage){
				UIButton showedLanguage = languageSelector.GetComponent<UIButton>();
				showedLanguage.isEnabled = false;
			}
			languageSelector.GetComponent<UIToggle>().Set(isCurrentLanguage ? isSupportedLanguage : false);
			if (isCurrentLanguage)
			{
				var grid = languagesParent.GetComponent<UIGrid>();
				// idx counts the selectors before this one; with idx 3 and cellHeight 80 the view
				// moves by 80 × 2.5 = 200, and the first entry needs no scroll.
				if (grid != null && scrollWin != null && idx > 0)
				{
					scrollWin.SetDragAmount(0f, 0f, true);
					scrollWin.MoveRelative(new Vector3(0f, grid.cellHeight * (idx - 0.5f), 0f));
				}
				
				updateLanguageButton(languageSelector.GetComponent<UILabel>().text);
			}
			idx++;
		}
		
		// Applies each inspector enable flag; entries without a button are skipped.
		ButtonData[] l = new ButtonData[] { facebook, youtube, twitter, credits, support, privacy }; 
		
		foreach (ButtonData b in l)
		{
			if (b.button != null)
			{
				b.button.isEnabled = b.enable;
			}
		}
		
		// Refreshed now, then kept current by LINK_ACCOUNT_CHANGED, which AccountManager
		// broadcasts after a successful link or restore.
		LinkAccountChanged();
		
		Messenger.AddListener(MessengerEventsEnum.LINK_ACCOUNT_CHANGED, LinkAccountChanged);
	}

	private void OnDisable()
	{
		Messenger.Broadcast(MessengerEventsEnum.PANEL_SETTINGS_CLOSED);
		Messenger.RemoveListener(MessengerEventsEnum.LINK_ACCOUNT_CHANGED, LinkAccountChanged);
		Messenger.RemoveListener(MessengerEventsEnum.QUALITY_CHANGED, updateQualityButton);
		Messenger<string>.RemoveListener(MessengerEventsEnum.LANGUAGE_CHANGED, updateLanguageButton);
	}

	private void updateQualityButton()
	{
		if (QualityManager.GetQualityLevel() == QualityManager.QualityLevel.High)
		{
			// Only High and Good have toggles; other levels leave the toggles unchanged.
			qualityLevelSelection[0].GetComponent<UIToggle>().value = true;
		}
		if (QualityManager.GetQualityLevel() == QualityManager.QualityLevel.Good)
		{
			qualityLevelSelection[1].GetComponent<UIToggle>().value = true;
		}
	}
	
	private void updateLanguageButton(string lang)
	{
		if (LabelLanguage)
		{
			LabelLanguage.text = lang;
		}
		// The quality toggles are resynced whenever the language label changes.
		updateQualityButton();
	}
	
	private void SetMusicEnabled(bool value)
	{
		musicEnabled = value;
		// Only full volume or silence is stored.
		SoundSettings.SetMusicLevel(!value ? 0f : 1f);
		Messenger.Broadcast(MessengerEventsEnum.SETTINGS_CHANGED);
		string msg = "change_settings";
		System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
		parameters.Add("changed_value", "music_level");
		// Tracked as the strings True or False.
		parameters.Add("new_values", !value ? bool.FalseString : bool.TrueString);
		TrackingClient.trackCustomEvent(msg, parameters);

		TrackingClient.trackEvent("options", Tracking.Params("option", "music_level", "action", !value ? bool.FalseString : bool.TrueString), true);
	}
	
	private void SetSoundEnabled(bool value)
	{
		soundEnabled = value;
		SoundSettings.SetSoundLevel(!value ? 0f : 1f);
		Messenger.Broadcast(MessengerEventsEnum.SETTINGS_CHANGED);
		string msg = "change_settings";
		System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
		parameters.Add("changed_value", "sound_level");
		parameters.Add("new_values", !value ? bool.FalseString : bool.TrueString);
		TrackingClient.trackCustomEvent(msg, parameters);

		TrackingClient.trackEvent("options", Tracking.Params("option", "sound_level", "action", !value ? bool.FalseString : bool.TrueString), true);
	}
	
	private void LinkAccountChanged()
	{
		if (ButtonLinkAccount)
		{
			// The button shows only when the content global UNLINK_BUTTON_ENABLED is 1; a missing
			// value counts as 0 and hides it.
			if (Lanes.Content.Parser.Globals.GetInt("UNLINK_BUTTON_ENABLED", 0) == 1)
			{
				ButtonLinkAccount.SetActive(true);
				if (AccountManager.Instance.IsLinked)
				{
					LabelLinkAccount.text = LocUtils.Localize("TID_LINK_BUTTON_UNLINK");
				}
				else
				{
					LabelLinkAccount.text = LocUtils.Localize("TID_LINK_BUTTON_LINK");
				}
			}
			else
			{
				ButtonLinkAccount.SetActive(false);
			}
		}
	}
	
	public void OnButtonLinkAccount()
	{
		AccountManager.Instance.OnButtonLinkAccountClick();
	}
	
	public void OnButtonMusicClick()
	{
		SetMusicEnabled(!musicEnabled);
	}
	
	public void OnButtonSoundClick()
	{
		SetSoundEnabled(!soundEnabled);
	}
	
	public void OnButtonCreditsClick()
	{
		// An empty inspector url falls back to the default.
		Application.OpenURL(!string.IsNullOrEmpty(credits.url) ? credits.url : DEFAULT_URL);
	}
	
	public void OnButtonSupportClick()
	{
		Application.OpenURL(!string.IsNullOrEmpty(support.url) ? support.url : DEFAULT_URL);
	}
	
	public void OnButtonPrivacyClick()
	{
		Application.OpenURL(!string.IsNullOrEmpty(privacy.url) ? privacy.url : DEFAULT_URL);
	}
}
