// Stand-in for Unity's MonoBehaviour: messages by reflection (private ones too), coroutines and
// Invoke, stepped by the frame loop in Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        internal readonly List<Player.Timer> m_invokes = new List<Player.Timer>();

        /// <summary>
        /// Unity logs an error and starts nothing when the object is inactive; this stub never
        /// checks activation, so it registers the coroutine and runs its first step anyway.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            m_coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.m_done = true; m_coroutines.Remove(routine); } }

        public void Invoke(string methodName, float time) => m_invokes.Add(new Player.Timer { Owner = this, Method = methodName, Due = Time.time + time, Repeat = -1 });
        public void CancelInvoke(string methodName) => m_invokes.RemoveAll(t => t.Method == methodName);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        Func<bool> m_wait;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_root = routine; m_stack.Push(routine); }

        /// <summary>Runs the coroutine until its next yield, unless what it waits for is not there yet.</summary>
        internal void Step()
        {
            if (m_done || m_owner.m_destroyed) { m_done = true; return; }
            if (m_wait != null && !m_wait()) return;
            m_wait = null;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_done = true; break; }
                if (m_done) return;
                if (!more) { m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { m_stack.Push(nested); continue; }
                m_wait = WaitFor(y);
                return;
            }
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }

        static Func<bool> WaitFor(object y)
        {
            int frame = Time.frameCount;
            switch (y)
            {
                case WaitForSeconds w: { float until = Time.time + w.m_seconds; return () => Time.time >= until - 1e-5f; }
                case WWW www: return () => www.isDone;
                case AsyncOperation op: return () => op.isDone;
                case Coroutine co: return () => co.m_done;
                case CustomYieldInstruction cy: return () => !cy.keepWaiting;
                default: return () => Time.frameCount > frame;
            }
        }
    }

    /// <summary>Looks up and calls a MonoBehaviour's message methods, as the engine does.</summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            lock (s_cache)
            {
                if (s_cache.TryGetValue((type, name), out MethodInfo m)) return m;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(x => x.Name == name && !x.IsGenericMethod).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                    if (m != null) break;
                }
                s_cache[(type, name)] = m;
                return m;
            }
        }

        public static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name) != null;

        /// <summary>Calls the message if the behaviour has it; an exception is logged, as the engine does.</summary>
        public static bool Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return false;
            int n = m.GetParameters().Length;
            object[] actual = n == 0 ? null : args.Length >= n ? args.Take(n).ToArray() : args.Concat(Enumerable.Repeat<object>(null, n - args.Length)).ToArray();
            try
            {
                object r = m.Invoke(mb, actual);
                if (r is IEnumerator e && !mb.m_destroyed) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        public static bool Send(MonoBehaviour mb, string name, object value) => value == null ? Call(mb, name) : Call(mb, name, value);
    }
}
