/*
 * Spins a horizontal strip of prize cards after a booty box is opened. Spin builds a shuffled run
 * of catalogue prizes and appends one prize drawn by weighted chance, which is awarded at once.
 * Update then moves the cards right each frame, sending each card that leaves the right edge back
 * to the left with the next prize. The wheel slows over its last 15 card changes, stops with the
 * awarded card enlarged near the middle and calls the Spin callback once. InitWheel must run
 * first; Spin fades the wheel in and PullDown fades it out.
 */
using Newtonsoft.Json.Linq;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Core.Player;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scorched.Scenes.Battle
{
    public class BootyWheel : MonoBehaviour
    {
        /// <summary>
        /// Path maps a card's position across the view, 0 at the left edge to 1 at the right, to
        /// its scale; Slip maps it to an offset that is multiplied by SlipFactor.
        /// </summary>
        public AnimationCurve Path;
        public AnimationCurve Slip;
        public int VisibleCards = 12;
        /// <summary>
        /// Distance per frame, since Move applies it without scaling by frame time.
        /// </summary>
        public float Speed = 25;
        public float SlipFactor = 95;

        CanvasGroup Foil;

        List<BootyCard> cards;
        BootyCard lastCard;
        float lastCardStartX;
        List<JObject> prizes;

        AnimatonInt animFoil = new AnimatonInt();

        float viewWidth, halfWidth;
        /// <summary>
        /// remainingCard counts the card changes left before the wheel stops; cardIndex is the next
        /// index into prizes.
        /// </summary>
        int remainingCard, cardIndex;
        Action finishedAction;

        /// <summary>
        /// Creates the card list and reads the view width used to place and wrap cards, so it must
        /// run before Spin.
        /// </summary>
        public void InitWheel()
        {
            cards = new List<BootyCard>();

            Foil = GetComponent<CanvasGroup>();
            Foil.alpha = 0;

            viewWidth = ((RectTransform)transform).rect.width;
            halfWidth = viewWidth / 2f;
        }

        /// <summary>
        /// Fades out over 0.5 and only then deactivates; PutOff hides at once.
        /// </summary>
        public void PullDown()
        {
            animFoil.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.5f, () =>
            {
                gameObject.SetActive(false);
            });
        }

        public void PutOff()
        {
            Foil.alpha = 0;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The first call spawns the cards from the pool; later calls reuse them where they stopped
        /// and only relabel them.
        /// </summary>
        public void Spin(Booty booty, Action prizeShown)
        {
            cardIndex = 0;
            lastCard = null;
            Booty = booty;
            finishedAction = prizeShown;

            bool isFirstTime = cards.Count == 0;
            GeneratePrizes();

            float step = -1;
            for (int i = 0; i < VisibleCards; i++)
            {
                BootyCard new_card;
                if (isFirstTime)
                {
                    new_card = ObjectPool.Instance.Spawn<BootyCard>("BootyCard", transform);
                    new_card.transform.localPosition = Vector3.zero;
                    // Spacing makes the row span the view plus one card. Example: a 1200 view, a
                    // 120 card and 12 cards give a step of 110, so cards sit from -600 to 610.
                    if (step < 0)
                        step = (viewWidth + new_card.ActualWidth) / VisibleCards;

                    float curX = i * step;
                    new_card.SetX(curX - halfWidth, 0);
                    new_card.Scale = Path.Evaluate(curX / viewWidth);

                    cards.Add(new_card);
                }
                else
                    new_card = cards[i];

                // Cards are labelled in reverse, so card 0 gets prizes[VisibleCards - 1] and the
                // last card gets prizes[0]; cardIndex ends at VisibleCards, where the next wrapped
                // card continues.
                new_card.SetUp(prizes[VisibleCards - cardIndex++ - 1]);
            }

            gameObject.SetActive(true);
            animFoil.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, 2);
        }

        private void GeneratePrizes()
        {
            prizes = new List<JObject>();

            TextAsset asset = Resources.Load<TextAsset>("BootyPrizes");
            JObject catalogue = JObject.Parse(asset.text);
            JArray array = catalogue["Prizes"].ToObject<JArray>();

            remainingCard = Rnd.Range(35, 50);
            // Whole catalogue rounds are added while they fit, then random single entries.
            // Example: 10 entries and 37 cards give three full rounds and 7 random picks.
            while (prizes.Count < remainingCard)
            {
                if (remainingCard - prizes.Count >= array.Count)
                {
                    foreach (JObject item in array)
                        prizes.Add(item);
                }
                else
                    prizes.Add(array[Rnd.Range(0, array.Count)].ToObject<JObject>());
            }

            // Five random pair swaps per card; a swap may pick the same index twice.
            for (int i = 0; i < remainingCard * 5; i++)
            {
                int p = Rnd.Range(0, prizes.Count), q = Rnd.Range(0, prizes.Count);

                JObject swap = prizes[p];
                prizes[p] = prizes[q];
                prizes[q] = swap;
            }

            // stopStep is drawn up to the sum of chances, and each positive chance is subtracted
            // until it reaches zero. Example: chances 50, 30 and 20 with a draw of 65 leave 15,
            // then -15, choosing the second entry. The first catalogue prize of that Type is
            // appended and awarded; if none matches, nothing is appended.
            JArray finalPrizes = Defaults.GetArray("Booty.WheelPrizes");
            float finalChance = 0;
            foreach (JObject item in finalPrizes)
                finalChance += item.GetValue("Chance").Value<float>();

            float stopStep = Rnd.Range(0, finalChance);
            foreach (JObject item in finalPrizes)
            {
                float chance = item.GetValue("Chance").Value<float>();
                if (chance <= 0)
                    continue;

                stopStep -= chance;
                if (stopStep <= 0)
                {
                    foreach (JObject prize in array)
                    {
                        if (prize["Type"].ToString() == item["Type"].ToString())
                        {
                            prizes.Add(prize);
                            Unwrap(prize);
                            break;
                        }
                    }
                    break;
                }
            }

            // The final prize sits at index N, the count before this step, and wrapped cards read
            // from VisibleCards on. It therefore enters when remainingCard falls to VisibleCards/2
            // and stops that many changes later, about half way across; with 12 cards and N = 40,
            // this leaves 35.
            remainingCard -= (VisibleCards / 2 - 1);
        }

        private void Move()
        {
            float speed = GetWheelSpeed();

            for (int i = 0; i < cards.Count; i++)
            {
                float curX = cards[i].X + speed;

                // A card wraps only once it is fully past the right edge.
                float edgeX = halfWidth + (cards[i].ActualWidth / 2f);
                if (curX > edgeX)
                {
                    // The overshoot carries over to the left. Example: halfWidth 600 and width 120
                    // give an edge of 660, so 670 becomes -650.
                    float reX = curX - edgeX;
                    curX = reX - edgeX;

                    cards[i].transform.SetAsFirstSibling();

                    AudioController.Instance.PlaySound(Sound.click, 0f);

                    remainingCard--;
                    cards[i].SetUp(prizes[cardIndex++]);
                    if (cardIndex >= prizes.Count)
                        cardIndex = 0;

                    // Cards wrap in descending list order, so with one change left the card
                    // VisibleCards/2 - 1 places ahead, wrapping around, holds the final prize; it
                    // is marked and its position recorded.
                    if (lastCard == null && remainingCard == 1)
                    {
                        int index = i + (VisibleCards / 2 - 1);
                        if (index >= VisibleCards)
                            index = index - VisibleCards;

                        lastCard = cards[index];
                        lastCardStartX = lastCard.transform.localPosition.x;
                    }
                }

                // The marked card grows with half its relative distance from the marking point,
                // e.g. a start of -300 and a current 0 give 1.5 times the path scale.
                float buster = 1;
                if (cards[i] == lastCard)
                    buster += Mathf.Abs((lastCard.transform.localPosition.x - lastCardStartX) / lastCardStartX * 0.5f);

                cards[i].Scale = Path.Evaluate((curX + halfWidth) / viewWidth) * buster;
                cards[i].SetX(curX, Slip.Evaluate((curX + halfWidth) / viewWidth) * SlipFactor);

                // A slipped card is drawn just above the next card in the list; the marked card
                // keeps its place.
                if (cards[i].Slip > 0 && cards[i] != lastCard)
                {
                    int indexAfter = i == cards.Count - 1 ? 0 : (i + 1);
                    cards[i].transform.SetSiblingIndex(cards[indexAfter].transform.GetSiblingIndex() + 1);
                }
            }
        }

        /// <summary>
        /// Full speed above 15 changes, then a linear slowdown: 7 left give 8/15 of Speed and 1
        /// left gives 2/15.
        /// </summary>
        private float GetWheelSpeed()
        {
            if (remainingCard > 15)
                return Speed;
            return ((remainingCard + 1) / 15f) * Speed;
        }

        /// <summary>
        /// Before any Spin, remainingCard is zero and finishedAction is null, so nothing runs;
        /// after a spin the callback runs once and is cleared.
        /// </summary>
        void Update()
        {
            if (remainingCard > 0)
                Move();
            else if (finishedAction != null)
            {
                finishedAction();
                finishedAction = null;
            }

            if (animFoil.IsAnimating)
                animFoil.SetTransparency(Foil);
        }

        /// <summary>
        /// Coin prizes add Value to both Booty.Stash and the player's stash, and Refill prizes
        /// refill the player's unit; the other listed classes change nothing here. The mission is
        /// saved for every class, including unknown ones.
        /// </summary>
        private void Unwrap(JObject jprize)
        {
            switch (jprize["Class"].ToString())
            {
                case "Coin":

                    Events.ReportEvent("BootyPrize", "Type", "Coin", "Value", jprize["Value"].ToString());

                    float coins = jprize["Value"].ToObject<float>();
                    Booty.Stash += coins;
                    Session.Instance.ActiveMission.Player.Stash += coins;
                    break;
                case "Refill":

                    Events.ReportEvent("BootyPrize", "Type", "Refill", "Value", jprize["Type"].ToString());

                    UnwrapRefill(jprize);
                    break;
                case "Upgrade":
                    break;
                case "WinUnit":
                    break;
                case "NoAds":
                    break;
                case "NoWin":
                    break;
            }

            Session.Instance.ActiveMission.Save(null, true);
        }

        private void UnwrapRefill(JObject jprize)
        {
            string type = jprize["Type"].ToString();
            Scorched.Units.Unit player = SceneController.Instance<BattleSceneController>().UnitManager.PlayerUnit;

            // RefillUnit and RefillAll cover armour, fuel and parachute. RefillAll also fills
            // every weapon's ammunition, while RefillAmmo fills only the active weapon.
            if (type == "RefillArmour" || type == "RefillUnit" || type == "RefillAll")
                player.Armour.Value = player.Armour.Maximum;
            if (type == "RefillFuel" || type == "RefillUnit" || type == "RefillAll")
                player.Fuel.Value = player.Fuel.Maximum;
            if (type == "RefillParachute" || type == "RefillUnit" || type == "RefillAll")
                player.Parachute.Value = player.Parachute.Maximum;

            if (type == "RefillAmmo")
                player.ActiveWeapon.Ammo.Value = player.ActiveWeapon.Ammo.Maximum;
            if (type == "RefillAllAmmo" || type == "RefillAll")
                foreach (Scorched.Units.Weapon item in player.Weapons)
                    item.Ammo.Value = item.Ammo.Maximum;

            SceneController.Instance<BattleSceneController>().Dashboard.UpdateDashBoard(player);
        }

        private Booty Booty { get; set; }
    }
}
