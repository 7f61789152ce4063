// Stand-in for Unity's assets: textures, sprites, fonts, materials, audio clips and text assets,
// Resources (loaded from the Resources folder beside the game's build output), and PlayerPrefs
// (kept in a file under Application.persistentDataPath). Art is blank: a texture has a size and
// pixels but nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24, RGBA32, ARGB32, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height) { this.format = format; }
        public bool Resize(int w, int h) { width = w; height = h; m_pixels = Enumerable.Repeat(Color.white, w * h).ToArray(); return true; }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here; Unity clamps or repeats
        /// them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public Color[] GetPixels(int miplevel) => GetPixels();
        public void SetPixels(Color[] colors) { if (colors.Length == m_pixels.Length) m_pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub has nothing to upload, so the body
        /// is empty.
        /// </summary>
        public void Apply() { }

        /// <summary>Takes the size from a PNG header; the pixels stay blank (nothing is drawn here).</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity decodes PNG and JPG data into pixels; here only a PNG's width and height are
            // read, big-endian from bytes 16 and 20. The pixels stay white, and JPG or other data
            // gives false and an 8x8 texture.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') { Resize(8, 8); return false; }
            Resize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }
        static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = GetPixel(x, y);
                    foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new List<byte>();
            ihdr.AddRange(Be(width)); ihdr.AddRange(Be(height)); ihdr.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", ihdr.ToArray()); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static void Chunk(Stream s, string type, byte[] data)
        {
            s.Write(Be(data.Length));
            byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(td);
            s.Write(Be((int)Crc(td)));
        }
        static uint Crc(byte[] d)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in d) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        internal static Sprite Blank(string name) => Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), Vector2.one * 0.5f);
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        /// <summary>
        /// Only x and y are tested; Unity's Bounds also checks z, so boxes that differ only in
        /// depth still contain or overlap each other here.
        /// </summary>
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
        public bool Intersects(Bounds o) => min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y;
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_bytes = bytes; }
        public byte[] bytes => m_bytes;
        public string text => Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] s_textExt = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] s_imageExt = { ".png", ".jpg", ".jpeg", ".psd", ".tga", ".gif" };
        static readonly string[] s_audioExt = { ".wav", ".mp3", ".ogg", ".aif" };
        static readonly string[] s_fontExt = { ".ttf", ".otf", ".fontsettings" };

        /// <summary>The Resources folder: beside the build output, or as a setting (GAME_RESOURCES).</summary>
        public static string Root => Environment.GetEnvironmentVariable("GAME_RESOURCES") is string r && r.Length > 0 ? r : Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            // Unity looks assets up in the built project. Here each file named like the path plus
            // any extension is tried in sorted order, and the first of the requested type wins:
            // with logo.png and logo.txt, Load<TextAsset>("logo") gives logo.txt and
            // Load<Texture2D>("logo") gives logo.png.
            foreach (string f in Directory.GetFiles(dir, file + ".*").OrderBy(f => f))
            {
                if (Path.GetFileNameWithoutExtension(f) != file) continue;
                Object o = FromFile(f, type);
                if (o != null) return o;
            }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type type)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            if (!Directory.Exists(full)) { Object one = Load(path, type); return one != null ? new[] { one } : new Object[0]; }
            return Directory.GetFiles(full, "*", SearchOption.AllDirectories).OrderBy(f => f)
                            .Select(f => FromFile(f, type)).Where(o => o != null).ToArray();
        }

        /// <summary>
        /// Unity frees unreferenced assets over later frames; here nothing is freed and the
        /// operation comes back already complete.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        static Object FromFile(string f, Type type)
        {
            string ext = Path.GetExtension(f).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(f);
            Object o = null;
            if (s_textExt.Contains(ext)) o = new TextAsset(name, File.ReadAllBytes(f));
            else if (s_imageExt.Contains(ext))
            {
                var tex = new Texture2D(64, 64) { name = name };
                byte[] data = File.ReadAllBytes(f);
                if (data.Length > 0) tex.LoadImage(data);
                o = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f) : (Object)tex;
            }
            else if (s_audioExt.Contains(ext)) o = new AudioClip { name = name };
            else if (s_fontExt.Contains(ext)) o = new Font(name);
            else if (ext == ".mat") o = new Material(name);
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }
    }

    /// <summary>Kept as JSON in PlayerPrefs.json under Application.persistentDataPath, written at each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_values == null)
                {
                    try { s_values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null; }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                    s_values ??= new Dictionary<string, JsonElement>();
                }
                return s_values;
            }
        }
        public static void Reload() { s_values = null; }

        /// <summary>
        /// Each set writes the whole file immediately; Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
