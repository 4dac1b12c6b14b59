// Stand-in for UnityEngine.GameObject (Unity engine): name, active state, tag, layer and components; no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects keep their components in a list, with the Transform added first and cached, and each
    /// object and component is reported to EngineLoop, which backs Find and the tag searches.
    /// Component lookups walk the Transform tree, messages are delivered through
    /// EngineLoop.CallMessage, and CloneHierarchy copies a tree by memberwise clone, then remaps
    /// fields so that references into the copied tree point to the copies.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        internal string sceneName;
        private bool active = true;
        private Transform cachedTransform;

        /// <summary>
        /// Any string can be set here, unlike Unity, which throws for a tag that is not defined.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is accepted, unlike Unity, which keeps the layer in 0..31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneName = SceneManagement.SceneManager.GetActiveScene().name;
            cachedTransform = (Transform)AddComponent(typeof(Transform));
            EngineLoop.Register(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return cachedTransform; } }
        public GameObject gameObject { get { return this; } }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(sceneName); } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.ActiveChanged(this, now);
        }

        public bool CompareTag(string other) { return tag == other; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) && cachedTransform != null) return cachedTransform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => c && type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => c && c.GetType().Name == type); }
        public T[] GetComponents<T>() { return components.Where(c => c && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => c && type.IsInstanceOfType(c)).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return SelfAndAncestors().Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray(); }

        // The object itself whatever its active state, as Unity searches it; its children only when
        // active in the hierarchy, or with includeInactive.
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                if (includeInactive || child.gameObject.activeInHierarchy)
                    foreach (GameObject g in child.gameObject.SelfAndDescendants(includeInactive))
                        yield return g;
        }

        private IEnumerable<GameObject> SelfAndAncestors()
        {
            for (Transform t = transform; t != null; t = t.parent) yield return t.gameObject;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && c) received |= EngineLoop.CallMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, and each object is sent the message without
            // requiring a receiver, so no error is logged when none answers, unlike Unity with
            // RequireReceiver.
            foreach (GameObject g in SelfAndAncestors().ToArray()) g.SendMessage(methodName, null, SendMessageOptions.DontRequireReceiver);
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            // Each object is sent the message without requiring a receiver, so the options
            // argument has no effect and no error is logged when none answers, unlike Unity with
            // RequireReceiver.
            foreach (GameObject g in SelfAndDescendants(false).ToArray()) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in EngineLoop.Objects.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineLoop.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return EngineLoop.Objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineLoop.Objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

        /// <summary>
        /// Only an empty object named after the type is made, with no mesh, renderer or collider,
        /// unlike Unity, which adds all three.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }

        // Copies the object, its children and their components. A component's fields that point into the
        // copied hierarchy point to the copy; other references are shared, as Unity's Instantiate does.
        // Lists, arrays and the serializable objects a field holds (an NGUI EventDelegate ...) are the
        // copy's own, their references remapped the same way.
        internal static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneObjects(original, map);
            copy.name = original.name + "(Clone)";
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c) RemapFields(c, map, copies);
            copy.transform.parent = null;
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            foreach (var pair in map)
                if (pair.Value is GameObject g) EngineLoop.Register(g);
            foreach (var pair in map)
                if (pair.Value is Component c) EngineLoop.ComponentAdded(c);
            return copy;
        }

        private static GameObject CloneObjects(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)original.MemberwiseCloneObject();
            copy.components = new List<Component>();
            copy.dontDestroyOnLoad = false;
            copy.sceneName = SceneManagement.SceneManager.GetActiveScene().name;
            map[original] = copy;
            foreach (Component c in original.components)
            {
                var cc = (Component)c.MemberwiseCloneObject();
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
                if (cc is Transform t) { copy.cachedTransform = t; t.children = new List<Transform>(); }
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject childCopy = CloneObjects(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        // The fields of the component's own classes, down to the engine's Component/Behaviour/MonoBehaviour.
        private static void RemapFields(Component c, Dictionary<Object, Object> map, Dictionary<object, object> copies)
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c), copied = CopyValue(value, map, copies);
                    if (!ReferenceEquals(value, copied)) f.SetValue(c, copied);
                }
        }

        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly Dictionary<Type, bool> ownSerializable = new Dictionary<Type, bool>();

        // A value as the copy holds it: an engine object of the copied hierarchy is its copy, a list, an
        // array or a serializable class of the game or a plug-in is copied, anything else is shared.
        private static object CopyValue(object value, Dictionary<Object, Object> map, Dictionary<object, object> copies)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Delegate d)
                return d.Target is Object target && map.TryGetValue(target, out Object to) && d.GetInvocationList().Length == 1 ? Delegate.CreateDelegate(d.GetType(), to, d.Method) : d;
            if (copies.TryGetValue(value, out object done)) return done;
            Type type = value.GetType();
            if (value is Array array && array.Rank == 1)
            {
                var copy = (Array)array.Clone();
                copies[value] = copy;
                if (!type.GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, copies), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(type);
                copies[value] = copy;
                foreach (object item in (System.Collections.IList)value) copy.Add(CopyValue(item, map, copies));
                return copy;
            }
            if (!IsOwnSerializable(type)) return value;
            object clone = memberwiseClone.Invoke(value, null);
            copies[value] = clone;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, CopyValue(f.GetValue(value), map, copies));
            return clone;
        }

        private static bool IsOwnSerializable(Type type)
        {
            lock (ownSerializable)
            {
                if (!ownSerializable.TryGetValue(type, out bool own))
                {
                    string engine = typeof(GameObject).Assembly.GetName().Name;
                    own = type.IsSerializable && (type.Assembly == typeof(GameObject).Assembly || type.Assembly.GetReferencedAssemblies().Any(a => a.Name == engine));
                    ownSerializable[type] = own;
                }
                return own;
            }
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
