// Stand-in for the Unity player's main loop (Unity has no such public class): runs the frames, the
// MonoBehaviour lifecycle, coroutines, Invoke and scene loads, and holds the scene registry that the
// start fills in place of the engine's scene files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal float time;
            internal float repeatRate;
        }

        private sealed class PendingDestroy
        {
            internal Object target;
            internal float time;
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
        private static readonly List<AsyncOperation> asyncOperations = new List<AsyncOperation>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<string> loadedScenes = new List<string>();
        private static string pendingScene;
        // The plug-ins' answers (a sign-in, a Graph call ...) and the frame they were asked on.
        private static readonly List<(int frame, Action answer)> pluginAnswers = new List<(int, Action)>();
        private static DateTime lastFrameReal = DateTime.UtcNow;

        /// <summary>Game time a frame advances, in seconds (before Time.timeScale).</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>When true, each frame waits until FrameTime of real time has passed, so game time follows the clock.</summary>
        public static bool RealTime;

        /// <summary>The scenes loaded so far, in order.</summary>
        public static IList<string> LoadedScenes { get { return loadedScenes.AsReadOnly(); } }

        internal static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToArray(); } }

        /// <summary>Registers what a scene holds: the action creates its root objects when the scene loads.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static bool IsSceneRegistered(string name) { return scenes.ContainsKey(name); }

        /// <summary>Registers the components the placeholder of a Resources prefab path carries (the art is missing).</summary>
        public static void RegisterPrefab(string path, params Type[] components) { prefabs[path] = components; }

        internal static Type[] PrefabComponents(string path) { Type[] c; return prefabs.TryGetValue(path, out c) ? c : Type.EmptyTypes; }

        private static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]>();

        /// <summary>Destroys every object and forgets the scenes, the time, the registry and the plug-ins' state: a new player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invocations.Clear();
            destroyQueue.Clear();
            asyncOperations.Clear();
            scenes.Clear();
            prefabs.Clear();
            pluginAnswers.Clear();
            // The plug-ins' stand-ins start afresh too: nobody signed in, nothing granted, registered or recorded.
            Facebook.Unity.FB.Reset();
            GooglePlayGames.PlayGamesPlatform.Reset();
            Helpshift.HelpshiftSdk.Close();
            UniAndroidPermission.Granted.Clear();
            VoxelBusters.NativePlugins.NPBinding.Sharing.Reset();
            I2.Loc.LocalizationManager.Reset();
            AssetBundleManager.Reset();
            CrashLog.CrashReporting.Init(null, null, null);
            DeltaDNA.DDNA.Reset();
            AppsFlyer.Reset();
            Analytics.Analytics.Events.Clear();
            loadedScenes.Clear();
            pendingScene = null;
            SceneManagement.SceneManager.activeScene = new SceneManagement.Scene("");
            Time.ResetClock();
            lastFrameReal = DateTime.UtcNow;
        }

        /// <summary>A plug-in's answer to the game, handed over on a frame after the one it was asked on, as the SDK's answers arrive.</summary>
        internal static void AnswerLater(Action answer) { pluginAnswers.Add((Time.frameCount, answer)); }

        /// <summary>Runs one frame, as the Unity player does.</summary>
        public static void Frame()
        {
            if (RealTime)
            {
                TimeSpan wait = TimeSpan.FromSeconds(FrameTime) - (DateTime.UtcNow - lastFrameReal);
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
            lastFrameReal = DateTime.UtcNow;
            Time.Advance(FrameTime);

            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb.awakeCalled && !mb.startCalled && mb.isActiveAndEnabled)
                {
                    mb.startCalled = true;
                    if (InvokeMethod(mb, "Start", null, out bool _) is IEnumerator routine && mb) StartCoroutine(mb, routine);
                }
            }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                ResumeCoroutines(w => w is WaitForFixedUpdate);
            }

            foreach (var due in pluginAnswers.Where(a => a.frame < Time.frameCount).ToArray())
            {
                pluginAnswers.Remove(due);
                due.answer();
            }
            CallAll("Update");
            RunInvocations();
            ResumeCoroutines(w => !(w is WaitForEndOfFrame) && !(w is WaitForFixedUpdate));
            CallAll("LateUpdate");

            foreach (AsyncOperation op in asyncOperations.ToArray())
                if (op.Advance()) asyncOperations.Remove(op);

            ResumeCoroutines(w => w is WaitForEndOfFrame);

            foreach (PendingDestroy d in destroyQueue.ToArray())
            {
                if (d.time > Time.time) continue;
                destroyQueue.Remove(d);
                if (d.target) DestroyNow(d.target);
            }

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadSceneNow(scene);
            }
            Time.frameCount++;
        }

        /// <summary>Runs frames until done() is true; false when maxFrames pass first.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Frame();
            }
            return done();
        }

        internal static void Register(GameObject go) { if (!objects.Contains(go)) objects.Add(go); }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in Objects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (c && type.IsInstanceOfType(c)) yield return c;
            }
        }

        private static MonoBehaviour[] LiveBehaviours()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToArray();
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.startCalled && mb.isActiveAndEnabled) InvokeMethod(mb, message, null, out bool _);
        }

        // ---- the lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Activate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awakeCalled)
            {
                mb.awakeCalled = true;
                InvokeMethod(mb, "Awake", null, out bool _);
            }
            if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                InvokeMethod(mb, "OnEnable", null, out bool _);
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.enableCalled)
            {
                mb.enableCalled = false;
                InvokeMethod(mb, "OnDisable", null, out bool _);
            }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !c) continue;
                if (nowActive) Activate(mb);
                else
                {
                    Deactivate(mb);
                    foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awakeCalled || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Activate(mb);
            else Deactivate(mb);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add(new PendingDestroy { target = obj, time = Time.time + t });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop();
                mb.invocations.Clear();
                if (mb.awakeCalled) InvokeMethod(mb, "OnDestroy", null, out bool _);
            }
            c.destroyed = true;
        }

        // ---- messages ----

        private static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name + "/" + parameterCount);
            lock (messageCache)
            {
                if (messageCache.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
                messageCache[key] = found;
                return found;
            }
        }

        /// <summary>Calls a message by name, as Unity does (private methods too); an exception is logged and the frame goes on.</summary>
        internal static object InvokeMethod(MonoBehaviour mb, string name, object value, out bool found)
        {
            MethodInfo m = value == null ? FindMethod(mb.GetType(), name, 0) : null;
            object[] args = null;
            if (m == null)
            {
                m = FindMethod(mb.GetType(), name, 1);
                if (m != null) args = new[] { value };
            }
            found = m != null;
            if (m == null) return null;
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static bool CallMessage(MonoBehaviour mb, string name, object value)
        {
            InvokeMethod(mb, name, value, out bool found);
            return found;
        }

        // ---- Invoke ----

        internal static void ScheduleInvoke(MonoBehaviour mb, string methodName, float time, float repeatRate)
        {
            var inv = new Invocation { owner = mb, methodName = methodName, time = Time.time + time, repeatRate = repeatRate };
            mb.invocations.Add(inv);
            invocations.Add(inv);
        }

        private static void RunInvocations()
        {
            foreach (Invocation inv in invocations.ToArray())
            {
                if (inv.owner.destroyed || !inv.owner.invocations.Contains(inv)) { invocations.Remove(inv); continue; }
                if (inv.time > Time.time || !inv.owner.gameObject.activeInHierarchy) continue;
                if (inv.repeatRate > 0f) inv.time += inv.repeatRate;
                else { invocations.Remove(inv); inv.owner.invocations.Remove(inv); }
                InvokeMethod(inv.owner, inv.methodName, null, out bool _);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            c.waitingFor = null;
            c.stepFrame = Time.frameCount;
            while (!c.done && c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    break;
                }
                if (c.done) break;
                if (!moved) { c.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (current is WaitForSeconds wait) c.resumeTime = Time.time + wait.seconds;
                c.waitingFor = current ?? WaitNextFrame;
                return;
            }
            if (!c.done) c.Stop();
            coroutines.Remove(c);
        }

        private static readonly object WaitNextFrame = new object();

        private static void ResumeCoroutines(Func<object, bool> phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed) { coroutines.Remove(c); continue; }
                object w = c.waitingFor;
                if (w == null || !phase(w)) continue;
                bool ready;
                if (w is WaitForSeconds) ready = Time.time >= c.resumeTime;
                else if (w is Coroutine other) ready = other.done;
                else if (w is AsyncOperation op) ready = op.isDone;
                else if (w is WaitForEndOfFrame || w is WaitForFixedUpdate) ready = true;
                else ready = c.stepFrame != Time.frameCount;
                if (ready) Step(c);
            }
        }

        // ---- scenes ----

        internal static void RequestSceneLoad(string name) { pendingScene = name; }

        internal static void AddAsyncOperation(AsyncOperation op)
        {
            asyncOperations.Add(op);
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            op.onActivate = () => LoadSceneNow(name);
            asyncOperations.Add(op);
            return op;
        }

        private static void LoadSceneNow(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            var scene = new SceneManagement.Scene(name);
            SceneManagement.SceneManager.activeScene = scene;
            loadedScenes.Add(name);
            Time.timeSinceLevelLoadStart = Time.time;
            // A name with nothing registered still loads here. The old scene's objects are
            // destroyed, and an empty scene becomes active with a warning. Unity logs an error for
            // a scene not in the build and loads nothing.
            if (scenes.TryGetValue(name, out Action build))
            {
                try { build(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            else Debug.LogWarning("The scene '" + name + "' has nothing registered yet: it loads empty.");
            SceneManagement.SceneManager.RaiseSceneLoaded(scene);
        }
    }
}
