// Stand-in for UnityEngine.AnimationClip (Unity engine): a named clip asset; it holds its length and frame rate and plays nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
        public float frameRate = 60f;
    }
}
