using UnityEngine;

/// <summary>
/// Push notifications: the device token the lobby sends notifications to, and how the app was
/// launched. This player has no push service: there is no device token and the app is always
/// launched the default way, not from a notification.
/// </summary>
public class PushNotificationClient : MonoBehaviour
{
	public static PushNotificationClient Instance { get; private set; }

	/// <summary>
	/// "default" for a plain launch.
	/// </summary>
	public string LaunchType { get; private set; }

	public bool HasDeviceToken { get; private set; }

	void Awake()
	{
		Instance = this;
		LaunchType = "default";
	}
}
