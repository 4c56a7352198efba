// Stand-in for the engine's UnityEngine.SceneManagement: a load takes effect at the end of the frame,
// destroys what DontDestroyOnLoad did not keep, and raises sceneLoaded so that the host builds the scene.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; }
        public Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        internal static string _activeScene = "";
        static string _pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(_activeScene);
        public static void LoadScene(string sceneName) => _pending = sceneName;

        internal static void EndFrame()
        {
            if (_pending == null) return;
            string name = _pending;
            _pending = null;
            Engine.DestroySceneObjects();
            _activeScene = name;
            sceneLoaded?.Invoke(new Scene(name), LoadSceneMode.Single);
        }

        internal static void Reset() { _pending = null; _activeScene = ""; }
    }
}
