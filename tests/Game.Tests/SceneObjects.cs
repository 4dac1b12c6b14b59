using System;
using System.IO;
using System.Reflection;
using game;
using Lanes;
using ServiceMessages;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

namespace Game.Tests
{
    /// <summary>
    /// A screen's objects placed as its scene holds them (the host's Main_Menu is empty), and the
    /// lobby's answers handed to the client as they would arrive.
    /// </summary>
    public static class SceneObjects
    {
        /// <summary>
        /// A new object (named after T unless named) carrying T, its object fields filled as a scene
        /// fills them: blank objects, the components their types name and arrays of four, depth
        /// levels of components deep (0: blank objects only, -1: nothing); setup runs before the
        /// object wakes, which it does unless active is false.
        /// </summary>
        public static T Place<T>(string name = null, Action<T> setup = null, int depth = 2, bool active = true) where T : Component
        {
            Action<GameObject> fill = null;
            if (setup != null)
                fill = go => setup(go.GetComponent<T>());
            return Place(name ?? typeof(T).Name, null, depth, fill, active, new[] { typeof(T) }).GetComponent<T>();
        }

        /// <summary>An object carrying the components, kept asleep under an inactive holder, for a screen to copy.</summary>
        public static GameObject Prefab(string name, params Type[] types)
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            return Place(name, holder.transform, 2, null, types);
        }

        /// <summary>A new object carrying the components in order, filled as Place&lt;T&gt; fills them, under parent.</summary>
        public static GameObject Place(string name, Transform parent, int depth, Action<GameObject> setup, params Type[] types)
        {
            return Place(name, parent, depth, setup, true, types);
        }

        static GameObject Place(string name, Transform parent, int depth, Action<GameObject> setup, bool active, Type[] types)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
                go.transform.parent = parent;
            foreach (Type type in types)
            {
                var component = go.GetComponent(type) ?? go.AddComponent(type);
                if (depth < 0 || type.Assembly != typeof(PanelEditTeam).Assembly && type.Assembly != typeof(UILabel).Assembly)
                    continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (field.DeclaringType.Assembly != type.Assembly && field.DeclaringType.Assembly != typeof(PanelEditTeam).Assembly)
                        continue;
                    if (field.GetValue(component) is UnityEngine.Object o && o)
                        continue;
                    Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    if (depth <= 0 && element != typeof(GameObject) && element != typeof(Transform))
                        continue;
                    if (element != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(element) || element.IsAbstract))
                        continue;
                    if (field.FieldType.IsArray)
                    {
                        var items = Array.CreateInstance(element, 4);
                        for (int i = 0; i < 4; i++)
                            items.SetValue(Object(element, field.Name + i, go.transform, depth - 1), i);
                        field.SetValue(component, items);
                    }
                    else
                        field.SetValue(component, Object(element, field.Name, go.transform, depth - 1));
                }
            }
            if (setup != null)
                setup(go);
            go.SetActive(active);
            return go;
        }

        static object Object(Type type, string name, Transform parent, int depth)
        {
            if (type == typeof(GameObject))
                return Blank(name, parent);
            if (type == typeof(Transform))
                return Blank(name, parent).transform;
            return Place(name, parent, depth, null, type).GetComponent(type);
        }

        /// <summary>A new object (named after T unless named) carrying T, its fields left as they are.</summary>
        public static T Blank<T>(string name = null) where T : Component
        {
            return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
        }

        /// <summary>A blank object, under parent if one is given.</summary>
        public static GameObject Blank(string name = "object", Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null)
                go.transform.parent = parent;
            return go;
        }

        /// <summary>
        /// Hands a message to the session as the lobby's answer: straight to the handler the session
        /// gives its messages to or, asReceived, as a frame from the lobby reaches it, through its
        /// receive callback (read on a later frame, where the login answer is handled).
        /// </summary>
        public static void Answer(Message message, bool asReceived = false)
        {
            if (!asReceived)
            {
                ClientSession.instance.OnMessage(message);
                return;
            }
            GameRequest request = message.ToGameRequest();
            var bytes = new MemoryStream();
            new GameProtoSerializer().Serialize(bytes, new GameReply { type = request.type, values = request.values });
            ClientSession.instance.SendMessage("onReceive", bytes.ToArray());
        }
    }
}
