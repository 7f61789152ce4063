// Stand-in for Unity's Java bridge, a plain device: there is no Java side on this machine, so the
// activity answers with defaults (no keys held) and plugin calls are printed.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_className;
        public AndroidJavaObject(string className, params object[] args) { m_className = className; }
        public void Call(string methodName, params object[] args) => Console.WriteLine("[Android] " + m_className + "." + methodName);
        public T Call<T>(string methodName, params object[] args)
        {
            if (typeof(T) == typeof(bool[])) return (T)(object)new bool[0];
            return default;
        }
        public T GetStatic<T>(string fieldName)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(m_className + "." + fieldName);
            return default;
        }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(m_className + "." + methodName + "()");
            return default;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
