// Stand-in only (not a Unity API): the engine's player loop, which the start (example/) and the
// tests drive. Fixed step of 1/60 s a frame: input, main-thread queue, Start, FixedUpdate and
// physics, Update, coroutines and Invokes, LateUpdate, OnGUI, then end-of-frame destroys and
// scene loads. Time is simulated, so runs are repeatable; the start paces frames to the clock.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        public const float Step = 1f / 60f;

        internal class Timer { public MonoBehaviour Owner; public string Method; public Action Action; public float Due; public float Repeat; }

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<Timer> s_timers = new List<Timer>();
        static readonly ConcurrentQueue<Action> s_mainThread = new ConcurrentQueue<Action>();
        static readonly Queue<Action> s_inputSteps = new Queue<Action>();
        static List<MonoBehaviour> s_deferred;
        static int s_deferDepth;
        static string s_pendingScene;
        static AsyncOperation s_pendingOp;

        /// <summary>The game's scene table: builds the named scene and says whether it knew it.
        /// Without it, or for a scene it doesn't know, a scene is one GameObject carrying the
        /// MonoBehaviour named like the scene, plus the main camera.</summary>
        public static Func<string, bool> SceneTable;
        public static string ActiveSceneName { get; private set; } = "";
        /// <summary>Every error and exception logged so far, for a look.</summary>
        public static readonly List<string> Errors = new List<string>();
        public static bool QuitRequested { get; internal set; }
        /// <summary>What GUI drew in the last OnGUI pass: the screen.</summary>
        public static IReadOnlyList<ScreenItem> Drawn => GUI.s_drawn;

        public static void LoadFirstScene(string name) { LoadScene(name); }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Input.BeginFrame();
            if (s_inputSteps.Count > 0) s_inputSteps.Dequeue()();
            while (s_mainThread.TryDequeue(out Action a)) Guard(a);
            Input.DispatchMouse();

            foreach (MonoBehaviour mb in Behaviours().Where(b => !b.m_started).ToList())
                if (mb.isActiveAndEnabled && !mb.m_started) { mb.m_started = true; Messages.Call(mb, "Start"); }

            foreach (MonoBehaviour mb in Behaviours()) if (mb.isActiveAndEnabled) Messages.Call(mb, "FixedUpdate");
            Physics2D.Simulate(Step);
            Collider.Simulate();
            foreach (MonoBehaviour mb in Behaviours()) if (mb.isActiveAndEnabled) Messages.Call(mb, "Update");

            foreach (MonoBehaviour mb in Behaviours())
                foreach (Coroutine co in mb.m_coroutines.ToList())
                    if (mb.gameObject.activeInHierarchy) co.Step();
            RunTimers();
            foreach (MonoBehaviour mb in Behaviours()) if (mb.isActiveAndEnabled) Messages.Call(mb, "LateUpdate");

            GUI.BeginFrame();
            foreach (MonoBehaviour mb in Behaviours()) if (mb.isActiveAndEnabled && Messages.Has(mb, "OnGUI")) { GUI.BeginScript(); Messages.Call(mb, "OnGUI"); }
            GUI.EndFrame();

            foreach (Object o in s_destroyQueue.ToList()) DestroyNow(o);
            s_destroyQueue.Clear();
            if (s_pendingScene != null) { string n = s_pendingScene; s_pendingScene = null; DoLoadScene(n); }
            Time.Advance(Step);
        }

        /// <summary>Runs frames for this much simulated time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Step));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Queues an action for the main thread; it runs at the start of the next frame.</summary>
        public static void Enqueue(Action action) => s_mainThread.Enqueue(action);

        /// <summary>Marks a GameObject built by the scene table as a prefab: an asset outside the
        /// scene, which gets no messages and stays across scene loads; Instantiate copies it in.</summary>
        public static GameObject Prefab(GameObject go)
        {
            using (Defer())
            {
                Placeholders.Fill(go, 0);
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) { t.gameObject.m_asset = true; s_objects.Remove(t.gameObject); }
                s_deferred.RemoveAll(mb => mb.gameObject.m_asset);
            }
            return go;
        }

        #region Input from the host
        /// <summary>A touch at a screen point (GUI coordinates: origin top left), with the mouse following it.</summary>
        public static void Tap(float x, float y)
        {
            s_inputSteps.Enqueue(() => Input.Touch(x, y, TouchPhase.Began, true));
            s_inputSteps.Enqueue(() => Input.Touch(x, y, TouchPhase.Ended, true));
        }
        /// <summary>A mouse click at a screen point (GUI coordinates).</summary>
        public static void Click(float x, float y)
        {
            s_inputSteps.Enqueue(() => Input.Mouse(x, y, true, null));
            s_inputSteps.Enqueue(() => Input.Mouse(x, y, false, null));
        }
        /// <summary>Mouse down and up on the named active object, as a finger on a sprite.
        /// Returns false when no such object is there.</summary>
        public static bool Press(string name)
        {
            GameObject go = LiveObjects().LastOrDefault(g => g.name == name && g.activeInHierarchy);
            if (go == null) return false;
            Vector3 p = Camera.main != null ? Camera.main.WorldToScreenPoint(go.transform.position) : Vector3.zero;
            float x = p.x, y = Screen.height - p.y;
            s_inputSteps.Enqueue(() => Input.Mouse(x, y, true, go));
            s_inputSteps.Enqueue(() => Input.Mouse(x, y, false, go));
            return true;
        }
        /// <summary>A key pressed in one frame and released in the next.</summary>
        public static void Key(KeyCode key)
        {
            s_inputSteps.Enqueue(() => Input.KeyState(key, true));
            s_inputSteps.Enqueue(() => Input.KeyState(key, false));
        }
        public static bool InputPending => s_inputSteps.Count > 0;
        #endregion

        /// <summary>Destroys every object and clears the engine's state, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            s_objects.Clear(); s_destroyQueue.Clear(); s_timers.Clear(); s_inputSteps.Clear();
            while (s_mainThread.TryDequeue(out _)) { }
            s_pendingScene = null; ActiveSceneName = ""; QuitRequested = false; Errors.Clear();
            Time.Reset(); Input.Reset(); GUI.BeginFrame(); PlayerPrefs.Reload();
            // as a new process: the stand-ins' static events keep no listeners of the last start
            foreach (Type t in typeof(Player).Assembly.GetTypes())
                foreach (EventInfo e in t.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    t.GetField(e.Name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
        }

        #region Objects
        internal static void Register(GameObject go) { s_objects.Add(go); }
        internal static IEnumerable<GameObject> LiveObjects() => s_objects.Where(g => !g.m_destroyed && !g.m_asset).ToList();
        static List<MonoBehaviour> Behaviours() =>
            s_objects.Where(g => !g.m_destroyed && !g.m_asset).SelectMany(g => g.m_components.OfType<MonoBehaviour>()).Where(b => !b.m_destroyed && b.m_awoken).ToList();
        internal static IEnumerable<T> Live<T>() where T : Component =>
            s_objects.Where(g => !g.m_destroyed && !g.m_asset && g.activeInHierarchy).SelectMany(g => g.m_components.OfType<T>()).Where(c => !c.m_destroyed).ToList();

        internal sealed class DeferScope : IDisposable { public void Dispose() { if (--s_deferDepth == 0) Flush(); } }
        /// <summary>While open, Awake and OnEnable wait until the whole batch is set up, as when the
        /// engine loads a scene or instantiates a prefab.</summary>
        internal static IDisposable Defer()
        {
            if (s_deferDepth++ == 0) s_deferred = new List<MonoBehaviour>();
            return new DeferScope();
        }
        static void Flush()
        {
            List<MonoBehaviour> list = s_deferred; s_deferred = null;
            foreach (MonoBehaviour mb in list) Wake(mb);
        }
        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_destroyed || mb.m_awoken || mb.gameObject.m_asset || !mb.gameObject.activeInHierarchy) return;
            mb.m_awoken = true;
            Messages.Call(mb, "Awake");
            if (mb.m_enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnEnable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.gameObject.m_asset) return;
            if (s_deferred != null) s_deferred.Add(mb);
            else Wake(mb);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active)
                {
                    if (!mb.gameObject.activeInHierarchy) continue;
                    if (!mb.m_awoken) { if (s_deferred != null) s_deferred.Add(mb); else Wake(mb); }
                    else if (mb.m_enabled) Messages.Call(mb, "OnEnable");
                }
                else if (mb.m_awoken)
                {
                    if (mb.m_enabled) Messages.Call(mb, "OnDisable");
                    mb.m_coroutines.Clear();
                }
            }
        }

        internal static void DestroyLater(Object o) { if (!s_destroyQueue.Contains(o)) s_destroyQueue.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (o.m_destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.ToList()) DestroyComponent(c);
                o.m_destroyed = true;
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (o is Component c) DestroyComponent(c);
            else o.m_destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb && mb.m_awoken)
            {
                if (mb.m_enabled && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnDisable");
                Messages.Call(mb, "OnDestroy");
                mb.m_coroutines.Clear(); mb.m_invokes.Clear();
            }
            c.m_destroyed = true;
            if (!(c is Transform)) c.gameObject.m_components.Remove(c);
        }
        #endregion

        #region Timers
        internal static void After(float seconds, Action action) => s_timers.Add(new Timer { Action = action, Due = Time.time + seconds, Repeat = -1 });
        static void RunTimers()
        {
            foreach (Timer t in s_timers.Where(t => Time.time >= t.Due - 1e-5f).ToList()) { s_timers.Remove(t); Guard(t.Action); }
            foreach (MonoBehaviour mb in Behaviours())
                foreach (Timer t in mb.m_invokes.Where(t => Time.time >= t.Due - 1e-5f).ToList())
                {
                    if (t.Repeat >= 0) t.Due += Mathf.Max(t.Repeat, Step); else mb.m_invokes.Remove(t);
                    if (mb.isActiveAndEnabled || t.Repeat < 0) Messages.Call(mb, t.Method);
                }
        }
        static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
        #endregion

        #region Scenes
        internal static AsyncOperation LoadScene(string name)
        {
            s_pendingScene = name;
            s_pendingOp = new AsyncOperation();
            return s_pendingOp;
        }

        static void DoLoadScene(string name)
        {
            AsyncOperation op = s_pendingOp; s_pendingOp = null;
            foreach (GameObject go in LiveObjects().Where(g => g.transform.parent == null && !g.m_kept).ToList()) DestroyNow(go);
            ActiveSceneName = name;
            var before = new HashSet<GameObject>(s_objects);
            using (Defer())
            {
                if (SceneTable == null || !SceneTable(name))
                {
                    Type type = FindType(name);
                    if (type != null) new GameObject(name).AddComponent(type);
                    else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                }
                if (Camera.main == null)
                {
                    var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                    cam.orthographic = true;
                    cam.transform.position = new Vector3(0, 0, -10);
                }
                foreach (GameObject go in s_objects.Where(g => !before.Contains(g) && !g.m_asset).ToList()) Placeholders.Fill(go, 0);
            }
            op?.Complete();
            SceneManagement.SceneManager.RaiseLoaded(name);
        }

        internal static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null && typeof(MonoBehaviour).IsAssignableFrom(t));
        #endregion
    }

    /// <summary>One thing drawn by GUI in a frame.</summary>
    public sealed class ScreenItem
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public string Texture;
        public override string ToString() =>
            Kind + " " + Rect + (string.IsNullOrEmpty(Text) ? "" : " \"" + Text.Replace("\n", "\\n") + "\"") + (Texture == null ? "" : " [" + Texture + "]");
    }

    /// <summary>A scene's unset references get blank placeholders, as the scene's inspector values would
    /// have been there; serialized strings, arrays and lists are never null, as in the engine.</summary>
    static class Placeholders
    {
        public static void Fill(GameObject go, int depth)
        {
            foreach (Component c in go.m_components.ToList())
            {
                if (!(c is MonoBehaviour) || c.GetType().Assembly == typeof(Object).Assembly) continue;
                for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Cloner.IsSerialized(f) && !f.IsInitOnly && ReferenceEquals(f.GetValue(c), null))
                        {
                            object v = Make(f.FieldType, f.Name, go, depth);
                            if (v != null) f.SetValue(c, v);
                        }
            }
        }

        static object Make(Type type, string name, GameObject owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(GUIStyle)) return new GUIStyle();
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(64, 64) { name = name };
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(Material)) return new Material(name);
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (depth > 1) return null;
            if (type == typeof(GameObject) || type == typeof(Transform))
            {
                var child = new GameObject(name);
                child.transform.SetParent(owner.transform, false);
                return type == typeof(Transform) ? child.transform : (object)child;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Type concrete = type == typeof(Renderer) ? typeof(SpriteRenderer) : type == typeof(Collider2D) ? typeof(BoxCollider2D) : type;
                if (concrete.IsAbstract || concrete == typeof(MonoBehaviour) || concrete == typeof(Component) || concrete == typeof(Behaviour)) return null;
                var child = new GameObject(name);
                child.transform.SetParent(owner.transform, false);
                Component c = child.AddComponent(concrete);
                Fill(child, depth + 1);
                return c;
            }
            return null;
        }
    }
}
