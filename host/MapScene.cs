// The Map scene's objects and the prefabs it loads.
using UnityEngine;

namespace Host
{
    public static class MapScene
    {
        public static void Register()
        {
            Engine.SceneBuilders["Map"] = Map;
        }

        private static void Map()
        {
            Build.Camera();
            Build.Root<Scorched.UI.QuickNote>("QuickNote");
        }
    }
}
