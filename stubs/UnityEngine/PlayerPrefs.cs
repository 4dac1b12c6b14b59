// Stand-in for UnityEngine.PlayerPrefs (Unity engine): kept in memory and saved to a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        // Reads the file once per data folder: a line is "kind<TAB>key<TAB>value", kind i, f or s.
        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string[] parts = line.Split(new[] { '\t' }, 3);
                        if (parts.Length < 3) continue;
                        string text = parts[2].Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
                        if (parts[0] == "i") values[parts[1]] = int.Parse(text, CultureInfo.InvariantCulture);
                        else if (parts[0] == "f") values[parts[1]] = float.Parse(text, CultureInfo.InvariantCulture);
                        else values[parts[1]] = text;
                    }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            var lines = Values.Select(p =>
            {
                string kind = p.Value is int ? "i" : (p.Value is float ? "f" : "s");
                string text = p.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(p.Value, CultureInfo.InvariantCulture);
                return kind + "\t" + p.Key + "\t" + text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t");
            });
            File.WriteAllLines(FilePath, lines);
        }
    }
}
