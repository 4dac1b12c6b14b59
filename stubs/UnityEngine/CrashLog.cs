// Stand-in for UnityEngine.CrashLog.CrashReporting (Unity Performance Reporting): Init keeps the app id, version and user id; no report is sent.
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static string appId;
		public static string version;
		public static string userId;

		public static void Init(string appId, string version, string userId)
		{
			CrashReporting.appId = appId;
			CrashReporting.version = version;
			CrashReporting.userId = userId;
		}
	}
}
