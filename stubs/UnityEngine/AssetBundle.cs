// Stand-in for UnityEngine.AssetBundle (Unity engine): no bundle is ever downloaded, so a bundle holds no assets.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public Object LoadAsset(string name) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public string[] GetAllAssetNames() { return new string[0]; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
