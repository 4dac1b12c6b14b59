// Stand-in for UnityEngine.AssetBundle (Unity engine): nothing is downloaded; a bundle holds the assets the host puts in it (Add) and hands them out by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        /// <summary>The host's part: puts an asset in the bundle under its name.</summary>
        public void Add(Object asset) { assets.Add(asset); }

        public Object LoadAsset(string name) { return LoadAsset<Object>(name); }
        public T LoadAsset<T>(string name) where T : Object { return assets.OfType<T>().FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)); }

        /// <summary>The assets' names, lower case as Unity lists them.</summary>
        public string[] GetAllAssetNames() { return assets.Select(a => a.name.ToLowerInvariant()).ToArray(); }

        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
