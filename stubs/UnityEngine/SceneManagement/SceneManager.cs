// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes load from what the start registered with EngineLoop.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        private readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name { get { return sceneName ?? ""; } }
        public bool isLoaded { get { return SceneManager.GetActiveScene().name == name; } }
        public bool IsValid() { return !string.IsNullOrEmpty(sceneName); }
        // The scene's top objects (those kept with DontDestroyOnLoad live apart from it, as in Unity).
        public GameObject[] GetRootGameObjects() { if (!isLoaded) return new GameObject[0]; return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(EngineLoop.Objects, o => o.transform.parent == null && !o.dontDestroyOnLoad)); }
        public static bool operator ==(Scene a, Scene b) { return a.name == b.name; }
        public static bool operator !=(Scene a, Scene b) { return a.name != b.name; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return name.GetHashCode(); }
    }

    public static class SceneManager
    {
        internal static Scene activeScene = new Scene("");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return activeScene; }
        // Scenes load one at a time here, so the loaded scene is the active one.
        public static int sceneCount { get { return 1; } }
        public static Scene GetSceneAt(int index) { if (index != 0) throw new System.ArgumentException("Invalid scene index " + index); return activeScene; }
        public static void LoadScene(string sceneName) { EngineLoop.RequestSceneLoad(sceneName); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineLoop.RequestSceneLoad(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineLoop.LoadSceneAsync(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return EngineLoop.LoadSceneAsync(sceneName); }

        internal static void RaiseSceneLoaded(Scene scene) { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }
    }
}
