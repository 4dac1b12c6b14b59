// Stand-in for UnityEngine.TextAsset (Unity engine): a text file asset; holds the text it is made with.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text) { content = text ?? string.Empty; }

        public string text { get { return content; } }

        public byte[] bytes { get { return Encoding.UTF8.GetBytes(content); } }

        public override string ToString() { return content; }
    }
}
