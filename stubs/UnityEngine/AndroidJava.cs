// Stand-in for AndroidJavaObject / AndroidJavaClass (Unity engine, Android Java bridge): a player with no Java runtime; fields and calls answer the type's default (null for strings), and a blank Java object where an object is asked for.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }

        public T Get<T>(string fieldName) { return Answer<T>(fieldName); }

        public void Set<T>(string fieldName, T val) { }

        public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName); }

        public void SetStatic<T>(string fieldName, T val) { }

        public void Call(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }

        public void CallStatic(string methodName, params object[] args) { }

        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName); }

        public void Dispose() { }

        private static T Answer<T>(string name)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
