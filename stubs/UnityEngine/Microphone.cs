// Stand-in for UnityEngine.Microphone (Unity): the recording devices; this machine lists one, which records silence.
namespace UnityEngine
{
	public static class Microphone
	{
		public static string[] devices = new string[] { "Default microphone" };
	}
}
