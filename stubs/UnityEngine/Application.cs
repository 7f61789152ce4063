// Stand-in for Unity's Application, Debug, Time, Screen and SystemInfo. Settings come from
// environment variables: GAME_DATA_PATH (persistentDataPath) and GAME_SCREEN (e.g. 1280x720).
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10, Unknown = 42 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        static LogCallback s_registered;

        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("GAME_DATA_PATH") is string p && p.Length > 0 ? Path.GetFullPath(p)
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game");
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isPlaying => true;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string version => "1.0";

        [Obsolete("Use logMessageReceived")]
        public static void RegisterLogCallback(LogCallback handler) { s_registered = handler; }
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            s_registered?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        public static void OpenURL(string url) => Console.WriteLine("[Application] OpenURL " + url);
        [Obsolete] public static void ExternalCall(string functionName, params object[] args) =>
            Console.WriteLine("[Application] ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
        public static void Quit() { Console.WriteLine("[Application] Quit"); Player.QuitRequested = true; }
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        public static void Log(object message) => Write(message, LogType.Log);
        public static void Log(object message, Object context) => Write(message, LogType.Log);
        public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogErrorFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Error);
        public static void LogException(Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            lock (Player.Errors) Player.Errors.Add(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }
        public static void Break() => Console.WriteLine("[Debug] Break");
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }
        public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            if (type == LogType.Error || type == LogType.Assert) lock (Player.Errors) Player.Errors.Add(text);
            Application.Log(text, "", type);
        }
    }

    /// <summary>Simulated time: advanced by the player loop one fixed step a frame.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime => Player.Step * timeScale;
        public static float unscaledDeltaTime => Player.Step;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = Player.Step;
        public static float fixedTime => time;
        public static float timeSinceLevelLoad => time;
        public static float realtimeSinceStartup => time;
        public static float unscaledTime => time;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { time += dt * timeScale; frameCount++; }
        internal static void Reset() { time = 0; frameCount = 0; timeScale = 1f; }
    }

    public class Resolution { public int width, height, refreshRate; }

    public static class Screen
    {
        static int s_width, s_height;
        static void Init()
        {
            if (s_width > 0) return;
            string[] wh = (Environment.GetEnvironmentVariable("GAME_SCREEN") ?? "1280x720").Split('x');
            s_width = wh.Length == 2 && int.TryParse(wh[0], out int w) ? w : 1280;
            s_height = wh.Length == 2 && int.TryParse(wh[1], out int h) ? h : 720;
        }
        public static int width { get { Init(); return s_width; } }
        public static int height { get { Init(); return s_height; } }
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool full) { s_width = w; s_height = h; fullScreen = full; }
    }

    public static class SystemInfo
    {
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
    }
}
