// Stand-in for UniAndroidPermission (UniAndroidPermission): Android runtime permissions; no system dialog here, a request is answered at once from the permissions granted so far in this run of the engine (none unless a caller grants them).
using System;
using System.Collections.Generic;

public static class UniAndroidPermission
{
	public static readonly HashSet<AndroidPermission> Granted = new HashSet<AndroidPermission>();

	public static bool IsPermitted(AndroidPermission permission)
	{
		return Granted.Contains(permission);
	}

	public static void RequestPermission(AndroidPermission permission, Action onAllow = null, Action onDeny = null)
	{
		if (IsPermitted(permission))
		{
			if (onAllow != null) onAllow();
		}
		else
		{
			if (onDeny != null) onDeny();
		}
	}
}
