// Stand-in for Unity's Input, fed by the host through Player (Tap, Click, Press, Key): touches,
// mouse position and buttons, keys down/held/up per frame; the engine's default axes and buttons
// that the game reads (Horizontal, Vertical, Fire3) from their keys, any other reads 0/false.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_touches = new List<Touch>();
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static bool s_mouseHeld, s_mouseDown, s_mouseUp;
        static GameObject s_forced, s_mouseTarget;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.ToArray();
        public static Touch GetTouch(int index) => s_touches[index];
        /// <summary>
        /// Only button 0 is tracked here. Unity also reports the right and middle buttons, which
        /// always read false in this stub.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && s_mouseDown;
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        /// <summary>
        /// This gives the raw -1, 0 or 1 at once, whereas Unity's GetAxis smooths keyboard axes
        /// toward that value over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) =>
            axisName == "Horizontal" ? Axis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D)
            : axisName == "Vertical" ? Axis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W) : 0f;
        public static bool GetButton(string buttonName) => ButtonKeys(buttonName).Any(s_held.Contains);
        public static bool GetButtonDown(string buttonName) => ButtonKeys(buttonName).Any(s_down.Contains);
        static float Axis(KeyCode neg, KeyCode altNeg, KeyCode pos, KeyCode altPos) =>
            (s_held.Contains(pos) || s_held.Contains(altPos) ? 1f : 0f) - (s_held.Contains(neg) || s_held.Contains(altNeg) ? 1f : 0f);
        static KeyCode[] ButtonKeys(string name) =>
            name == "Fire3" ? new[] { KeyCode.LeftShift, KeyCode.Mouse2, KeyCode.JoystickButton2 } : new KeyCode[0];

        internal static void BeginFrame()
        {
            s_touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_touches.Count; i++) { Touch t = s_touches[i]; t.phase = TouchPhase.Stationary; s_touches[i] = t; }
            s_down.Clear(); s_up.Clear(); s_mouseDown = s_mouseUp = false;
        }

        internal static void Reset()
        {
            s_touches.Clear(); s_held.Clear(); s_down.Clear(); s_up.Clear();
            s_mouseHeld = s_mouseDown = s_mouseUp = false; s_forced = s_mouseTarget = null;
        }

        /// <summary>x, y in GUI coordinates (origin top left); Input's own are from the bottom left.</summary>
        internal static void Touch(float x, float y, TouchPhase phase, bool mouseToo)
        {
            var p = new Vector2(x, Screen.height - y);
            // Here only one touch, finger 0, exists at a time, and its deltaPosition stays zero.
            // Unity tracks several fingers and reports their movement since the last frame.
            s_touches.RemoveAll(t => t.fingerId == 0);
            s_touches.Add(new Touch { fingerId = 0, position = p, phase = phase, deltaTime = Player.Step });
            if (mouseToo && simulateMouseWithTouches) Mouse(x, y, phase == TouchPhase.Began, null);
        }

        internal static void Mouse(float x, float y, bool down, GameObject target)
        {
            mousePosition = new Vector3(x, Screen.height - y, 0);
            if (down) { s_mouseHeld = true; s_mouseDown = true; } else { s_mouseHeld = false; s_mouseUp = true; }
            s_forced = target;
            GUI.Feed(new Vector2(x, y), down);
        }

        internal static void KeyState(KeyCode key, bool down)
        {
            if (down) { s_held.Add(key); s_down.Add(key); } else { s_held.Remove(key); s_up.Add(key); }
        }

        /// <summary>OnMouseDown / OnMouseUp / OnMouseUpAsButton on the collider under the pointer.</summary>
        internal static void DispatchMouse()
        {
            if (!s_mouseDown && !s_mouseUp) return;
            GameObject hit = s_forced ?? HitObject();
            if (s_mouseDown)
            {
                s_mouseTarget = hit;
                if (hit != null) Send(hit, "OnMouseDown");
            }
            if (s_mouseUp)
            {
                GameObject target = s_mouseTarget; s_mouseTarget = null;
                if (target != null && !target.m_destroyed)
                {
                    Send(target, "OnMouseUp");
                    if (hit == target) Send(target, "OnMouseUpAsButton");
                }
            }
        }

        static GameObject HitObject()
        {
            Camera cam = Camera.main;
            if (cam == null) return null;
            Vector2 world = cam.ScreenToWorldPoint(mousePosition);
            return Player.Live<Collider2D>().Where(c => c.enabled && c.bounds.Contains(world))
                         .OrderBy(c => c.transform.position.z).Select(c => c.gameObject).FirstOrDefault();
        }

        static void Send(GameObject go, string message)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) Messages.Call(mb, message);
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19,
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2,
    }
}
