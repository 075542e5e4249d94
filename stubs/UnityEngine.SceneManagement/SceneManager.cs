// Stand-in for UnityEngine.SceneManagement: the one scene the start builds, its roots; loading another
// scene by name only renames it and raises sceneLoaded.
using System;
using System.Linq;
using StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string m_name;

        public string name => m_name ?? SceneManager.activeName;
        public string path => "Assets/Scenes/" + name + ".unity";
        public int buildIndex => 0;
        public bool isLoaded => true;
        public bool IsValid() => true;
        public int rootCount => Player.Roots.Count;
        public GameObject[] GetRootGameObjects() => Player.Roots.Where(t => t != null).Select(t => t.gameObject).ToArray();
        public override bool Equals(object o) => o is Scene s && s.name == name;
        public override int GetHashCode() => name.GetHashCode();
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
    }

    public static class SceneManager
    {
        internal static string activeName = "Main";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => 1;

        /// <summary>Names the scene the start builds (stand-in only).</summary>
        public static void SetActiveSceneName(string name) => activeName = name;

        public static Scene GetActiveScene() => new Scene { m_name = activeName };
        public static Scene GetSceneAt(int index) => GetActiveScene();
        public static Scene GetSceneByName(string name) => name == activeName ? GetActiveScene() : default;
        public static bool SetActiveScene(Scene scene) => true;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            activeName = sceneName;
            sceneUnloaded?.Invoke(old);
            sceneLoaded?.Invoke(GetActiveScene(), mode);
            activeSceneChanged?.Invoke(old, GetActiveScene());
        }

        public static void LoadScene(int index) => LoadScene(activeName);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return AsyncOperation.Done();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => AsyncOperation.Done();
    }
}
