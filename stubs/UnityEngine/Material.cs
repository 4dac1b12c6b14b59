// Stand-in for UnityEngine.Material, Shader and Texture (Unity engine): a material holds the values and keywords set on it; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Every name gives a new Shader carrying that name, even a name that matches no shader;
        /// Unity's Shader.Find returns null when no such shader exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return Animator.StringToHash(name); }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();
        private HashSet<string> keywords = new HashSet<string>();

        public Shader shader;
        public int renderQueue = -1;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        internal override Object MemberwiseCloneObject()
        {
            var copy = (Material)base.MemberwiseCloneObject();
            copy.values = new Dictionary<string, object>(values);
            copy.keywords = new HashSet<string>(keywords);
            return copy;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            values = new Dictionary<string, object>(mat.values);
            keywords = new HashSet<string>(mat.keywords);
        }

        private T Get<T>(string name, T fallback) { object v; return values.TryGetValue(name, out v) && v is T t ? t : fallback; }

        /// <summary>A property exists once a value has been set on it.</summary>
        public bool HasProperty(string name) { return values.ContainsKey(name); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { values[name] = (float)value; }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, new Vector4()); }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        /// <summary>
        /// Offset and scale are kept under keys of their own here, so GetVector and SetVector on
        /// "_MainTex_ST" neither see nor change them; in Unity both live in that one _ST vector.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) { values[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { values[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public string[] shaderKeywords { get { return new List<string>(keywords).ToArray(); } set { keywords = new HashSet<string>(value ?? new string[0]); } }
    }
}
