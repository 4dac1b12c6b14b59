// Stand-in for UnityEngine.Random (Unity engine): a seeded generator with Unity's ranges (float max inclusive, int max exclusive).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>
        /// The same seed gives a different sequence here than in Unity, because System.Random is a
        /// different generator from Unity's.
        /// </summary>
        public static void InitState(int seed) { generator = new System.Random(seed); }
        public static float value { get { return (float)generator.NextDouble(); } }
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do { v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); } while (v.sqrMagnitude > 1f);
                return v;
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do { v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); } while (v.sqrMagnitude > 1f);
                return v;
            }
        }
        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
    }
}
