/*
 * Returns Unity's device identifier, and the delete method has an empty body.
 */
using UnityEngine;

public class iOSDeviceId {

	public static string generateDeviceUniqueIdentifier()
	{
        return SystemInfo.deviceUniqueIdentifier;
	}

	public static void deleteDeviceUID()
	{
	}
}
