/*
 * Starts Unity crash reporting once the player profile has loaded, passing the client version and
 * the profile's public id, then stops listening.
 */
using UnityEngine;
using UnityEngine.CrashLog;

public class UnityCrashReport : MonoBehaviour {

    void Start()
    {
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
    }

    void OnProfileLoaded()
    {
        CrashReporting.Init(
            "YOUR_CRASH_REPORTING_APP_ID",
            Version(),
            PlayerProfile.Instance.data.pub.id
        );

        // Unsubscribing keeps later profile loads from initializing crash reporting again.
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, OnProfileLoaded);
    }

    string Version()
    {
        return VersionLabel.ClientVersion();
    }
}
