// The Hangar scene's objects and the prefabs it loads.
using Scorched.Scenes.Hangar;
using Scorched.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class HangarScene
    {
        public static void Register()
        {
            Engine.SceneBuilders["Hangar"] = Hangar;
            Build.Prefab<FeatureCard>("Prefabs/Hangar/FeatureCard");
            Build.Prefab<CarouselCard>("Prefabs/Hangar/CarouselCard");
            Build.Prefab<RankPanel>("Prefabs/Hangar/RankPanel");
            Build.Extra(typeof(CarouselCard), go => go.AddComponent<Image>());
            Build.Extra(typeof(ScoreBoardFoil), go => { go.AddComponent<CanvasGroup>(); go.AddComponent<Image>(); go.AddComponent<BoxCollider2D>(); });
        }

        private static void Hangar()
        {
            Build.Camera();
            Build.Root<QuickNote>("QuickNote");
            Build.Root<HangarSceneController>("HangarSceneController", c =>
            {
                c.ColorPickerForm.PickerImageTexture = new Texture2D(256, 256);
                c.ShopForm.CoinShopButtons = new[] { Build.Part<CoinShopButton>(c.ShopForm, "Coins1"), Build.Part<CoinShopButton>(c.ShopForm, "Coins2"), Build.Part<CoinShopButton>(c.ShopForm, "Coins3") };
            });
        }
    }
}
