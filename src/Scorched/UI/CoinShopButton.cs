/*
 * Holds an id string and references to a shop entry's old amount, amount and price labels, with no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class CoinShopButton : MonoBehaviour
    {
        public string ShopId
        {
            get;
            set;
        }

        public Text OldAmount;
        public Text Amount;
        public Text Price;
    }
}
