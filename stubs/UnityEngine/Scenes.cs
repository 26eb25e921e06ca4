// Stand-in for the game engine's scene management (UnityEngine.SceneManagement): scene files are not
// written; loading a scene by name destroys the current scene's objects and makes a root object holding
// the MonoBehaviour class of that name.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int m_handle;
        internal string m_name;

        public string name => m_name;
        public int handle => m_handle;
        public bool isLoaded => m_handle != 0;
        public bool IsValid() => m_handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return Objects.All.Where(go => !go.m_destroyed && go.transform.parent == null && go.m_scene == self).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => m_handle;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static class SceneManager
    {
        private static int s_lastHandle;
        internal static Scene s_active = NewScene("");
        internal static readonly Scene DontDestroyOnLoadScene = NewScene("DontDestroyOnLoad");

        internal static Scene NewScene(string name) => new Scene { m_handle = ++s_lastHandle, m_name = name };

        public static Scene GetActiveScene() => s_active;

        /// <summary>Loads the scene at the end of the current frame (at once when called between frames).</summary>
        public static void LoadScene(string sceneName) => EngineHost.LoadScene(sceneName);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineHost.LoadScene(sceneName);
    }
}
