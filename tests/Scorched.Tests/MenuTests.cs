using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Scorched.Tests
{
    [Collection("Engine")]
    public class MenuTests
    {
        [Fact]
        public void ShopPurchasesAreDeclinedUnpaidAndOnlyATestsApprovalPays()
        {
            using (HangarTests.Hangar())
            {
                HangarTests.BuyFront();
                var shop = TitleTests.Live<ShopForm>();
                var info = JObject.Parse(File.ReadAllText(Path.Combine(Engine.ResourcesPath, "ShopInfo.json")));
                float stash = Session.Instance.ActiveMission.Player.Stash;

                Game.Run("call HangarSceneController.OnStash");
                Game.Run("wait 1");
                Assert.True(shop.CoinShop.activeSelf);
                Assert.Equal(info["CoinShop"].Select(p => (string)p["Amount"]), shop.CoinShopButtons.Select(b => b.Amount.text));
                Engine.Errors.Clear();
                Game.Run("press Coins2");
                shop.ShowGameShop(null);
                Game.Run("wait 1");
                Game.Run("press BuyGameButton");
                Assert.Equal(2, Engine.Errors.Count(e => e.Contains("Purchasing Failed")));
                Assert.Equal(stash, Session.Instance.ActiveMission.Player.Stash);
                Assert.False(LocalData.Instance.GamePurchased);

                UnityPurchasing.ApproveForTest((string)info["CoinShop"][1]["ShopID"]);
                UnityPurchasing.ApproveForTest((string)info["ShopID"]);
                Assert.Equal(stash + (float)info["CoinShop"][1]["Amount"], Session.Instance.ActiveMission.Player.Stash);
                LocalData.Update();
                Assert.True(LocalData.Instance.GamePurchased);
            }
        }
    }
}
