/*
 * Runs a dialog that asks for one Android runtime permission, or shows a plain message.
 * OpenPermission broadcasts GAME_ON_GRANTED_PERMISSION with true right away if the permission is
 * already granted; otherwise it opens the dialog with a label chosen for storage or microphone.
 * The request button sets a PlayerPrefs flag and asks the system. The result is broadcast by the
 * deny callback, or by OnCheckPermissionGranted when the grant callback runs or the app resumes.
 * IsRequestingPermission makes sure each request is broadcast once.
 */
using UnityEngine;
using System;

public class PermissionsController : MonoBehaviour
{
    public UILabel labelPermission;
    public LocalizeLabel labelMessage;
    bool IsRequestingPermission;
    AndroidPermission permission;
    private string permissionName;

    public void OpenPermission(string permissionName)
    {
        this.permissionName = permissionName;
        // Enum.Parse throws unless the string exactly names an AndroidPermission member, case
        // included.
        permission = (AndroidPermission)Enum.Parse(typeof(AndroidPermission), permissionName);
        var IsPermitted = UniAndroidPermission.IsPermitted(permission);

        if (IsPermitted)
        {
            Messenger<string, bool>.Broadcast(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, permissionName, true);
            return;
        }

        if (labelPermission)
        {
            labelPermission.gameObject.SetActive(true);
            // For any other permission the label keeps whatever text it already had.
            if (permissionName == AndroidPermission.WRITE_EXTERNAL_STORAGE.ToString())
            {
                labelPermission.GetComponent<LocalizeLabel>().SetText("TID_SD_CARD");
            }
            else if (permissionName == AndroidPermission.RECORD_AUDIO.ToString())
            {
                labelPermission.GetComponent<LocalizeLabel>().SetText("TID_BEEPING_MICROPHONE_ACESS");
            }
        }
        if (labelMessage)
        {
            labelMessage.gameObject.SetActive(false);
        }

        gameObject.SetActive(true);
    }

    public void OnRequestPermissionClick()
    {
        // An empty name means the dialog was opened by OpenMessage, so the button only closes it.
        if (string.IsNullOrEmpty(permissionName))
        {
            gameObject.SetActive(false);
            return;
        }

        // Each request stores 1 under "Permission." plus the permission name.
        PlayerPrefs.SetInt("Permission." + permissionName, 1);
        IsRequestingPermission = true;
        UniAndroidPermission.RequestPermission(permission,
        () => {
            Debug.Log("Permissions.OnRequestPermissionClick : permission=" + permission.ToString() + " authorized!");

            // The grant path goes through OnCheckPermissionGranted, which reads the real state
            // again and does nothing if a resume check has already reported.
            OnCheckPermissionGranted();
            gameObject.SetActive(false);
        },
        () => {
            Debug.LogError("Permissions.CheckCacheAccessErrors : permission denied: " + permission.ToString());
            // This flag is cleared so that a later resume does not broadcast a second result.
            IsRequestingPermission = false;

            Messenger<string, bool>.Broadcast(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, permissionName, false);

            permissionName = string.Empty;
            gameObject.SetActive(false);
        });
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            // On resume, reports the state of a pending request; if none is pending, nothing
            // happens.
            OnCheckPermissionGranted();
        }
    }

    void OnCheckPermissionGranted()
    {
        if (IsRequestingPermission)
        {
            IsRequestingPermission = false;

            var isPermitted = UniAndroidPermission.IsPermitted(permission);

            Messenger<string, bool>.Broadcast(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, permissionName, isPermitted);
            Debug.LogError("Permissions.OnCheckPermissionGranted : permission=" + permissionName + ", isPermitted=" + isPermitted);

            gameObject.SetActive(false);
            permissionName = string.Empty;
        }
    }

    public void OpenMessage(string tidMessage)
    {
        // Clearing the name makes the request button only close the dialog.
        permissionName = string.Empty;
        if (labelPermission)
        {
            labelPermission.gameObject.SetActive(false);
        }
        if (labelMessage)
        {
            labelMessage.SetText(tidMessage);
            labelMessage.gameObject.SetActive(true);
        }

        gameObject.SetActive(true);
    }
}
