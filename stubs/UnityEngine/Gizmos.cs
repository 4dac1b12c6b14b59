// Stand-in for UnityEngine.Gizmos (Unity engine): the editor's scene-view drawing; there is no editor, so it holds its colour and draws nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
