/*
 * Opens the native share sheet with localized text and logs a share_invite social_action event.
 * Start shows the iOS icon on iPhone and the Android icon on every other platform, including the
 * editor.
 */
using VoxelBusters.NativePlugins;

using UnityEngine;
using UnityEngine.SceneManagement;
using InGame.Utils;

public class ShareSheetButton : MonoBehaviour
{
	public string text;
	public GameObject icon_ios;
	public GameObject icon_android;
	private void Start()
	{
		if(icon_ios)
		{
			icon_ios.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);
		}

		if(icon_android)
		{
			icon_android.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
		}
	}

	private void OnClick()
	{
		ShareSheet shareSheet	=	new ShareSheet();
		shareSheet.Text		=	LocUtils.Localize(text);

		// Anchors the native popover at the last touch position before the view is shown.
		NPBinding.UI.SetPopoverPointAtLastTouchPosition();
		NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);

		TrackingClient.trackCustomEvent("social_action", 
		                                Tracking.Parameters("action_id", "share_invite", "action_sub_id", string.Empty), null);
	}

	private void FinishedSharing (eShareResult _result)
	{
		// On iPhone the GameFlow scene is reloaded after sharing, whatever the result; on other
		// platforms nothing happens.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			SceneManager.LoadScene("GameFlow");
		}
	}
}
