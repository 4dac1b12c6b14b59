// Stand-in for UnityEngine.Resources (Unity engine): the art is missing, so a picture asset path gives a blank asset named after the path, and a prefab path a blank placeholder GameObject carrying the components the host registered for it (EngineLoop.RegisterPrefab).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>
        /// A blank asset of type T named after the last part of the path, as an asset loaded from
        /// that path would be named. Types that need a scene object (GameObject, components) give null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T))) return (T)(Object)Placeholder(path);
            if (typeof(Component).IsAssignableFrom(typeof(T))) return Placeholder(path).GetComponent<T>();
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            return asset;
        }

        /// <summary>
        /// An untyped load is a prefab load: the placeholder GameObject for the path.
        /// </summary>
        public static Object Load(string path) { return Placeholder(path); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object)) return Placeholder(path);
            if (typeof(Component).IsAssignableFrom(systemTypeInstance)) return Placeholder(path).GetComponent(systemTypeInstance);
            Object asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            return asset;
        }

        /// <summary>
        /// Loads over a few frames, as a scene load does; asset is what Load gives for the path.
        /// </summary>
        public static ResourceRequest LoadAsync(string path)
        {
            var request = new ResourceRequest();
            request.onActivate = () => request.asset = Load(path);
            EngineLoop.AddAsyncOperation(request);
            return request;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest();
            request.onActivate = () => request.asset = Load<T>(path);
            EngineLoop.AddAsyncOperation(request);
            return request;
        }

        private static GameObject assetRoot;
        private static readonly Dictionary<string, GameObject> placeholders = new Dictionary<string, GameObject>();

        // A prefab is not in the scene: the placeholder sits under an inactive holder kept across
        // scene loads, so it gets no Awake and no Find reaches it; Instantiate makes an active copy.
        private static GameObject Placeholder(string path)
        {
            GameObject prefab;
            if (placeholders.TryGetValue(path, out prefab) && prefab) return prefab;
            if (!assetRoot)
            {
                assetRoot = new GameObject("Resources (assets)");
                assetRoot.SetActive(false);
                Object.DontDestroyOnLoad(assetRoot);
            }
            prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            prefab.transform.SetParent(assetRoot.transform, false);
            foreach (Type t in EngineLoop.PrefabComponents(path)) prefab.AddComponent(t);
            placeholders[path] = prefab;
            return prefab;
        }

        /// <summary>
        /// The assets inside a sheet are named by the art, which is missing: none are found.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
