// Stand-in for UnityEngine.QualitySettings (Unity engine): holds the chosen quality level; nothing is rendered, so it changes nothing else.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
        public static int GetQualityLevel() { return level; }
    }
}
