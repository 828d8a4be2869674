// Stand-in for the Unity engine's UnityEngine.SceneManagement: LoadScene takes effect at the end
// of the frame (Engine), the active scene's name and root objects, and sceneLoaded.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get { return 0; } }
        public bool isLoaded { get { return name != null; } }
        public bool IsValid() { return name != null; }
        public GameObject[] GetRootGameObjects()
        {
            return Engine.RootObjects().Where(o => !o.keepOnLoad).ToArray();
        }
    }

    public static class SceneManager
    {
        private static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        /// <summary>
        /// The mode is ignored and sceneLoaded always reports Single, unlike Unity, which can load
        /// a scene additively.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName); }

        internal static void SetActive(string name) { active = new Scene { name = name }; }
        internal static void RaiseLoaded()
        {
            try { sceneLoaded?.Invoke(active, LoadSceneMode.Single); }
            catch (System.Exception e) { Debug.LogException(e); }
        }
        internal static void Reset() { active = default(Scene); }
    }
}
