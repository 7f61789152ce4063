// Stand-in for UnityEngine.SceneManagement: scenes load at the end of the frame through Player,
// which builds them from the game's scene table.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; }
        internal Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene(Player.ActiveSceneName);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Player.LoadScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Player.LoadScene(sceneName);
        /// <summary>Scenes load singly here, so there is nothing else to unload; done at once.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) { var op = new AsyncOperation(); op.Complete(); return op; }
        internal static void RaiseLoaded(string name) => sceneLoaded?.Invoke(new Scene(name), LoadSceneMode.Single);
    }
}
