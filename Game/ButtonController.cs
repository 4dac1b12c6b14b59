/*
 * Keeps a panel open or close button disabled until profile loading is announced. If core content
 * is already downloaded, the button is enabled at once.
 */
using UnityEngine;


public class ButtonController : MonoBehaviour
{
	public enum ButtonType
	{
		NORMAL_BUTTON,
		CLOSE_BUTTON,
		ADD_STAMINA_BUTTON
	}
	public GameObject targetPanel;
	public ButtonType buttonType;

	private UIButton button;

	void Awake()
	{
		button = GetComponent<UIButton>();
		button.isEnabled = false;

		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		if(Lanes.CoreContent.Downloaded)
			ProfileLoaded();
	}

	/// <summary>
	/// NORMAL and ADD_STAMINA both show targetPanel; CLOSE hides it.
	/// </summary>
	public void OnClick()
	{
		if (buttonType == ButtonType.NORMAL_BUTTON) {
			targetPanel.SetActive (true);
		} else if (buttonType == ButtonType.CLOSE_BUTTON) {
			targetPanel.SetActive (false);
		} else if (buttonType == ButtonType.ADD_STAMINA_BUTTON) {
			targetPanel.SetActive (true);
		}
	}

	void OnDestroy()
	{
		// Unsubscribing keeps the messenger from calling into a destroyed button.
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
	}

	private void ProfileLoaded()
	{
		button.isEnabled = true;
	}
}
