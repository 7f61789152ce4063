// Stand-in for Unity's immediate-mode GUI, which is the stand-in's renderer: each call records what
// it draws (kind, rect after GUI.matrix, text, texture name) as "the screen" of the frame, and
// GUI.Button / GUI.Toggle answer true when a fed click falls inside their rect.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public ImagePosition imagePosition;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public RectOffset padding = new RectOffset();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            font = other.font; fontSize = other.fontSize; alignment = other.alignment;
            wordWrap = other.wordWrap; imagePosition = other.imagePosition;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            padding = other.padding;
        }
        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };

        /// <summary>Text size from a fixed advance of 0.55 em a character and 1.2 em a line.</summary>
        public float lineHeight => Size * 1.2f;
        int Size => fontSize > 0 ? fontSize : 14;
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            float w = 0;
            foreach (string l in lines) w = Mathf.Max(w, l.Length * Size * 0.55f);
            if (content?.image != null) w += content.image.width;
            return new Vector2(w + padding.horizontal, lines.Length * lineHeight + padding.vertical);
        }
        public float CalcHeight(GUIContent content, float width)
        {
            int lines = 0;
            float perLine = Mathf.Max(1f, (width - padding.horizontal) / (Size * 0.55f));
            foreach (string l in (content?.text ?? "").Split('\n')) lines += wordWrap ? Mathf.Max(1, Mathf.CeilToInt(l.Length / perLine)) : 1;
            return lines * lineHeight + padding.vertical;
        }
    }

    public class GUISkin : Object
    {
    }

    public static class GUI
    {
        internal static readonly List<ScreenItem> s_drawn = new List<ScreenItem>();
        static List<ScreenItem> s_frame = new List<ScreenItem>();
        static readonly Stack<Vector2> s_scroll = new Stack<Vector2>();
        static Vector2? s_click;
        static bool s_clickDown;

        public static Color color = Color.white;
        public static int depth;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        internal static void BeginFrame()
        {
            s_frame = new List<ScreenItem>();
            s_scroll.Clear();
            BeginScript();
        }
        /// <summary>Each script's OnGUI starts from the default state, as in the engine: a tint set by one doesn't carry into the next.</summary>
        internal static void BeginScript()
        {
            matrix = Matrix4x4.identity; color = Color.white; depth = 0; enabled = true;
        }
        internal static void EndFrame()
        {
            s_drawn.Clear(); s_drawn.AddRange(s_frame);
            s_click = null;
        }
        internal static void Feed(Vector2 guiPoint, bool down) { s_click = guiPoint; s_clickDown = down; }

        static Rect ToScreen(Rect r)
        {
            Vector2 off = s_scroll.Count > 0 ? s_scroll.Peek() : Vector2.zero;
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x + off.x, r.y + off.y, 0));
            Vector3 b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + off.x, r.yMax + off.y, 0));
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }
        static Rect Record(string kind, Rect r, string text, Texture tex)
        {
            Rect s = ToScreen(r);
            if (color.a > 0.01f) s_frame.Add(new ScreenItem { Kind = kind, Rect = s, Text = text, Texture = tex != null ? tex.name : null });
            return s;
        }
        static bool Clicked(Rect screenRect) => enabled && s_click.HasValue && !s_clickDown && screenRect.Contains(s_click.Value);

        public static void Label(Rect r, string text) => Record("label", r, text, null);
        /// <summary>
        /// The style is ignored here, whereas Unity draws with it, so padding, alignment, font and
        /// colours never change what is recorded.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style) => Record("label", r, text, null);
        public static void Label(Rect r, GUIContent content, GUIStyle style) => Record("label", r, content?.text, content?.image);
        public static void Label(Rect r, Texture image, GUIStyle style) => Record("label", r, null, image);
        public static void Box(Rect r, string text) => Record("box", r, text, null);
        public static void Box(Rect r, string text, GUIStyle style) => Record("box", r, text, null);
        /// <summary>
        /// Here a release inside the rect is enough, wherever the press began. Unity's button fires
        /// only when both the press and the release land on it.
        /// </summary>
        public static bool Button(Rect r, string text) => Clicked(Record("button", r, text, null));
        public static bool Button(Rect r, string text, GUIStyle style) => Clicked(Record("button", r, text, null));
        public static bool Button(Rect r, GUIContent content, GUIStyle style) => Clicked(Record("button", r, content?.text, content?.image));
        public static bool Button(Rect r, Texture image, GUIStyle style) => Clicked(Record("button", r, null, image));
        public static bool Toggle(Rect r, bool value, GUIContent content, GUIStyle style) => Clicked(Record("toggle", r, content?.text, content?.image)) ? !value : value;
        public static void DrawTexture(Rect r, Texture image) => Record("texture", r, null, image);
        public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode, bool alphaBlend = true, float imageAspect = 0) => Record("texture", r, null, image);
        /// <summary>
        /// Unlike Unity, nothing is clipped to position and no scrollbars or input move the view.
        /// The returned scroll position is always the one passed in; only the offset applied to
        /// later rects changes.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            Vector2 off = s_scroll.Count > 0 ? s_scroll.Peek() : Vector2.zero;
            s_scroll.Push(new Vector2(off.x + position.x - scrollPosition.x, off.y + position.y - scrollPosition.y));
            return scrollPosition;
        }
        public static void EndScrollView() { if (s_scroll.Count > 0) s_scroll.Pop(); }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivot) =>
            GUI.matrix = Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.Euler(0, 0, angle)) * Matrix4x4.Translate(-(Vector3)pivot) * GUI.matrix;
    }
}
