using UnityEngine;

namespace Common
{
	/// <summary>
	/// The game's log, written through Debug. A message given a level is written only while its level
	/// is within the verbosity: the simulation's per-frame traces stay quiet unless asked for.
	/// </summary>
	public static class Logger
	{
		public enum Level
		{
			Medium = 1,
			Paranoid = 2,
		}

		public static int verbosity = 0;

		public static void Log(string message)
		{
			Debug.Log(message);
		}

		public static void Log(string message, Level level)
		{
			if ((int)level <= verbosity) Debug.Log(message);
		}

		public static void LogInfo(string message)
		{
			Debug.Log(message);
		}

		public static void LogInfo(string message, Level level)
		{
			if ((int)level <= verbosity) Debug.Log(message);
		}

		public static void LogWarning(string message)
		{
			Debug.LogWarning(message);
		}

		public static void LogError(string message)
		{
			Debug.LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Debug.LogErrorFormat(format, args);
		}
	}
}
