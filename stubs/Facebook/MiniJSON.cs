// Stand-in for Facebook.MiniJSON.Json (Facebook SDK for Unity): the SDK's JSON reader and writer, the same MiniJSON as Lanes.MiniJSON.
namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return Lanes.MiniJSON.Json.Deserialize(json); }

        public static string Serialize(object obj) { return Lanes.MiniJSON.Json.Serialize(obj); }
    }
}
