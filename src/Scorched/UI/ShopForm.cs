/*
 * Runs the in-app store panel with Unity IAP. On Awake it reads the ShopInfo resource, fills the
 * coin buttons and the buy-game button with amounts, prices and product ids, registers those
 * products and starts store initialization, which later calls OnInitialized to store the
 * controller. A click sends the selected button's product id to the store. The store then calls
 * ProcessPurchase, which matches the id against the game button and each coin button, grants the
 * coins or the full game, saves and slides the form out. The form can also open as a coin shop or
 * as a game-purchase reminder, and can start an ad scene.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Scenes;
using Scorched.Scenes.Ads;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class ShopForm : Form, IStoreListener
    {
        public GameObject CoinShop;
        public GameObject GameShop;
        public CoinShopButton[] CoinShopButtons;
        public GameShopButton BuyGameButton;
        public Text Reason;
        /// <summary>
        /// These are static, so the store connection set in OnInitialized is shared by every
        /// ShopForm.
        /// </summary>
        private static IStoreController StoreController;
        private static IExtensionProvider StoreExtensionProvider;

        private void Awake()
        {
            ReadPrices();
        }

        public void Nagging(System.Action finished)
        {
            // No reminder is shown once the game is bought, or while the player's rank is below
            // the configured nagging rank; finished still runs so the caller can continue.
            if (LocalData.Instance.GamePurchased || (int)Session.Instance.ActiveMission.Player.Rank < (int)Defaults.Get<Rank>("Defaults.NaggingRank"))
            {
                finished();
                return;
            }

            if (Session.Instance.IsShopFormNaggingTime)
            {
                ShowGameShop(finished);
            }
            else
            {
                finished();
            }
        }

        public void ShowCoinShop()
        {
            Events.ReportEvent("EarnMoney", "ShowCoinShop");
            CoinShop.SetActive(true);
            GameShop.SetActive(false);
            CallIn();
        }

        public void ShowGameShop(System.Action finished)
        {
            Events.ReportEvent("EarnMoney", "ShowGameShop");
            CoinShop.SetActive(false);
            GameShop.SetActive(true);
            Reason.text = LangManager.GetText("Shop.Reason");
            // finished is handed to CallIn, so it runs when the form slides out again.
            CallIn(finished);
        }

        public void OnPurchaseCoins()
        {
            AudioController.Instance.PlaySound(Sound.click);
            // The product id is read from the UI object the event system has selected, which is
            // the clicked button.
            var button = EventSystem.current.currentSelectedGameObject.GetComponent<CoinShopButton>();
            BuyProduct(button.ShopId);
        }

        private void PurchaseCoins(CoinShopButton button)
        {
            AudioController.Instance.PlaySound(Sound.coin_added);
            Events.ReportEvent("EarnMoney", "PurchaseCoins");
            // The coin amount comes from the button's label text as ReadPrices filled it; for
            // example, "500" adds 500 to the stash.
            Session.Instance.ActiveMission.Player.Stash += float.Parse(button.Amount.text);
            Session.Instance.ActiveMission.Save(null, true);
            LocalData.Instance.SpentMoney++;
            LocalData.Instance.Save(null, true);
            SceneController.Base.RefreshScene();
            CallOut();
        }

        public void OnPurchaseGame()
        {
            AudioController.Instance.PlaySound(Sound.click);
            GameShopButton button = EventSystem.current.currentSelectedGameObject.GetComponent<GameShopButton>();
            BuyProduct(button.ShopId);
        }

        private void PurchaseGame()
        {
            Events.ReportEvent("EarnMoney", "PurchaseGame");
            QuickNote.Instance.ShowNote("Shop.ThankYou");
            LocalData.Instance.SpentMoney++;
            LocalData.Instance.GamePurchased = true;
            LocalData.Instance.Save(null, true);
            CallOut();
        }

        public void OnWatchingAds()
        {
            // Ads need an open Uplink connection; without one, an error note is shown and nothing
            // loads.
            if (Wellaren.Uplink.Uplink.Instance.Status != Wellaren.Uplink.Status.Opened)
            {
                QuickNote.Instance.ShowError("Error.NoNetwork");
                return;
            }
            Events.ReportEvent("EarnMoney", "WatchAds");
            // The current scene is captured before loading, so the ad scene can be set up with it
            // as its caller.
            var caller = SceneController.Base.GetActiveScene();
            AudioController.Instance.PlaySound(Sound.click);
            SceneController.Base.LoadScene(Scene.Ads, () =>
            {
                SceneController.Instance<AdsSceneController>().SetUpScene(true, caller);
            });
        }

        private bool IsPurchasingInitialized
        {
            get { return StoreController != null && StoreExtensionProvider != null; }
        }

        private void ReadPrices()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            var textAsset = Resources.Load<TextAsset>("ShopInfo");
            // The expected shape is a top-level Currency, GamePrice and ShopID, plus a CoinShop
            // array whose entries each have OldAmount, Amount, Price and ShopID.
            var json = JObject.Parse(textAsset.text);

            var currency = json["Currency"].ToString();

            var count = 0;
            foreach (var item in json["CoinShop"])
            {
                // When the old amount differs from the new one, it is shown struck through beside
                // the new amount; otherwise its label is emptied.
                if (item["OldAmount"].ToString() != item["Amount"].ToString())
                {
                    CoinShopButtons[count].OldAmount.text = CyviLin.Util.StringUtil.StrikeThrough(item["OldAmount"].ToString());
                }
                else
                {
                    CoinShopButtons[count].OldAmount.text = string.Empty;
                }

                // The n-th CoinShop entry fills CoinShopButtons[n], so there must be a button for
                // each entry.
                CoinShopButtons[count].Amount.text = item["Amount"].ToString();
                CoinShopButtons[count].Price.text = currency + item["Price"].ToString();
                CoinShopButtons[count].ShopId = item["ShopID"].ToString();
                count++;
                // Coin packs are registered as consumable, so they can be bought repeatedly; the
                // full game is registered as non-consumable.
                builder.AddProduct(item["ShopID"].ToString(), ProductType.Consumable);
            }

            BuyGameButton.Price.text = currency + json["GamePrice"].ToString();
            BuyGameButton.ShopId = json["ShopID"].ToString();
            builder.AddProduct(json["ShopID"].ToString(), ProductType.NonConsumable);

            // Initialization is asynchronous; until OnInitialized runs, BuyProduct and
            // RestorePurchases return without doing anything.
            UnityPurchasing.Initialize(this, builder);
        }

        private void BuyProduct(string productId)
        {
            // A click made before the store is ready is ignored without any message.
            if (!IsPurchasingInitialized) { return; }

            Product product = StoreController.products.WithID(productId);

            // A missing or unavailable product is only logged.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.LogError("Buying product failed. Not purchasing product, either is not found or is not available for purchase: " + productId);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("Purchasing Initialized");
            StoreController = controller;
            StoreExtensionProvider = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("Purchasing InitializationFailure, Reason:" + error);
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.LogError(string.Format("Purchasing Failed. Product: '{0}', Reason: {1}", product.definition.storeSpecificId, failureReason));
        }

        /// <summary>
        /// Called by Unity IAP for each purchase it completes or restores; returning Complete tells
        /// the store the item was granted.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            if (String.Equals(args.purchasedProduct.definition.id, BuyGameButton.ShopId, StringComparison.Ordinal))
            {
                PurchaseGame();
                return PurchaseProcessingResult.Complete;
            }

            foreach (var button in CoinShopButtons)
            {
                if (String.Equals(args.purchasedProduct.definition.id, button.ShopId, StringComparison.Ordinal))
                {
                    PurchaseCoins(button);
                    return PurchaseProcessingResult.Complete;
                }
            }

            Debug.Log(string.Format("Purchaseing Failed. Unrecognized product: '{0}'",
                args.purchasedProduct.definition.id));
            // An unmatched id returns Pending, which leaves the transaction unconfirmed in the
            // store instead of completing it.
            return PurchaseProcessingResult.Pending;
        }

        public void RestorePurchases()
        {
            AudioController.Instance.PlaySound(Sound.click);
            if (!IsPurchasingInitialized) { return; }

            // Restoring is only done on iOS and macOS, through the Apple extension; restored items
            // arrive again through ProcessPurchase.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("RestorePurchases started ...");

                var apple = StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) =>
                {
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            else
            {
                Debug.Log("RestorePurchases failed. Not supported on this platform. Current = " + Application.platform);
            }
        }
    }
}
