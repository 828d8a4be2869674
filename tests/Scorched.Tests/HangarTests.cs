/*
 * Drives the Hangar scene end to end through the Game command runner. Hangar starts a local Uplink
 * server, creates a fresh save, waits for the link, enters a name on the Title and reaches the
 * Hangar. Each test then issues presses, drags, taps and field sets. Player reads the in-memory
 * career through Session, while Saved reloads the first mission from persistence, so comparing the
 * two shows that each action was written out. BuyFront is the common first step that gives the
 * player a unit, and disposing the server that Hangar returns ends each scenario.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Host;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Scenes;
using Scorched.Scenes.Hangar;
using Scorched.UI;
using Scorched.Units;
using Scorched.Units.Definition;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Wellaren.Uplink;
using Xunit;

namespace Scorched.Tests
{
    /// <summary>
    /// Shares the Engine collection with DataTests; xUnit doesn't run tests of one collection in
    /// parallel, which these need because they change global engine state.
    /// </summary>
    [Collection("Engine")]
    public class HangarTests
    {
        // A new player on a fresh save: the server stand-in up (seeded first), the link open, a name
        // entered on the Title, the career started, the Hangar running.
        internal static UplinkServer.Server Hangar(Action<UplinkServer.Server> seed = null)
        {
            // seed runs after Start and before Game.Start, so anything it writes is already on the
            // server when the game first connects.
            var server = new UplinkServer.Server { Log = false };
            server.Start(0);
            seed?.Invoke(server);
            Game.Start(TitleTests.NewSave(), server.Address);
            // Each poll steps the engine one frame and sleeps, up to 500 times; if the link never
            // opens, the loop ends quietly and ToHangar runs anyway.
            for (int i = 0; i < 500 && Uplink.Instance.Status != Status.Opened; i++) { Engine.Frame(); Thread.Sleep(10); }
            TitleTests.ToHangar();
            // The caller owns the server and disposes it through using.
            return server;
        }

        // The unit offered in front is bought (after the confirm form); the help foil that the
        // first feature cards bring is tapped away.
        internal static void BuyFront()
        {
            // Each wait lets the next form appear before the following press; ButtonA is the yes
            // button on the confirm form.
            Game.Run("press Buy");
            Game.Run("wait 1");
            Game.Run("press ButtonA");
            Game.Run("wait 1");
            Game.Run("press HelpFoil");
            Game.Run("wait 1");
        }

        private static MissionPlayer Player { get { return Session.Instance.ActiveMission.Player; } }
        /// <summary>
        /// Loads the first mission named in LocalData straight from persistence, bypassing the
        /// session, so assertions on it check what was written.
        /// </summary>
        private static MissionPlayer Saved { get { return Persistent.Load<CareerMission>(LocalData.Instance.MissionNames[0], false).Player; } }
        /// <summary>
        /// The front card is the one active card at full scale; Single throws if none or two match,
        /// as while cards are still scaling.
        /// </summary>
        private static CarouselCard Front() { return Engine.FindAll(typeof(CarouselCard)).Cast<CarouselCard>().Single(c => c.gameObject.activeSelf && c.transform.localScale.x == 1f); }
        // The carousel card drawn over the others (the last in its parent).
        private static CarouselCard OnTop() { return Engine.FindAll(typeof(CarouselCard)).Cast<CarouselCard>().Where(c => c.gameObject.activeSelf).OrderBy(c => c.transform.GetSiblingIndex()).Last(); }
        /// <summary>
        /// Cards are matched by their displayed name, which must be unique among active cards.
        /// </summary>
        internal static FeatureCard Card(string name) { return Engine.FindAll(typeof(FeatureCard)).Cast<FeatureCard>().Single(c => c.gameObject.activeSelf && c.Name.text == name); }

        // A touch on a part's button.
        internal static void Tap(Component part) { part.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current)); }

        // A tap on the card's next grade star, then yes on the confirm form.
        private static void Upgrade(FeatureCard card)
        {
            // Stars is indexed from zero, so the star at index ActualGrade is the next grade: at
            // grade 1 this taps the second star.
            Tap(card.Grade.Stars[card.Grade.ActualGrade]);
            Game.Run("wait 1");
            Game.Run("press ButtonA");
            Game.Run("wait 1");
        }

        // Refills needed to fill an amount: each adds a twentieth of its maximum.
        private static int Steps(Amount amount) { return (int)Math.Ceiling((amount.Maximum - amount.Value) / (amount.Maximum / 20f) - 0.001f); }

        [Fact]
        public void NewPlayerGetsTheDefaultStashAndBuyCardsThenOwnedUnitsComeFirstAndPanningMovesOn()
        {
            using (Hangar())
            {
                // A fresh player has no units and exactly the stash given in Defaults.
                Assert.Equal((0, Defaults.Get<float>("Defaults.DefaultStash")), (Player.Units.Count, Player.Stash));
                Assert.Equal(0, Front().CardIndex);
                Assert.Contains("Tank", Game.Run("get BuyForm.Description.text"));

                // After the purchase the owned Tank stays in front, the buy form hides and the
                // unit name field shows the type name.
                BuyFront();
                Assert.Equal(0, Front().CardIndex);
                Assert.False(TitleTests.Live<BuyForm>().gameObject.activeSelf);
                Assert.Equal("Tank", Game.Run("get HangarSceneController.UnitName.text"));

                // Dragging 300 pixels left brings card 1 to the front, again a Tank offer, so the
                // buy form is shown once more.
                Game.Run("drag 640 360 340 360");
                Game.Run("wait 1");
                Assert.Equal(1, Front().CardIndex);
                Assert.Contains("Tank", Game.Run("get BuyForm.Description.text"));
                Assert.True(TitleTests.Live<BuyForm>().gameObject.activeSelf);
                // The card coming in from the right is drawn over the front one only past halfway.
                Game.Run("call Carousel.Pull -100");
                Assert.Equal(1, OnTop().CardIndex);
                Game.Run("call Carousel.Pull -200");
                Assert.Equal(2, OnTop().CardIndex);
                Game.Run("call Carousel.Release");
                Game.Run("wait 1");
                Assert.Equal(2, Front().CardIndex);
                Assert.Contains("Cannon", Game.Run("get BuyForm.Description.text"));

                // a Rocket's long feature row panned to its end; back on the Tank, its shorter row
                // is brought back into view
                Game.Set("Session.Instance.ActiveMission.Player.Stash", "100000");
                Game.Run("drag 640 360 340 360");
                Game.Run("wait 1");
                BuyFront();
                Assert.Equal(UnitType.Rocket, Player.ActiveUnit.Type);
                Features features = TitleTests.Live<Features>();
                // Eight right-arrow presses pan the Rocket's feature row, leaving its x offset
                // between 250 and 300.
                for (int i = 0; i < 8; i++) Game.Run("key RightArrow");
                Assert.InRange(Math.Abs(features.transform.localPosition.x), 250f, 300f);
                // Dragging right goes back to the Tank, whose row is moved back to within 3 of
                // zero.
                Game.Run("drag 640 360 940 360");
                Game.Run("wait 1");
                Assert.Equal(UnitType.Tank, Player.ActiveUnit.Type);
                Assert.InRange(Math.Abs(features.transform.localPosition.x), 0f, 3f);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void BuyingAUnitPaysItsPriceAndSavesItAndTooSmallAStashIsRefused()
        {
            using (Hangar())
            {
                BuyFront();
                // Expected stash is the default stash minus the Tank price from UnitDefinitions,
                // and the session and the saved career must both hold it.
                float stash = Defaults.Get<float>("Defaults.DefaultStash") - UnitDefinitions.Instance.GetInfo(UnitType.Tank).Price;
                Assert.Equal((1, UnitType.Tank, stash), (Player.Units.Count, Player.Units[0].Type, Player.Stash));
                Assert.Equal((1, stash), (Saved.Units.Count, Saved.Stash));

                Game.Run("drag 640 360 340 360");
                Game.Run("wait 1");
                // The remaining stash can't pay for the next offer, so Buy shows the
                // not-enough-coins note, no confirm form opens and the unit count stays at one.
                Game.Run("press Buy");
                Assert.Equal(LangManager.GetText("BuyForm.NotEnoughCoins"), TitleTests.Note());
                Assert.False(TitleTests.Live<ConfirmForm>().gameObject.activeSelf);
                Assert.Single(Player.Units);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void UpgradesRaiseTheGradeForTheirPriceAndAreSavedAndTooLowARankOrStashIsRefused()
        {
            using (Hangar())
            {
                Game.Set("Session.Instance.ActiveMission.Player.Stash", "100000");
                BuyFront();
                // Names follow the feature row's order; n is the card's position from 1, which the
                // Star press command takes as its second argument.
                string[] row = { "Engine", "Strength", "Armour", "Fuel", "Parachute", "Shell" };
                for (int n = 1; n <= row.Length; n++)
                {
                    FeatureCard card = Card(row[n - 1]);
                    int grade = card.Grade.ActualGrade;
                    Weapon weapon = Player.ActiveUnit.Weapons.FirstOrDefault(w => w.Name == row[n - 1]);
                    // A row name matching one of the active unit's weapons is priced from that
                    // weapon; the others from their grade and the FeatureFillingPrice default.
                    float price = weapon != null ? GameMechanics.GetPriceOfNextGrade(weapon) : GameMechanics.GetPriceOfNextGrade(grade, Defaults.Get<float>("Defaults.FeatureFillingPrice"));
                    float stash = Player.Stash;
                    // the next grade's star on the nth card of the row, then yes on the confirm form
                    Game.Run("press Star" + (grade + 1) + " " + n);
                    Game.Run("wait 1");
                    Game.Run("press ButtonA");
                    Game.Run("wait 1");
                    Assert.Equal((grade + 1, stash - price), (card.Grade.ActualGrade, Player.Stash));
                }
                UnitDef unit = Saved.Units[0];
                // Each card was raised by one and all six end at 2, so each began at grade 1 and
                // the save holds every raise.
                Assert.Equal(new[] { 2, 2, 2, 2, 2, 2 }, new[] { unit.EngineGrade, unit.StrengthGrade, unit.ArmourGrade, unit.FuelGrade, unit.ParachuteGrade, unit.Weapons[0].Grade });
                Assert.Equal(Player.Stash, Saved.Stash);

                // Two drags bring the Cannon offer to the front.
                Game.Run("drag 640 360 340 360");
                Game.Run("wait 1");
                Game.Run("drag 640 360 340 360");
                Game.Run("wait 1");
                BuyFront();
                Assert.Equal(UnitType.Cannon, Player.ActiveUnit.Type);
                // The stash is still large here, so the refusal of the Bomb's first star comes
                // from the player's rank.
                Tap(Card("Bomb").Grade.Stars[0]);
                Assert.Equal(LangManager.GetText("Hangar.NeedHigherRank"), TitleTests.Note());
                // With the stash at zero, the unit's second weapon is refused with its next-grade
                // price in the note, and its grade stays 0.
                Game.Set("Session.Instance.ActiveMission.Player.Stash", "0");
                Tap(Card("Big Shell").Grade.Stars[0]);
                Assert.Equal(string.Format(LangManager.GetText("Hangar.NeedMoreMoney"), GameMechanics.GetPriceOfNextGrade(Player.ActiveUnit.Weapons[1])), TitleTests.Note());
                Assert.Equal(0, Player.ActiveUnit.Weapons[1].Grade);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void RefillsAndTheQuickServiceFillAmountsToTheirMaximumForTheFillingPrice()
        {
            using (Hangar())
            {
                Game.Set("Session.Instance.ActiveMission.Player.Stash", "100000");
                BuyFront();
                foreach (string name in new[] { "Armour", "Fuel", "Parachute", "Big Shell" }) Upgrade(Card(name));
                UnitDef unit = Player.ActiveUnit;
                Weapon bigShell = unit.Weapons[1];
                // The expected cost is taken before any refill: armour, fuel and parachute steps
                // at FeatureFillingPrice each, plus Big Shell's ammo steps at its own filling
                // price.
                float stash = Player.Stash, cost = (Steps(unit.Armour) + Steps(unit.Fuel) + Steps(unit.Parachute)) * Defaults.Get<float>("Defaults.FeatureFillingPrice")
                                                   + Steps(bigShell.Ammo) * GameMechanics.GetPriceOfFilling(bigShell);

                // Each tap on the Armour progress panel adds one step, so Steps taps fill it
                // exactly.
                for (int i = Steps(unit.Armour); i > 0; i--) Tap(Card("Armour").ProgressPanel.transform);
                Assert.Equal(unit.Armour.Maximum, unit.Armour.Value);
                Game.Run("drag 1130 51 1260 51");
                // After this drag, Big Shell's ammo is expected to be partly filled, between 30
                // and 99 percent.
                Assert.InRange(bigShell.Ammo.Percent, 30f, 99f);
                Game.Run("press LoadWeapon");
                // FullService fills the other amounts; the stash must drop by exactly the
                // precomputed cost, and the saved stash must match.
                Game.Run("press FullService");
                Game.Run("wait 1");
                Assert.Equal(new[] { unit.Fuel.Maximum, unit.Parachute.Maximum, bigShell.Ammo.Maximum }, new[] { unit.Fuel.Value, unit.Parachute.Value, bigShell.Ammo.Value });
                Assert.Equal(stash - cost, Player.Stash);
                Assert.Equal(Player.Stash, Saved.Stash);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void RenamingAndRecolouringTheUnitAreKeptAndSaved()
        {
            using (Hangar())
            {
                BuyFront();
                // Setting the text and then calling OnEndEditUnitName is how an edit is finished
                // here.
                Game.Set("HangarSceneController.UnitName.text", "Rex");
                Game.Run("call HangarSceneController.OnEndEditUnitName");
                Game.Set("HangarSceneController.UnitName.text", "Dumbass");
                Game.Run("call HangarSceneController.OnEndEditUnitName");
                // The rude name is refused with the SwearName note, and the field, the unit and
                // the save all keep the last accepted name.
                Assert.Equal(LangManager.GetText("Hangar.SwearName"), TitleTests.Note());
                Assert.Equal(("Rex", "Rex", "Rex"), (Game.Run("get HangarSceneController.UnitName.text"), Player.ActiveUnit.Name, Saved.Units[0].Name));

                Color32 before = Player.ActiveUnit.Color;
                // Two clicks on the front card and a wait open the colour picker, and the next
                // click picks a colour on it.
                Game.Run("click 640 360");
                Game.Run("click 640 360");
                Game.Run("wait 1");
                Game.Run("click 772 566");
                Game.Run("call ColorPickerForm.OnDrag");
                // OnDrag only previews the colour on the front card's image; the unit's own colour
                // changes, and is saved, after OnSelected.
                Color32 picked = Front().GetComponent<Image>().color;
                Assert.NotEqual(before, picked);
                Assert.Equal(before, Player.ActiveUnit.Color);
                Game.Run("call ColorPickerForm.OnSelected");
                Assert.Equal((picked, picked), (Player.ActiveUnit.Color, Saved.Units[0].Color));
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void PlayerFormShowsStatsAndBadgesRegistersKeepsTheMultiplayerChoiceAndResetClearsTheSave()
        {
            // The seed creates an existing user account, so the register step below finds that
            // e-mail already taken.
            using (var server = Hangar(s => s.Handle("{request:'create_user',user:{name:'dan@example.com',password:'x',vault:{}}}")))
            {
                BuyFront();
                // Won battles and a badge are set directly; the form shows the count, an earned
                // badge's base is opaque and an unearned one has alpha 0.2.
                Player.WonBattles = 12;
                Player.Badges.Add(Badge.Won10);
                Game.Run("press PlayerStat");
                Game.Run("wait 1");
                Assert.Equal(("Dan", "12"), (Game.Run("get PlayerForm.PlayerName.text"), Game.Run("get PlayerForm.WonBattles.text")));
                Assert.Equal(new[] { 1f, 0.2f }, new[] { Badge.Won10, Badge.Won25 }.Select(b => Engine.FindAll(typeof(BadgeCtrl)).Cast<BadgeCtrl>().Single(c => c.Badge == b).Base.color.a));

                // an e-mail already taken is refused and leaves no register record; another one registers
                Game.Run("call PlayerForm.OnTabClick 3");
                Game.Set("PlayerForm.Email.text", "dan@example.com");
                Game.Set("PlayerForm.Password.text", "secret");
                Game.Run("call PlayerForm.OnRegister");
                Assert.Equal(LangManager.GetText("Error.301"), TitleTests.Note());
                Game.Set("PlayerForm.Email.text", "dan2@example.com");
                Game.Run("call PlayerForm.OnRegister");
                // Registration reaches the server asynchronously, so this waits up to about five
                // seconds for the register document.
                for (int i = 0; i < 500 && !server.DocStores.Documents("register").Any(); i++) Thread.Sleep(10);
                // The register record carries the local player's UserKey.
                Assert.Equal(LocalData.Instance.LocalPlayer.UserKey, (string)server.DocStores.Documents("register").Single()["Userkey"]);

                // Turning multiplayer off is saved at once.
                Game.Set("PlayerForm.Multiplayer.isOn", "false");
                Assert.False(Persistent.Load<CareerMission>(LocalData.Instance.MissionNames[0], false).MultiplayerEnabled);
                // Reset, once confirmed, returns to the Title, clears the player's name and
                // empties the saved units.
                Game.Run("press Reset");
                Game.Run("wait 1");
                Game.Run("press ButtonA");
                Game.Run("wait 1");
                Assert.Equal("Title", Game.Run("scene"));
                Assert.Null(LocalData.Instance.LocalPlayer.Name);
                Assert.Empty(Saved.Units);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void ScoreBoardsOfferAWonRacesPrizeToClaimOtherwiseTheRankWinnersAndTopLists()
        {
            string me = SystemInfo.deviceUniqueIdentifier;
            DateTime now = DateTime.Now, yesterday = now.AddDays(-1);
            using (Hangar(server =>
            {
                // The check document dates the device's last look at the boards to yesterday, and
                // its 300 on yesterday's daily board is the only entry there, so a first-place
                // prize waits on entry.
                server.Handle("{request:'write_docstore',store:'check',document:{uid:'" + me + "',date:'" + yesterday.ToString("s") + "',datebb:'" + now.ToString("s") + "',week:'" + now.ToString("s") + "'}}");
                server.Handle("{request:'register_score',uid:'" + me + "',board:'daily_" + yesterday.ToString("yyyyMMdd") + "',score:300,details:{name:'Dan'}}");
                // Board names are daily_ plus yyyyMMdd, weekly_ plus the year and a two-digit week
                // from ScoreBoard.GetWeek, and level_000; each gets three rival scores.
                foreach (string board in new[] { "daily_" + now.ToString("yyyyMMdd"), "weekly_" + now.Year + ScoreBoard.GetWeek(now).ToString("00"), "level_000" })
                    foreach (string rival in new[] { "Ann:700", "Bob:500", "Cy:300" })
                        server.Handle("{request:'register_score',uid:'" + rival + "',board:'" + board + "',score:" + rival.Split(':')[1] + ",details:{name:'" + rival.Split(':')[0] + "'}}");
            }))
            {
                // The first-place prize; the notification text is $ while it waits to be claimed.
                float stash = Player.Stash, prize = GameMechanics.GetScoreBoardWinnerReward(1);
                Assert.Equal("$", Game.Run("get HangarSceneController.ScoreBoardsNotificationText.text"));
                Game.Run("press ScoreBoardButton");
                Game.Run("wait 1");
                // The reward text takes the ordinal place, yesterday's ordinal day with its month
                // name, and the prize.
                Assert.Equal(string.Format(LangManager.GetText("ScoreBoard.WonDaily"), LangManager.GetOrdinal(1), LangManager.GetOrdinal(yesterday.Day) + " of " + yesterday.ToString("MMMM"), prize),
                             Game.Run("get ScoreBoardForm.RewardText.text"));
                Game.Run("press Claim");
                Game.Run("wait 1");
                // Claiming adds the prize to both the session stash and the saved one.
                Assert.Equal((stash + prize, stash + prize), (Player.Stash, Saved.Stash));

                // The next opening shows the boards only once level scores have arrived, so this
                // waits up to about two seconds.
                for (int i = 0; i < 200 && !ScoreBoard.Instance.LevelScoresAvailable; i++) Thread.Sleep(10);
                Game.Run("press ScoreBoardButton");
                Game.Run("wait 1");
                Assert.True(TitleTests.Live<ScoreBoardFoil>().gameObject.activeSelf);
                // The top rival's 700 appears on the rank panel and heads both the daily and the
                // weekly list.
                Assert.Contains("Ann - 700", TitleTests.Live<RankPanel>().GoldText.text);
                Assert.Contains("01. Ann - 700", Game.Run("get ScoreBoardFoil.DailyList.text"));
                Assert.Contains("01. Ann - 700", Game.Run("get ScoreBoardFoil.WeeklyList.text"));
                // opened again, it shows the one rank panel of a Private once more
                Game.Run("press ScoreBoardFoil");
                Game.Run("wait 1");
                Game.Run("press ScoreBoardButton");
                Game.Run("wait 1");
                // Closing and reopening must not add panels; exactly one RankPanel stays active.
                Assert.Single(Engine.FindAll(typeof(RankPanel)), p => p.gameObject.activeInHierarchy);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void ALowStashOnEnteringTheHangarOffersTheCoinShopWithTheSetChance()
        {
            using (Hangar())
            {
                BuyFront();
                string saved = Application.persistentDataPath + "/defaults18529.data";
                foreach (int chance in new[] { 0, 100 })
                {
                    // no rating request in the way
                    File.WriteAllText(saved, Regex.Replace(File.ReadAllText(saved).Replace("\"RatingReward\":500", "\"RatingReward\":0"), "\"CheckStashChance\":\\d+", "\"CheckStashChance\":" + chance));
                    Defaults.Update();
                    Game.Set("Session.Instance.ActiveMission.Player.Stash", "50");
                    // The Hangar is reloaded with a stash of 50, and the coin shop question is
                    // expected at chance 100 and not at 0.
                    SceneController.Base.LoadScene(Scene.Hangar);
                    Game.Run("wait 2");
                    Assert.Equal(chance == 100, TitleTests.Note() == LangManager.GetText("Hangar.CheckStashQuestion"));
                }
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void MapButtonLoadsTheMapAndFightLoadsTheBattleOfTheNextOpenLevel()
        {
            using (Hangar())
            {
                BuyFront();
                Game.Run("press MapButton");
                // Two frames are stepped before the scene name is read.
                Game.Run("frames 2");
                Assert.Equal("Map", Game.Run("scene"));
            }
            // A second fresh Hangar is needed because the first session has left for the Map.
            using (Hangar())
            {
                BuyFront();
                // A result on level 0 marks it as done, so Fight opens level 1 in Battle with the
                // map tank moving forward.
                Game.Set("Session.Instance.ActiveMission.LevelData[0].Result", "150");
                Game.Run("press FightButton");
                Game.Run("frames 2");
                Assert.Equal(("Battle", 1, Session.MapTankMove.FORWARD), (Game.Run("scene"), Session.Instance.ActiveMission.LevelIndex, Session.Instance.MapTankStatus));
            }
        }
    }
}
