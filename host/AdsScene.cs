// The Ads scene's objects.
using Scorched.Scenes.Ads;
using UnityEngine;

namespace Host
{
    public static class AdsScene
    {
        public static void Register()
        {
            // Keys the Ads builder by the scene name "Ads" in Engine.SceneBuilders.
            Engine.SceneBuilders["Ads"] = Ads;
        }

        private static void Ads()
        {
            // Build.Camera also adds an EventSystem, so the scene's two roots share one camera and
            // event system.
            Build.Camera();
            Build.Root<Scorched.UI.QuickNote>("QuickNote");
            Build.Root<AdsSceneController>("AdsSceneController");
        }
    }
}
