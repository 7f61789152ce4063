// Stand-in for Unity's Application, Debug, Time, Screen and SystemInfo. Settings come from
// environment variables: GAME_DATA_PATH (persistentDataPath) and GAME_SCREEN (e.g. 1280x720).
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { LinuxPlayer = 13 }
    public enum SystemLanguage { English = 10 }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, AutoRotation }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        static LogCallback s_registered;

        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("GAME_DATA_PATH") is string p && p.Length > 0 ? Path.GetFullPath(p)
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// Always reports LAN reachability here, whatever the network; Unity reports the device's
        /// actual state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        [Obsolete("Use logMessageReceived")]
        public static void RegisterLogCallback(LogCallback handler) { s_registered = handler; }
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            s_registered?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        /// <summary>
        /// Unity opens the URL in the system browser; this stub only prints it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[Application] OpenURL " + url);
        [Obsolete] public static void ExternalCall(string functionName, params object[] args) =>
            Console.WriteLine("[Application] ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
        /// <summary>
        /// Unity closes the running application; this stub only prints and sets
        /// Player.QuitRequested.
        /// </summary>
        public static void Quit() { Console.WriteLine("[Application] Quit"); Player.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            lock (Player.Errors) Player.Errors.Add(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }
        public static void Break() => Console.WriteLine("[Debug] Break");

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            // Errors and assertions are also collected in Player.Errors, which Unity's Debug does
            // not do.
            if (type == LogType.Error || type == LogType.Assert) lock (Player.Errors) Player.Errors.Add(text);
            Application.Log(text, "", type);
        }
    }

    /// <summary>Simulated time: advanced by the player loop one fixed step a frame.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        /// <summary>
        /// Unity measures deltaTime from the real length of the last frame; here it is always
        /// Player.Step times timeScale, so every frame is the same length.
        /// </summary>
        public static float deltaTime => Player.Step * timeScale;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = Player.Step;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { time += dt * timeScale; frameCount++; }
        internal static void Reset() { time = 0; frameCount = 0; timeScale = 1f; }
    }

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
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
    }
}
