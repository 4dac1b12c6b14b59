// Stand-in for UnityEngine.SystemInfo (Unity engine): this machine's processor count, memory and name (as its unique id), as .NET reports them; no graphics device, so its memory is 0.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
        public static int processorFrequency { get { return 0; } }
        public static int systemMemorySize { get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static string deviceUniqueIdentifier { get { return System.Environment.MachineName; } }
    }
}
