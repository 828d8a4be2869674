// The Battle scene's objects and the prefabs it loads.
using UnityEngine;

namespace Host
{
    public static class BattleScene
    {
        public static void Register()
        {
            Engine.SceneBuilders["Battle"] = Battle;
        }

        private static void Battle()
        {
            Build.Camera();
            Build.Root<Scorched.UI.QuickNote>("QuickNote");
        }
    }
}
