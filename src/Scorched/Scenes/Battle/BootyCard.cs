/*
 * Shows one prize on the booty wheel: SetUp picks an icon layout by the number of icons in a prize
 * entry, fills it with matching sprites and copies the entry's label. Positions go through X and
 * SetX, which keep a horizontal slip offset apart from the card's nominal position, so BootyWheel
 * can move cards without the offset building up.
 */
using Newtonsoft.Json.Linq;
using CyviLin.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle
{
    public class BootyCard : MonoBehaviour
    {
        public Transform Panel;
        public Image Icon;
        public Text Value;

        public IconManager[] IconLayouts;
        public Sprite Coin10000, Coin5000, Coin1000, Coin500, Coin100, Coin50, Coin25, Armour, Fuel, Parachute, Ammo, Star, NoAds, Unit, NoWin;

        /// <summary>
        /// Nominal position without slip. Example: SetX(-100, 20) places the transform at -80 while
        /// X still reads -100.
        /// </summary>
        public float X
        {
            get { return transform.localPosition.x - Slip; }
            private set
            {
                Vector3 pos = transform.localPosition;
                pos.x = value + Slip;
                transform.localPosition = pos;
            }
        }

        /// <summary>
        /// Sets x and y together; the getter reads x only and z is left alone.
        /// </summary>
        public float Scale
        {
            get { return transform.localScale.x; }
            set
            {
                Vector3 s = transform.localScale;
                s.x = s.y = value;
                transform.localScale = s;
            }
        }

        public float ActualWidth { get { return ((RectTransform)transform).rect.width; } }

        public float Slip { get; private set; }

        /// <summary>
        /// Mirrors the panel on each axis with just under even odds, since only 49 of the 100 drawn
        /// values pass.
        /// </summary>
        void Start()
        {
            Vector3 f = Panel.localScale;
            if (Random.Range(0, 100) > 50)
                f.x = f.x * -1;
            if (Random.Range(0, 100) > 50)
                f.y = f.y * -1;
            Panel.localScale = f;
        }

        /// <summary>
        /// Slip is stored first because the X setter adds the current Slip.
        /// </summary>
        public void SetX(float x, float slip)
        {
            Slip = slip;
            X = x;
        }

        /// <summary>
        /// Deactivates every layout, then uses the one at index icon count minus one, e.g. two
        /// icons use IconLayouts[1]; an entry needs between one and IconLayouts.Length icons or the
        /// index is out of range.
        /// </summary>
        public void SetUp(JObject prize)
        {
            foreach (IconManager im in IconLayouts)
                im.SetActive(false);

            JArray array = prize["Icon"].ToObject<JArray>();
            IconManager cur = IconLayouts[array.Count - 1];
            cur.ResetIndex();
            foreach (JToken bi in array)
            {
                // A name with no case adds no sprite, though the layout is still activated.
                switch (bi.ToString())
                {
                    case "Coin10000": cur.SetIcon(Coin10000); break;
                    case "Coin5000": cur.SetIcon(Coin5000); break;
                    case "Coin1000": cur.SetIcon(Coin1000); break;
                    case "Coin500": cur.SetIcon(Coin500); break;
                    case "Coin100": cur.SetIcon(Coin100); break;
                    case "Coin50": cur.SetIcon(Coin50); break;
                    case "Coin25": cur.SetIcon(Coin25); break;
                    case "Armour": cur.SetIcon(Armour); break;
                    case "Fuel": cur.SetIcon(Fuel); break;
                    case "Parachute": cur.SetIcon(Parachute); break;
                    case "Ammo": cur.SetIcon(Ammo); break;
                    case "Star": cur.SetIcon(Star); break;
                    case "NoAds": cur.SetIcon(NoAds); break;
                    case "Unit": cur.SetIcon(Unit); break;
                    case "NoWin": cur.SetIcon(NoWin); break;
                }
                cur.SetActive(true);
            }

            Value.text = prize["Label"].ToString();
        }
    }
}
