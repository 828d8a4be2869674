// The Ads scene's objects and the prefabs it loads.
using UnityEngine;

namespace Host
{
    public static class AdsScene
    {
        public static void Register()
        {
            Engine.SceneBuilders["Ads"] = Ads;
        }

        private static void Ads()
        {
            Build.Camera();
            Build.Root<Scorched.UI.QuickNote>("QuickNote");
        }
    }
}
