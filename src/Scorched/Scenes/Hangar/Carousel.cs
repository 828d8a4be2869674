/*
 * Runs the hangar's unit carousel, the upgrade and refill cards, and the random look of each card
 * background. Init copies the player's owned units into a ring and appends three purchase entries.
 * SetCards then spawns pooled left, front and right cards from that ring. Pull spawns a fourth
 * hind card and moves all four cards one slot along the ring; when the front card finishes its
 * move, ResetCards recomputes cardIndex and rebuilds the cards. Release keeps the move going
 * through a coroutine. UpdateScene switches the scene between owned-unit controls and the buy
 * form. FeatureCard reads and spends the same Session.Instance.ActiveMission.Player state the
 * carousel writes to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Player;
using Scorched.UI;
using Scorched.Units.Definition;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Rnd = CyviLin.Util.Rnd;

namespace Scorched.Scenes.Hangar
{
    /// <summary>
    /// Keeps a ring of unit entries and up to four pooled cards. cardIndex is the entry shown in
    /// front, and its neighbours wrap around both ends of the ring.
    /// </summary>
    public class Carousel : MonoBehaviour
    {
        /// <summary>
        /// hindCard exists only between the first Pull of a move and the next SetCards, which
        /// recycles it.
        /// </summary>
        private CarouselCard leftCard, frontCard, rightCard, hindCard;
        /// <summary>
        /// Holds the owned units in their session order, followed by the purchase entries, so any
        /// index at or above the owned count is a purchase entry; UpdateScene relies on this.
        /// </summary>
        private List<UnitDef> units;
        private int cardIndex;
        /// <summary>
        /// Last step applied; Puller reuses it on every tick, so its sign sets the direction of the
        /// running animation.
        /// </summary>
        private float lastDelta;

        private readonly Color ToBuyColor = ColorUtil.ToColor("292929FF");
        /// <summary>
        /// Step in local units per Puller tick when Release gets no speed.
        /// </summary>
        private const float PULL_DELTA = 20f;
        /// <summary>
        /// Kept so a new Release can stop a running Puller before starting another.
        /// </summary>
        private Coroutine crPuller;
        private HangarSceneController scene;

        public enum Position
        {
            NONE,
            LEFT,
            FRONT,
            RIGHT,
            HIND
        }
		
        /// <summary>
        /// Must run before Pull or Release, because the card fields stay null until SetCards. With
        /// two owned units the ring has five entries, and indices 2 to 4 are purchase entries.
        /// </summary>
        public void Init()
        {
            cardIndex = Session.Instance.ActiveMission.Player.UnitIndex;
            this.units = new List<UnitDef>();
            for (int i = 0; i < Session.Instance.ActiveMission.Player.Units.Count; i++)
                this.units.Add(Session.Instance.ActiveMission.Player.Units[i]);

            AddToBuyCards();
            SetCards();
        }

        private void AddToBuyCards()
        {
            AddToBuyCard(UnitType.Tank);
            AddToBuyCard(UnitType.Cannon);
            AddToBuyCard(UnitType.Rocket);
        }

        /// <summary>
        /// Only Type and Color are set; UpdateScene reads Type for the buy form and Name for the
        /// label.
        /// </summary>
        private void AddToBuyCard(UnitType type)
        {
            UnitDef u = new UnitDef();
            u.Type = type;
            u.Color = ToBuyColor;
            units.Add(u);
        }
        
        /// <summary>
        /// The hind card is recycled first so that only the three resting cards remain. The front
        /// card's InitCard puts it last among siblings, so it draws on top.
        /// </summary>
        private void SetCards()
        {
            if (hindCard != null)
            {
                ObjectPool.Instance.Recycle(hindCard.gameObject);
                hindCard = null;
            }

            SetCard(ref leftCard, LeftOf(cardIndex), Position.LEFT);
            SetCard(ref rightCard, RightOf(cardIndex), Position.RIGHT);
            SetCard(ref frontCard, cardIndex, Position.FRONT);

            UpdateScene();
        }

        /// <summary>
        /// Wraps to the last entry; with five entries LeftOf(0) gives 4.
        /// </summary>
        private int LeftOf(int index)
        {
            int idx = index - 1;
            if (idx < 0) idx = units.Count - 1;

            return idx;
        }

        /// <summary>
        /// Wraps to the first entry; with five entries RightOf(4) gives 0.
        /// </summary>
        private int RightOf(int index)
        {
            int idx = index + 1;
            if (idx > (units.Count - 1)) idx = 0;

            return idx;
        }

        /// <summary>
        /// Recycles whatever card the field held, then spawns and initialises a fresh one; the ref
        /// parameter lets the caller's field point at the new card.
        /// </summary>
        private void SetCard(ref CarouselCard card, int index, Position position)
        {
            if (card != null)
                ObjectPool.Instance.Recycle(card.gameObject);

            UnitDef unit = units[index];
            card = ObjectPool.Instance.Spawn<CarouselCard>("CarouselCard", transform);
            card.InitCard(index, unit.Type, unit.Color, position);
        }

        /// <summary>
        /// Tints only the front card's image; the colour stored in the ring entry is left
        /// unchanged.
        /// </summary>
        public void SetActiveUnitColor(Color color)
        {
            frontCard.SetColor(color);
        }

        /// <summary>
        /// Negative deltas move the cards one slot left, so the right card heads for FRONT, and
        /// positive deltas move them one slot right. A zero delta returns early, so no hind card is
        /// spawned and no direction is fixed.
        /// </summary>
        public void Pull(float delta)
        {
            if (Math.Abs(delta) == 0) return;

            lastDelta = delta;

            if (hindCard == null)
            {
                int index;
                // The ring always holds at least three entries because of the purchase entries.
                // With more than three, the entry beyond the arriving side is loaded. With exactly
                // three, the card leaving from the other side is cloned so that it reappears on
                // the arriving side.
                if (units.Count > 3)
                {
                    if (delta < 0)
                    {
                        index = RightOf(rightCard.CardIndex);
                    }
                    else
                    {
                        index = LeftOf(leftCard.CardIndex);
                    }
                }
                else
                {
                    if (delta < 0)
                    {
                        index = leftCard.CardIndex;
                    }
                    else
                    {
                        index = rightCard.CardIndex;
                    }
                }
                SetCard(ref hindCard, index, Position.HIND);
            }

            hindCard.Pull(delta);
            leftCard.Pull(delta);
            rightCard.Pull(delta);

            // Only the front card's arrival ends the move; the other cards travel the same kind of
            // segment in step with it.
            if (frontCard.Pull(delta))
            {
                ResetCards();
            }
        }

        /// <summary>
        /// Works out which entry is now in front from where the old front card came to rest. If
        /// front index 2 ended at RIGHT, cardIndex becomes 1. If it came back to FRONT after the
        /// drag reversed, cardIndex is kept and the cards are just rebuilt.
        /// </summary>
        private void ResetCards()
        {
            Position pos = frontCard.GetActualPosition();
            if (pos == Position.RIGHT)
            {
                cardIndex = frontCard.CardIndex - 1;
            }
            else if (pos == Position.LEFT)
            {
                cardIndex = frontCard.CardIndex + 1;
            }
            // Wraps the index computed above, for example -1 becomes units.Count - 1.
            if (cardIndex < 0) cardIndex = units.Count - 1;
            else if (cardIndex >= units.Count) cardIndex = 0;

            SetCards();
        }

        /// <summary>
        /// Finishes a drag that stopped part way. If the front card is less than halfway from its
        /// LeftPos end, it snaps back toward LeftPos with a negative step; otherwise it goes on
        /// toward RightPos. For example, Fract 0.3 with no speed gives -20 per tick, which covers
        /// the roughly 122 units left on the 407-unit LEFT-FRONT segment in about seven ticks.
        /// </summary>
        public void Release(float speed = 0f)
        {
            if (hindCard == null) return;

            if (frontCard.Fract < 0.5f)
            {
                lastDelta = speed == 0 ? -PULL_DELTA : -speed;
            }
            else
            {
                lastDelta = speed == 0 ? PULL_DELTA : speed;
            }

            if (crPuller != null) StopCoroutine(crPuller);
            crPuller = StartCoroutine(Puller());
        }

        /// <summary>
        /// Advances one step after a short wait, then starts itself again until the front card
        /// arrives. The handle is replaced each time so that Release can stop the current step.
        /// </summary>
        private IEnumerator Puller()
        {
            yield return new WaitForSeconds(0.01f);

            // hindCard may already be null if SetCards ran between ticks.
            if (hindCard != null)
                hindCard.Pull(lastDelta);

            leftCard.Pull(lastDelta);
            rightCard.Pull(lastDelta);

            if (!frontCard.Pull(lastDelta))
                crPuller = StartCoroutine(Puller());
            else
            {
                crPuller = null;
                ResetCards();
            }
        }

        /// <summary>
        /// For a purchase entry it closes the feature cards, shows the buy form with that type's
        /// name and price, and hides the unit controls. For an owned unit it writes cardIndex back
        /// to the player and restores the controls. As a result, UnitIndex is only ever set to an
        /// owned index here.
        /// </summary>
        private void UpdateScene()
        {
            scene = SceneController.Instance<HangarSceneController>();
            if (cardIndex >= Session.Instance.ActiveMission.Player.Units.Count)
            {
                scene.Features.CloseExistingCards(false);
                scene.BuyForm.Show(units[cardIndex].Type,
                    UnitDefinitions.Instance.GetInfo(units[cardIndex].Type).Name,
                    UnitDefinitions.Instance.GetInfo(units[cardIndex].Type).Price);
                scene.MapButton.gameObject.SetActive(false);
                scene.FightButton.gameObject.SetActive(false);
                scene.UnitName.gameObject.SetActive(false);
                scene.PlayersName.gameObject.SetActive(false);
                scene.QuickService.SetActive(false);
            }
            else
            {
                Session.Instance.ActiveMission.Player.UnitIndex = cardIndex;
                scene.BuyForm.PullDown();
                scene.Features.Init();
                scene.MapButton.gameObject.SetActive(true);
                scene.FightButton.gameObject.SetActive(true);
                scene.UnitName.gameObject.SetActive(true);
                scene.PlayersName.gameObject.SetActive(true);
                scene.QuickService.SetActive(true);
                scene.QuickService.UpdateBay(false);
            }
            scene.UnitName.text = units[cardIndex].Name;
        }
    }

    /// <summary>
    /// One pooled image moving between the four carousel slots. After its first Pull it travels on
    /// a single segment from LeftPos to RightPos, and its position, scale and alpha all come from
    /// one fraction along that segment.
    /// </summary>
    public class CarouselCard : MonoBehaviour
    {
        public int CardIndex { get; private set; }
        public Sprite TankImage, RocketImage, CannonImage;

        private Image render;

        /// <summary>
        /// Until the first Pull, LeftPos holds the resting slot and RightPos is NONE. After it,
        /// they are the segment ends, and positive deltas move toward RightPos.
        /// </summary>
        private Carousel.Position LeftPos, RightPos;

        private readonly Vector3 LeftCardPosition = new Vector3(-400, 51, 0);
        private readonly Vector3 LeftCardScale = new Vector3(0.35f, 0.35f, 1);

        private readonly Vector3 FrontCardPosition = new Vector3(0, -25, 0);
        private readonly Vector3 FrontCardScale = new Vector3(1, 1, 1);

        private readonly Vector3 RightCardPosition = new Vector3(400, 51, 0);
        private readonly Vector3 RightCardScale = new Vector3(0.35f, 0.35f, 1);

        private readonly Vector3 HindCardPosition = new Vector3(0, 100, 0);
        private readonly Vector3 HindCardScale = new Vector3(0.2f, 0.2f, 0);

        /// <summary>
        /// Distance from the LeftPos end over the segment length, valid after a Pull has set
        /// RightPos. At (-200, 13) on the LEFT-FRONT segment this gives about 203.6 / 407.2, or
        /// 0.5.
        /// </summary>
        public float Fract
        {
            get { return Vector3.Distance(GetPosition(LeftPos), transform.localPosition)/Vector3.Distance(GetPosition(LeftPos), GetPosition(RightPos)); }
        }

        /// <summary>
        /// Caches the Image that InitCard and SetColor write to.
        /// </summary>
        private void Awake()
        {
            render = GetComponent<Image>();
        }
		
        /// <summary>
        /// Resets a reused pooled card. Setting RightPos to NONE clears the previous direction, and
        /// types outside the three cases keep the old sprite.
        /// </summary>
        public void InitCard(int index, UnitType type, Color color, Carousel.Position position)
        {
            CardIndex = index;
            switch (type)
            {
                case UnitType.Cannon:
                    render.sprite = CannonImage;
                    break;
                case UnitType.Tank:
                    render.sprite = TankImage;
                    break;
                case UnitType.Rocket:
                    render.sprite = RocketImage;
                    break;
            }
			
            SetColor(color);

            LeftPos = position;
            RightPos = Carousel.Position.NONE;
            switch (LeftPos)
            {
                case Carousel.Position.LEFT:
                    SetStance(LeftCardPosition, LeftCardScale);
                    break;
                case Carousel.Position.FRONT:
                    SetStance(FrontCardPosition, FrontCardScale);
                    // The front card draws above its siblings and the hind card below them.
                    transform.SetAsLastSibling();
                    break;
                case Carousel.Position.RIGHT:
                    SetStance(RightCardPosition, RightCardScale);
                    break;
                case Carousel.Position.HIND:
                    SetStance(HindCardPosition, HindCardScale);
                    transform.SetAsFirstSibling();
                    break;
            }
        }
		
        public void SetColor(Color color)
        {
            render.color = color;
        }
	
        private void SetStance(Vector3 position, Vector3 scale)
        {
            transform.localPosition = position;
            transform.localScale = scale;
        }
		
        /// <summary>
        /// MoveTowards steps the current position by the size of delta toward the target end,
        /// without passing it. Its distance from the starting end gives fract. For +20 on FRONT to
        /// RIGHT, fract is about 20 / 407.2, or 0.049, and the scale lerps from 1 toward 0.35,
        /// giving about 0.968.
        /// </summary>
        public bool Pull(float delta)
        {
            // The first pull after InitCard fixes the segment from delta's sign. Later pulls of
            // either sign only slide the card back and forth on it.
            if (RightPos == Carousel.Position.NONE)
            {
                SetPositions(delta);
            }

            float fract;
            if (delta < 0)
            {
                // In this branch fract is measured from RightPos, so it equals 1 minus Fract.
                fract = Vector3.Distance(GetPosition(RightPos), Vector3.MoveTowards(transform.localPosition, GetPosition(LeftPos), -delta))/Vector3.Distance(GetPosition(LeftPos), GetPosition(RightPos));
                transform.localPosition = Vector3.Lerp(GetPosition(RightPos), GetPosition(LeftPos), fract);
                transform.localScale = Vector3.Lerp(GetScale(RightPos), GetScale(LeftPos), fract);
                SetColor(Color.Lerp(GetColor(RightPos, render.color), GetColor(LeftPos, render.color), fract));
            }
            else
            {
                fract = Vector3.Distance(GetPosition(LeftPos), Vector3.MoveTowards(transform.localPosition, GetPosition(RightPos), delta))/Vector3.Distance(GetPosition(LeftPos), GetPosition(RightPos));
                transform.localPosition = Vector3.Lerp(GetPosition(LeftPos), GetPosition(RightPos), fract);
                transform.localScale = Vector3.Lerp(GetScale(LeftPos), GetScale(RightPos), fract);
                SetColor(Color.Lerp(GetColor(LeftPos, render.color), GetColor(RightPos, render.color), fract));
            }

            // Once a card heading into the FRONT slot is past halfway, it is raised above the
            // outgoing front card.
            if (delta < 0 && fract > 0.5f && LeftPos == Carousel.Position.FRONT)
            {
                transform.SetAsLastSibling();
            }
            else if (delta > 0 && fract > 0.5f && RightPos == Carousel.Position.FRONT)
            {
                transform.SetAsLastSibling();
            }

            // True only when the card has reached the end it is moving toward.
            if (Math.Abs(fract - 1) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// NONE and any other value fall back to the front slot.
        /// </summary>
        private Vector3 GetPosition(Carousel.Position position)
        {
            switch (position)
            {
                case Carousel.Position.LEFT:
                    return (LeftCardPosition);
                case Carousel.Position.FRONT:
                    return (FrontCardPosition);
                case Carousel.Position.RIGHT:
                    return (RightCardPosition);
                case Carousel.Position.HIND:
                    return (HindCardPosition);
            }
            return (FrontCardPosition);
        }

        private Vector3 GetScale(Carousel.Position position)
        {
            switch (position)
            {
                case Carousel.Position.LEFT:
                    return (LeftCardScale);
                case Carousel.Position.FRONT:
                    return (FrontCardScale);
                case Carousel.Position.RIGHT:
                    return (RightCardScale);
                case Carousel.Position.HIND:
                    return (HindCardScale);
            }
            return (FrontCardScale);
        }

        /// <summary>
        /// Keeps the RGB channels and sets alpha to 0 for HIND and 1 otherwise, so cards fade out
        /// as they near the hind slot and fade in as they leave it.
        /// </summary>
        private Color GetColor(Carousel.Position position, Color color)
        {
            if (position == Carousel.Position.HIND)
            {
                color.a = 0;
            }
            else
            {
                color.a = 1;
            }

            return color;
        }

        /// <summary>
        /// Picks the segment from the resting slot. For negative deltas, LEFT goes to HIND, FRONT
        /// to LEFT, RIGHT to FRONT and HIND to RIGHT; positive deltas go the opposite way. In every
        /// case the negative-direction end is stored in LeftPos.
        /// </summary>
        private void SetPositions(float delta)
        {
            switch (LeftPos)
            {
                case Carousel.Position.LEFT:
                    if (delta < 0)
                    {
                        LeftPos = Carousel.Position.HIND;
                        RightPos = Carousel.Position.LEFT;
                    }
                    else
                    {
                        LeftPos = Carousel.Position.LEFT;
                        RightPos = Carousel.Position.FRONT;
                    }
                    break;
                case Carousel.Position.FRONT:
                    if (delta < 0)
                    {
                        LeftPos = Carousel.Position.LEFT;
                        RightPos = Carousel.Position.FRONT;
                    }
                    else
                    {
                        LeftPos = Carousel.Position.FRONT;
                        RightPos = Carousel.Position.RIGHT;
                    }
                    break;
                case Carousel.Position.RIGHT:
                    if (delta < 0)
                    {
                        LeftPos = Carousel.Position.FRONT;
                        RightPos = Carousel.Position.RIGHT;
                    }
                    else
                    {
                        LeftPos = Carousel.Position.RIGHT;
                        RightPos = Carousel.Position.HIND;
                    }
                    break;
                case Carousel.Position.HIND:
                    if (delta < 0)
                    {
                        LeftPos = Carousel.Position.RIGHT;
                        RightPos = Carousel.Position.HIND;
                    }
                    else
                    {
                        LeftPos = Carousel.Position.HIND;
                        RightPos = Carousel.Position.LEFT;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the nearest of LEFT, FRONT and RIGHT. HIND is never returned, and ties resolve
        /// to FRONT because the comparisons are strict. For example, a card at (400, 51) gives
        /// RIGHT.
        /// </summary>
        public Carousel.Position GetActualPosition()
        {
            float currFront = Vector3.Distance(transform.localPosition, FrontCardPosition);
            float currLeft = Vector3.Distance(transform.localPosition, LeftCardPosition);
            float currRight = Vector3.Distance(transform.localPosition, RightCardPosition);
			
            if (currLeft < currRight)
            {
                if (currLeft < currFront)
                {
                    return Carousel.Position.LEFT;
                }
                else
                {
                    return Carousel.Position.FRONT;
                }
            }
            else
            {
                if (currRight < currFront)
                {
                    return Carousel.Position.RIGHT;
                }
                else
                {
                    return Carousel.Position.FRONT;
                }
            }
        }
    }

    /// <summary>
    /// Shows one upgradeable feature, backed by either a Weapon or a UnitCard depending on which
    /// SetCard overload ran last. Prices are cached when the card is set and refreshed after an
    /// upgrade.
    /// </summary>
    public class FeatureCard : MonoBehaviour
    {
        public Animation Animation;
        public Text Name;
        public Image Icon;
        public Grade Grade;
        public Progress Progress;
        public GameObject ProgressPanel;

        private float priceOfNextGrade;
        /// <summary>
        /// Set to -1 when the feature has no refill; OnClickHelp lists a refill price only when
        /// this is above zero.
        /// </summary>
        private float priceOfFilling;
        private string description;

        private Scorched.Units.Weapon Weapon;
        private UnitCards.UnitCard UnitCard;

        private readonly Color ColorCardEnabled = new Color32(189, 214, 33, 255);
        private readonly Color ColorCardDisabled = new Color32(214, 33, 33, 255);

        private bool IsWeaponCard
        {
            get { return Weapon != null; }
        }

        /// <summary>
        /// Unit cards are always available. A weapon is available only when the player's rank is
        /// not below its RequiredRank.
        /// </summary>
        public bool Available
        {
            get
            {
                if (!IsWeaponCard) return true;
                else
                {
                    if (Weapon.RequiredRank > Session.Instance.ActiveMission.Player.Rank)
                        return false;
                    else 
                        return true;
                }
            }
        }
		
        /// <summary>
        /// Becomes false after OnPanFilling spends money without saving; a later OnClickFilling at
        /// 100% saves and sets it back to true.
        /// </summary>
        private bool saved = true;

        public void SetCard(Scorched.Units.Weapon weapon)
        {
            Weapon = weapon;
            UnitCard = null;
            Name.text = weapon.Name;
            Icon.sprite = weapon.Sprite;
            description = LangManager.GetText("Card." + weapon.Name);
            priceOfNextGrade = GameMechanics.GetPriceOfNextGrade(weapon);
            priceOfFilling = -1;
            // A weapon at grade 0 shows no ammo bar and has no refill price until UpGrade raises
            // its grade.
            if (weapon.Grade > 0)
            {
                ProgressPanel.SetActive(true);
                Progress.Percent = weapon.Ammo.Percent;
                priceOfFilling = GameMechanics.GetPriceOfFilling(weapon);
            }
            else
            {
                ProgressPanel.SetActive(false);
            }
            SetGrade(weapon.Grade);
            UpdateVisual(true);
            gameObject.SetActive(true);
            Animation.Play(Animations.FeatureCardTurnIn.ToString());
        }

        public void SetCard(UnitCards.UnitCard card)
        {
            Weapon = null;
            UnitCard = card;
            Name.text = card.Name;
            Icon.sprite = card.Sprite;
            description = card.Description;
            priceOfNextGrade = card.GetPriceOfNextGrade;
            priceOfFilling = card.GetPriceOfFilling;
            // The bar is shown only when the grade is above 0 and Percent is not negative. When it
            // is hidden, priceOfFilling still keeps the card's value.
            if (card.Grade > 0)
            {
                if (card.Percent >= 0)
                {
                    ProgressPanel.SetActive(true);
                    Progress.Percent = card.Percent;
                    priceOfFilling = card.GetPriceOfFilling;
                }
                else
                {
                    ProgressPanel.SetActive(false);
                }
            }
            else
            {
                ProgressPanel.SetActive(false);
            }
            SetGrade(card.Grade);
            UpdateVisual(false);
            gameObject.SetActive(true);
            Animation.Play(Animations.FeatureCardTurnIn.ToString());
        }

        /// <summary>
        /// The next grade is one above the current grade, capped at 5: grade 3 gives 4, and grade 5
        /// stays 5.
        /// </summary>
        private void SetGrade(int grade)
        {
            Grade.ActualGrade = grade;
            Grade.AvailableGrade = grade < 5 ? grade + 1 : grade;
        }

        public void CloseCard()
        {
            Animation.Play(Animations.FeatureCardTurnOut.ToString());
        }

        /// <summary>
        /// Needs a Shadow component on the Icon. Weapon icons show at full size with the shadow on;
        /// unit icons are scaled to 0.55 with the shadow off.
        /// </summary>
        private void UpdateVisual(bool isWeaponCard)
        {
            if (Available)
            {
                Name.color = ColorCardEnabled;
            }
            else
            {
                Name.color = ColorCardDisabled;
            }

            if (isWeaponCard)
            {
                Icon.transform.localScale = new Vector3(1, 1, 1);
                Icon.gameObject.GetComponent<Shadow>().enabled = true;
            }
            else
            {
                Icon.transform.localScale = new Vector3(0.55f, 0.55f, 1);
                Icon.gameObject.GetComponent<Shadow>().enabled = false;
            }
        }
		
        /// <summary>
        /// For an available card, the text shows the next-grade price below grade 5 and the refill
        /// price when it is positive, separated by a newline. For an unavailable card, it shows
        /// only the required rank.
        /// </summary>
        public void OnClickHelp()
        {
            string effect = string.Empty;
            if (Available)
            {
                if (Grade.ActualGrade < 5)
                    effect = string.Format(LangManager.GetText("Hangar.NextGradePrice"), priceOfNextGrade);

                if (priceOfFilling > 0)
                {
                    if (effect.Length > 1) effect += "\n";
                    effect += string.Format(LangManager.GetText("Hangar.FillingPrice"), priceOfFilling);
                }
            }
            else
            {
                effect = string.Format(LangManager.GetText("Hangar.RequiredRank"), Weapon.RequiredRank.GetName());
            }

            SceneController.Instance<HangarSceneController>().HelpForm.Show(Name.text, description, effect);
        }
	
        /// <summary>
        /// The checks run in a fixed order: rank, then maximum grade, which only plays a sound,
        /// then funds, then a confirmation dialog. Money is spent only in UpGrade, after the player
        /// confirms.
        /// </summary>
        public void OnBuyGrade()
        {
            if (!Available)
            {
                QuickNote.Instance.ShowError("Hangar.NeedHigherRank");
                return;
            }
            if ((IsWeaponCard && Weapon.Grade == 5) || (!IsWeaponCard && UnitCard.Grade == 5))
            {
                AudioController.Instance.PlaySound(Sound.clink);
            }
            else if (Session.Instance.ActiveMission.Player.Stash < priceOfNextGrade)
            {
                QuickNote.Instance.Show(string.Format(LangManager.GetText("Hangar.NeedMoreMoney"), priceOfNextGrade), QuickNote.Instance.ErrorColor, true);
            }
            else
            {
                string text = LangManager.GetText("Hangar.UpGrade");
                text = string.Format(text, Name.text, priceOfNextGrade);
                SceneController.Instance<HangarSceneController>().ConfirmForm.Show(text, LangManager.GetText("UI.ButtonYes"), LangManager.GetText("UI.ButtonNo"), UpGrade);
            }
        }

        /// <summary>
        /// Spends the stash and refreshes its label, then raises the grade. A weapon leaving grade
        /// 0 first gains its ammo bar and refill price. The next-grade price is recomputed from the
        /// new grade, and the change is reported, refreshed in the bay and saved.
        /// </summary>
        private void UpGrade(bool confirm)
        {
            if (!confirm) return;
			
            AudioController.Instance.PlaySound(Sound.clink);
            Session.Instance.ActiveMission.Player.Stash -= priceOfNextGrade;
            SceneController.Instance<HangarSceneController>().Stash.text = Session.Instance.ActiveMission.Player.StashString;
            JObject p = new JObject();
            if (IsWeaponCard)
            {
                if (Weapon.Grade == 0)
                {
                    ProgressPanel.SetActive(true);
                    Progress.Percent = Weapon.Ammo.Percent;
                    priceOfFilling = GameMechanics.GetPriceOfFilling(Weapon);
                }
                Weapon.Grade++;
                SetGrade(Weapon.Grade);
                priceOfNextGrade = GameMechanics.GetPriceOfNextGrade(Weapon);
                p.Add("Weapon", Weapon.Name);
                p.Add("NewGrade", Weapon.Grade);
            }
            else
            {
                UnitCard.UpGrade();
                SetGrade(UnitCard.Grade);
                Progress.Percent = UnitCard.Percent;
                priceOfNextGrade = UnitCard.GetPriceOfNextGrade;
                p.Add("Feature", UnitCard.Name);
                p.Add("NewGrade", UnitCard.Grade);
            }
            Communication.Events.ReportEvent("FeatureUpgrade", p);
            SceneController.Instance<HangarSceneController>().QuickService.UpdateBay(true);
            Session.Instance.ActiveMission.Save(null, true);
        }

        public void OnClickFilling()
        {
            // At a full bar it either saves the refills done by panning or just plays a sound.
            if (Mathf.Approximately(Progress.Percent, 100f))
            {
                if (!saved)
                {
                    Session.Instance.ActiveMission.Save(null, true);
                    saved = true;
                }
                else
                {
                    AudioController.Instance.PlaySound(Sound.clink);
                }
                return;
            }
			
            if (Session.Instance.ActiveMission.Player.Stash < priceOfFilling)
            {
                QuickNote.Instance.ShowError("BuyForm.NotEnoughCoins");
            }
            else
            {
                AudioController.Instance.PlaySound(Sound.click);
                Session.Instance.ActiveMission.Player.Stash -= priceOfFilling;
                SceneController.Instance<HangarSceneController>().Stash.text = Session.Instance.ActiveMission.Player.StashString;
                if (IsWeaponCard)
                {
                    // Each paid step adds 5% of the weapon's maximum ammo; a maximum of 40 gains
                    // 2.
                    Weapon.Ammo.Value += Weapon.Ammo.Maximum / 100f * 5;
                    Progress.Percent = Weapon.Ammo.Percent;
                }
                else
                {
                    UnitCard.Fill();
                    Progress.Percent = UnitCard.Percent;
                }
                Session.Instance.ActiveMission.Save(null, true);
            }
        }

        /// <summary>
        /// Does the same paid step as a click, for repeated pan events, but without sound or
        /// saving; it marks the card unsaved instead.
        /// </summary>
        public void OnPanFilling()
        {
            if (Mathf.Approximately(Progress.Percent, 100f)) return;
			
            if (Session.Instance.ActiveMission.Player.Stash < priceOfFilling)
            {
                QuickNote.Instance.ShowError("BuyForm.NotEnoughCoins");
            }
            else
            {
                Session.Instance.ActiveMission.Player.Stash -= priceOfFilling;
                SceneController.Instance<HangarSceneController>().Stash.text = Session.Instance.ActiveMission.Player.StashString;
                if (IsWeaponCard)
                {
                    Weapon.Ammo.Value += Weapon.Ammo.Maximum / 100f * 5;
                    Progress.Percent = Weapon.Ammo.Percent;
                }
                else
                {
                    UnitCard.Fill();
                    Progress.Percent = UnitCard.Percent;
                }
                saved = false;
            }
        }
    }

    /// <summary>
    /// Gives each card background one of four quarter-turn rotations and a random mirror on each
    /// axis, so the cards do not look identical.
    /// </summary>
    public class FeatureCardBackground : MonoBehaviour
    {
        private void Start()
        {
            int rnd = Rnd.Range(0, 4);
            switch (rnd)
            {
                case 0:
                    SetRotation(0);
                    SetRect(0, 0);
                    SetScale();
                    break;
                case 1:
                    SetRotation(90);
                    // With a 90 or 270 degree turn, the rect extends 30 units past its left and
                    // right edges and is inset 30 units from the top and bottom.
                    SetRect(-30, 30);
                    SetScale();
                    break;
                case 2:
                    SetRotation(180);
                    SetRect(0, 0);
                    SetScale();
                    break;
                case 3:
                    SetRotation(270);
                    SetRect(-30, 30);
                    SetScale();
                    break;
            }
        }
		
        private void SetRotation(float z)
        {
            Vector3 euler = transform.localEulerAngles;
            euler.z = z;
            transform.localEulerAngles = euler;
        }

        private void SetRect(float leftRight, float topBottom)
        {
            RectTransform rect = (RectTransform)transform;
            Vector2 r1 = rect.offsetMin;
            Vector2 r2 = rect.offsetMax;
            r1.x = leftRight;
            r1.y = topBottom;
            r2.x = -leftRight;
            r2.y = -topBottom;
            rect.offsetMin = r1;
            rect.offsetMax = r2;
        }

        private void SetScale()
        {
            // Each axis is mirrored independently of the other.
            transform.localScale = new Vector3(Rnd.Range(0, 100) > 50 ? 1 : -1, Rnd.Range(0, 100) > 50 ? 1 : -1, 1);
        }
    }
}
