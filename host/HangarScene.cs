// The Hangar scene's objects and the prefabs it loads.
using System;
using System.Linq;
using Scorched.Core.Player;
using Scorched.Scenes.Hangar;
using Scorched.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class HangarScene
    {
        public static void Register()
        {
            Engine.SceneBuilders["Hangar"] = Hangar;
            // The card is 160 square; its collider, 100 high and raised 30, covers y -20 to 80,
            // while the progress panel's 30 high collider at y -60 covers -75 to -45, so the two
            // tags never overlap.
            Build.Prefab<FeatureCard>("Prefabs/Hangar/FeatureCard", c =>
            {
                ((RectTransform)c.transform).sizeDelta = new Vector2(160, 160);
                Collider(c, new Vector2(160, 100), "FeatureCard").offset = new Vector2(0, 30);
                c.Icon.gameObject.AddComponent<Shadow>();
                // Five stars, Star1 to Star5, are built under the grade object and become its
                // Stars.
                c.Grade.Stars = Enumerable.Range(1, 5).Select(i => Build.Child<GradeStar>(c.Grade.gameObject, "Star" + i)).ToArray();
                // Each star gets a Button on its own object that calls that star's OnClick.
                foreach (GradeStar star in c.Grade.Stars) Listen(star, star.OnClick);
                c.ProgressPanel.transform.localPosition = new Vector3(0, -60, 0);
                Collider(c.ProgressPanel.transform, new Vector2(160, 30), "Filling");
                // A click on the filling panel calls the card's OnClickFilling, not a panel
                // method.
                Listen(c.ProgressPanel.transform, c.OnClickFilling);
                Listen(c, c.OnClickHelp, "Help");
            });
            // The carousel card is hit through a 300 by 200 collider tagged "Unit".
            Build.Prefab<CarouselCard>("Prefabs/Hangar/CarouselCard", c => Collider(c, new Vector2(300, 200), "Unit"));
            Build.Prefab<RankPanel>("Prefabs/Hangar/RankPanel");
            Build.Extra(typeof(CarouselCard), go => go.AddComponent<Image>());
            Build.Extra(typeof(GradeStar), go => go.AddComponent<Image>());
            // The score board foil gets a canvas group, an image and a box collider when it is
            // built.
            Build.Extra(typeof(ScoreBoardFoil), go => { go.AddComponent<CanvasGroup>(); go.AddComponent<Image>(); go.AddComponent<BoxCollider2D>(); });
        }

        /// <summary>A box collider with the tag the scene's raycasts look for.</summary>
        private static BoxCollider2D Collider(Component part, Vector2 size, string tag)
        {
            // The tag goes on the part's object, where the raycast finds the collider.
            part.gameObject.tag = tag;
            BoxCollider2D collider = part.gameObject.AddComponent<BoxCollider2D>();
            collider.size = size;
            // The collider is returned so callers can move it, as the feature card does with its
            // offset.
            return collider;
        }

        /// <summary>A button on the part (its own or a new child) that calls the handler.</summary>
        internal static void Listen(Component part, UnityAction handler, string child = null)
        {
            // With no child name, the part's own Button is reused or added; with one, a new child
            // button is built on every call, and each call adds another listener.
            Button button = child == null ? part.gameObject.GetComponent<Button>() ?? part.gameObject.AddComponent<Button>() : Build.Part<Button>(part, child);
            button.onClick.AddListener(handler);
        }

        /// <summary>The shop's coin buttons under its coin shop, its buy-the-game button under its
        /// game shop and its watch-ad button, each joined to its handler.</summary>
        internal static void JoinShop(ShopForm shop)
        {
            // Three coin buttons, Coins1 to Coins3, are built under the coin shop, replacing the
            // shop's CoinShopButtons array.
            shop.CoinShopButtons = Enumerable.Range(1, 3).Select(i => Build.Part<CoinShopButton>(shop.CoinShop.transform, "Coins" + i)).ToArray();
            // All three call the same OnPurchaseCoins handler.
            foreach (CoinShopButton coins in shop.CoinShopButtons) Listen(coins, shop.OnPurchaseCoins);
            // The buy-the-game button is moved under the game shop, keeping its local layout.
            shop.BuyGameButton.transform.SetParent(shop.GameShop.transform, false);
            Listen(shop.BuyGameButton, shop.OnPurchaseGame);
            Listen(shop, shop.OnWatchingAds, "WatchAds");
        }

        private static void Hangar()
        {
            Build.Camera();
            Build.Root<QuickNote>("QuickNote");
            Build.Root<HangarSceneController>("HangarSceneController", c =>
            {
                // Red rises with x and green with y over 0 to 255, with blue fixed at 0.5; pixel
                // (255, 0), for example, is (1, 0, 0.5).
                c.ColorPickerForm.PickerImageTexture = new Texture2D(256, 256);
                for (int x = 0; x < 256; x++)
                    for (int y = 0; y < 256; y++) c.ColorPickerForm.PickerImageTexture.SetPixel(x, y, new Color(x / 255f, y / 255f, 0.5f));
                RectTransform picker = (RectTransform)c.ColorPickerForm.PickerImage.transform;
                picker.sizeDelta = new Vector2(256, 256);
                // With the pivot at the bottom-left corner, the 256 square image extends up and
                // right from its position, as the texture's pixels run from (0, 0).
                picker.pivot = Vector2.zero;
                // The colour picker form is hit through a 600 by 600 collider tagged "Form".
                Collider(c.ColorPickerForm, new Vector2(600, 600), "Form");
                JoinShop(c.ShopForm);
                c.Features.transform.localPosition = new Vector3(0, -240, 0);
                // The help foil and the score board foil are hidden before the root is activated,
                // so the hangar opens without them.
                c.HelpFoil.gameObject.SetActive(false);
                c.ScoreBoardFoil.gameObject.SetActive(false);
                Listen(c.HelpFoil, c.HelpFoil.OnHelpClick);
                Listen(c.ScoreBoardFoil, c.ScoreBoardFoil.Hide);
                Build.Child<Text>(c.FightButton.gameObject, "Text");
                Listen(c.FightButton, c.OnGoFight);
                Listen(c.MapButton, c.OnShowMap);
                Listen(c.ScoreBoardButton, c.OnScoreBoard);
                Listen(c, c.OnPlayerStat, "PlayerStat");
                Listen(c.Stash, c.OnStash);
                // The edited text is ignored; OnEndEditUnitName takes no argument.
                c.UnitName.onEndEdit.AddListener(_ => c.OnEndEditUnitName());
                c.QuickService.FullService.image = c.QuickService.FullService.gameObject.AddComponent<Image>();
                Listen(c.QuickService.LoadWeapon, c.QuickService.OnWeaponLoad);
                Listen(c.QuickService.FullService, c.QuickService.OnFullService);
                Listen(c.BuyForm, c.BuyForm.OnBuyClick, "Buy");
                Listen(c.ConfirmForm, c.ConfirmForm.OnClickButtonA, "ButtonA");
                Listen(c.ConfirmForm, c.ConfirmForm.OnClickButtonB, "ButtonB");
                Listen(c.ScoreBoardForm, c.ScoreBoardForm.OnClaim, "Claim");
                PlayerForm p = c.PlayerForm;
                // Each tab calls OnTabClick with its own number: 1 for info, 2 for stats, 3 for
                // settings.
                Listen(p.TabInfo.transform, () => p.OnTabClick(1));
                Listen(p.TabStat.transform, () => p.OnTabClick(2));
                Listen(p.TabSettings.transform, () => p.OnTabClick(3));
                Listen(p, p.OnResetPlayer, "Reset");
                // The toggle's new value is ignored; the handler takes no argument.
                p.Multiplayer.onValueChanged.AddListener(_ => p.OnMultiplayerEnabledClick());
                // One BadgeCtrl per Badge value is built under the info panel, named after that
                // value, with its Badge set after Build.Part has wired it.
                foreach (Badge badge in Enum.GetValues(typeof(Badge))) Build.Part<BadgeCtrl>(p.InfoPanel.transform, badge.ToString()).Badge = badge;
            });
        }
    }
}
