/*
 * Holds a product's price label and its store product id; ShopForm fills both from the shop data.
 */
using CyviLin.Util;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Scenes;
using Scorched.Scenes.Ads;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class GameShopButton : MonoBehaviour
    {
        public Text Price;
        public string ShopId { get; set; }
    }
}
