// Stand-in for UnityEngine.SceneManagement: the one scene the start builds, its roots; loading another
// scene by name only renames it and raises sceneLoaded.
using System;
using System.Linq;
using StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_name;

        public string name => m_name ?? SceneManager.activeName;
        public GameObject[] GetRootGameObjects() => Player.Roots.Where(t => t != null).Select(t => t.gameObject).ToArray();
        public override bool Equals(object o) => o is Scene s && s.name == name;
        public override int GetHashCode() => name.GetHashCode();
    }

    public static class SceneManager
    {
        internal static string activeName = "Main";

        public static Scene GetActiveScene() => new Scene { m_name = activeName };
    }
}
