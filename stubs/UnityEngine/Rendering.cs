// Stand-in for Unity's rendering, audio and camera components: plain objects that hold what is set
// on them. Nothing is drawn; the camera maps screen and world points for an orthographic view.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A MeshRenderer, or a SpriteRenderer without a sprite, has zero-size bounds at the
    /// transform's position. Unity's bounds cover the mesh or sprite.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material material { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 s = transform.lossyScale;
                // The box is centred on the transform whatever the sprite's pivot and rotation,
                // unlike Unity, which follows both.
                return new Bounds(transform.position, new Vector3(sprite.rect.width / sprite.pixelsPerUnit * Mathf.Abs(s.x), sprite.rect.height / sprite.pixelsPerUnit * Mathf.Abs(s.y), 0));
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
    }

    [System.Obsolete("GUIText is gone from later engines")]
    public class GUIText : Behaviour
    {
        public int fontSize { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum FogMode { Exponential = 2, ExponentialSquared }
    public static class RenderSettings
    {
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public struct Keyframe
    {
        public float value;
    }

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
    }

    public class ParticleSystem : Component
    {
        readonly MainModule m_main = new MainModule();
        readonly SizeOverLifetimeModule m_size = new SizeOverLifetimeModule();
        public MainModule main => m_main;
        public SizeOverLifetimeModule sizeOverLifetime => m_size;

        public class MainModule
        {
            public float startSizeMultiplier { get; set; } = 1f;
        }
        public class SizeOverLifetimeModule
        {
            public MinMaxCurve size { get; set; } = new MinMaxCurve(1f, new AnimationCurve(), new AnimationCurve());
        }
        public class MinMaxCurve
        {
            public float curveMultiplier { get; set; } = 1f;
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) { curveMultiplier = multiplier; curveMin = min; curveMax = max; }
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    /// <summary>An orthographic camera: orthographicSize is half the view's height in world units.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;

        public static Camera main => Player.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        float UnitsPerPixel => orthographicSize * 2f / Screen.height;
        /// <summary>
        /// The mapping stays orthographic and ignores camera rotation even when orthographic is
        /// false; Unity projects in perspective there.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    /// <summary>
    /// Linear is the only member, with value 0, so a default rolloffMode is Linear; in Unity, 0 is
    /// Logarithmic, its default.
    /// </summary>
    public enum AudioRolloffMode { Linear }

    /// <summary>Plays nothing; it keeps what it was told and plays for the clip's length (looping forever).</summary>
    public class AudioSource : Behaviour
    {
        float m_end = -1;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isPlaying => m_end >= 0 && (loop || Time.time < m_end);
        public void Play() { m_end = Time.time + (clip != null ? clip.length : 0f); }
        public void Stop() { m_end = -1; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
