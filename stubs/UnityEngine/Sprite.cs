// Stand-in for UnityEngine.Sprite (Unity engine): a named picture asset; the art is missing, so it holds only its name.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        /// <summary>The sheet the picture is cut from: none, the art is missing.</summary>
        public Texture2D texture { get { return null; } }

        /// <summary>Where the picture sits on its sheet, in pixels: empty, the art is missing.</summary>
        public Rect rect { get { return new Rect(0f, 0f, 0f, 0f); } }
    }
}
