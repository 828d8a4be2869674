/*
 * Plays battles to their end through the running game and checks what the end brings: result
 * screen text and stars, stash and saved mission, server score boards, promotion, booty crates and
 * their wheel, defeat, retry, ads and the game shop. Each test opens a scope with ToBattle, which
 * goes through the Hangar into a fight and returns once the battle progress bar is enabled; the
 * using block disposes it. Win, Crate and Shell act on the live BattleSceneController through C,
 * and Saved reloads the first stored mission from disk, so asserts see what was persisted, not
 * only the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviLin.Util;
using Host;
using Newtonsoft.Json.Linq;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Evaluate;
using Scorched.Core.Player;
using Scorched.Scenes.Battle;
using Scorched.Scenes.Map;
using Scorched.Units;
using Scorched.Units.Armament;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Scorched.Tests.TitleTests;

namespace Scorched.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, which these need since they share the
    /// engine, Session and LocalData singletons.
    /// </summary>
    [Collection("Engine")]
    public class BattleEndTests
    {
        /// <summary>From the start, the server stand-in running, through the Hangar (a tank bought)
        /// into the fight, until the battle is on; the level may be set up first.</summary>
        private static UplinkServer.Server ToBattle(Action<Mission> level = null, Action<UplinkServer.Server> seed = null)
        {
            // seed is handed on with the Hangar setup; the score test uses it to register a rival
            // entry before the battle.
            var server = HangarTests.Hangar(seed);
            BattleTests.Fight(level);
            // Until fails the test if the bar is not enabled within 30 seconds.
            Until(() => C.BattleProgress.Base.enabled);
            return server;
        }

        /// <summary>A returning corporal: the first 20 levels won (so the mission reaches level 31),
        /// saved, and the game started again from that save, back to the Hangar.</summary>
        private static void Corporal(Mission mission)
        {
            mission.Player.Rank = Rank.Corporal;
            while (mission.LevelData.Count < 32) mission.LevelData.Add(new LevelData());
            // Only Result is set on the first 20 levels; their star counts keep their defaults.
            for (int i = 0; i < 20; i++) mission.LevelData[i].Result = 100;
            // Saved before the restart, so Game.Start picks up this mission from disk.
            mission.Save(null, true);
            Game.Start(Application.persistentDataPath, Wellaren.Uplink.Uplink.ServerAddress);
            // Waits up to 500 frames, each followed by a 10 ms sleep, for the Uplink connection to
            // open; the loop itself doesn't assert.
            for (int i = 0; i < 500 && Wellaren.Uplink.Uplink.Instance.Status != Wellaren.Uplink.Status.Opened; i++) { Engine.Frame(); System.Threading.Thread.Sleep(10); }
            Game.Run("wait 6");
            Game.Run("call TitleSceneController.StartCareerMode");
            Game.Run("wait 1");
        }

        /// <summary>
        /// Looked up anew on each use, so after a replay C is the new controller, which the retry
        /// test compares against the old one.
        /// </summary>
        private static BattleSceneController C { get { return Live<BattleSceneController>(); } }
        private static MissionPlayer Player { get { return Session.Instance.ActiveMission.Player; } }
        /// <summary>
        /// Read from disk on each use, so every assert on Saved sees the latest save.
        /// </summary>
        private static CareerMission Saved { get { return Persistent.Load<CareerMission>(LocalData.Instance.MissionNames[0], false); } }

        private static void Until(Func<bool> done, int seconds = 30)
        {
            // Two waits of 0.5 s per second: the default 30 allows up to 60. done is checked once
            // more for the assert, so a late success still passes.
            for (int i = 0; i < seconds * 2 && !done(); i++) Game.Run("wait 0.5");
            Assert.True(done());
        }

        /// <summary>A shell of the player's unit, as its shot sets it up.</summary>
        private static Projectile Shell(Unit me)
        {
            // Taken from the object pool with Unit and Weapon set as the player's shot would set
            // them, so hits made with it are the player's.
            Projectile shell = ObjectPool.Instance.Spawn<Projectile>("Shell");
            shell.Unit = me;
            shell.Weapon = me.ActiveWeapon;
            return shell;
        }

        /// <summary>The player's shells hit each enemy until it is wrecked (what a shell's blast
        /// calls on each unit in reach); returns the bonus those hits and kills earn.</summary>
        private static float Win()
        {
            Unit me = C.UnitManager.PlayerUnit;
            Projectile shell = Shell(me);
            foreach (Unit enemy in C.UnitManager.Units.Where(u => u != me))
                while (enemy.Alive && Objective.Instance.Result == Result.Ongoing) enemy.Hit(me, shell, 1f);
            // Bonus is hits × HitPrize + kills × DestroyPrize, from the unit's counters; e.g. 3
            // hits and 1 kill with prizes 10 and 100 give 130.
            return me.StatHits * Defaults.Get<float>("Prizes.HitPrize") + me.StatKills * Defaults.Get<float>("Prizes.DestroyPrize");
        }

        /// <summary>A booty crate dropped and touched by the player's unit (as BoxManager drops
        /// one and the collision hands it over).</summary>
        private static void Crate()
        {
            // Spawned under the BoxManager and given its blower, as a dropped box is.
            Box box = ObjectPool.Instance.Spawn<Box>("Box", C.BoxManager.transform);
            box.BoxBlower = C.BoxManager.BoxBlower;
            box.Drop(BoxType.Booty, 1, 50, false);
            // Hitting the player's unit hands the crate over; two calls give two crates.
            box.Hit(C.UnitManager.PlayerUnit);
        }

        /// <summary>
        /// The result counts as shown once the score board text is non-empty.
        /// </summary>
        private static bool ResultShown() { return C.ResultFoil.ScoreBoardView.Board.text.Length > 0; }

        [Fact]
        public void AVictoryCountsThePrizeIntoTheStashKeepsTheStarsAndOpensTheNextLevel()
        {
            using (ToBattle())
            {
                float stash = Player.Stash;
                // Expected prize: the combat bonus plus the winning prize plus three star prizes
                // for a quick win.
                float prize = Win() + Defaults.Get<float>("Prizes.WinningPrize") + 3 * Defaults.Get<float>("Prizes.StarPrize");
                Until(ResultShown);
                ResultFoil result = C.ResultFoil;
                Assert.Equal(LangManager.GetText("Result.TitleVictory"), result.Title.Main.text);
                Assert.All(new[] { result.ResultStarPanel.Star1, result.ResultStarPanel.Star2, result.ResultStarPanel.Star3 },
                           s => Assert.Same(result.ResultStarPanel.ReachedStar, s.sprite));
                // Both labels use #,##0, e.g. 1234 shows as "1,234".
                Assert.Equal((prize.ToString("#,##0"), (stash + prize).ToString("#,##0")), (result.XPValue.text, result.StashValue.text));
                Assert.Equal(stash + prize, Player.Stash);
                LevelData level = Saved.LevelData[0];
                // The saved level keeps the prize as Result with 3 stars, and the saved stash
                // matches the session's.
                Assert.Equal((prize, 3, stash + prize), (level.Result, level.StarCount, Saved.Player.Stash));
                Assert.Empty(Engine.Errors);

                Game.Run("call ResultFoil.OnHangarClick");
                Game.Run("frames 2");
                Assert.Equal("Hangar", Game.Run("scene"));
                Game.Run("call HangarSceneController.OnShowMap");
                Game.Run("frames 2");
                // Active slices ordered by level index, so slices[1] is the second level.
                MapSlice[] slices = Engine.FindAll(typeof(MapSlice)).Cast<MapSlice>().Where(s => s.gameObject.activeInHierarchy).OrderBy(s => s.Level.Index).ToArray();
                // The next level's stop takes the colour (253,197,76); the level after it doesn't.
                Assert.Equal(new Color32(253, 197, 76, 255), (Color32)slices[1].stop.color);
                Assert.NotEqual(new Color32(253, 197, 76, 255), (Color32)slices[2].stop.color);
                // The won level shows mapstar_1 on each of its three stars.
                Assert.All(new[] { slices[0].star1, slices[0].star2, slices[0].star3 }, r => Assert.Equal("mapstar_1", r.sprite.name));
            }
        }

        [Fact]
        public void TheScoreGoesOnTheServersBoardsAndTheResultShowsThePlayersPlace()
        {
            // A rival scoring 5000 on the battle board is registered first, so the player ranks
            // second there.
            using (var server = ToBattle(seed: s => s.Handle("{request:'register_score',uid:'rival',board:'battle',score:5000,details:{name:'Rex',unit:'Rocket'}}")))
            {
                float prize = Win() + Defaults.Get<float>("Prizes.WinningPrize") + 3 * Defaults.Get<float>("Prizes.StarPrize");
                Until(ResultShown);
                DateTime now = DateTime.Now;
                // Four boards: overall, the first level's, today's, and this week's with its
                // number from GetWeek in two digits.
                foreach (string board in new[] { "battle", "level_000", "daily_" + now.ToString("yyyyMMdd"), "weekly_" + now.Year + Communication.ScoreBoard.GetWeek(now).ToString("00") })
                {
                    // Single fails unless the player's uid appears exactly once on the board.
                    JToken mine = JObject.Parse(server.Handle("{request:'get_topscores',board:'" + board + "',count:10}"))["scores"].Single(r => (string)r["uid"] == Session.Instance.UID);
                    Assert.Equal((prize, "Dan"), ((float)mine["score"], (string)mine["details"]["name"]));
                    if (board == "level_000") Assert.Equal(3, (int)mine["details"]["starcount"]);
                }
                string text = C.ResultFoil.ScoreBoardView.Board.text;
                // The rival's row is plain text indented by two spaces; the player's rows are
                // wrapped in a white colour tag, second with the unit name on one board and first
                // without it on another.
                Assert.Contains("  01. Rex (Rocket) - " + 5000.ToString("n0"), text);
                Assert.Contains("<color=#FFFFFFFF>02. Dan (Tank) - " + prize.ToString("n0") + "</color>", text);
                Assert.Contains("<color=#FFFFFFFF>01. Dan - " + prize.ToString("n0") + "</color>", text);
            }
        }

        [Fact]
        public void WinningTheLastLevelOfARankShowsThePromotionThenTheResult()
        {
            // Index 9 is the last level of the first rank block, as the promotion test's table
            // shows.
            using (ToBattle(m => m.LevelIndex = 9))
            {
                Win();
                // One second after the win the promotion form is up, the result still hidden, and
                // the new rank already saved.
                Game.Run("wait 1");
                Assert.True(C.PromotionForm.gameObject.activeSelf);
                Assert.Equal("LANCE CORPORAL", C.PromotionForm.RankText.text);
                Assert.False(C.ResultFoil.gameObject.activeSelf);
                Assert.Equal(Rank.Lance_Corporal, Saved.Player.Rank);
                // Closing the form lets the result follow.
                Game.Run("call PromotionForm.OnDanke");
                Until(ResultShown);
                Assert.False(C.PromotionForm.gameObject.activeSelf);
                Assert.Equal(LangManager.GetText("Result.TitleVictory"), C.ResultFoil.Title.Main.text);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void AWonCrateSpinsToItsPrizeAndMoreCanBeBoughtUnlessTheStashIsShort()
        {
            using (ToBattle())
            {
                Unit me = C.UnitManager.PlayerUnit;
                Crate();
                Crate();
                // Two crates are collected before the win, so the foil opens them one after
                // another.
                Win();
                Game.Run("wait 3");
                BootyBoxFoil foil = C.BootyFoil;
                Assert.True(foil.BootyCrate.enabled);
                Assert.Equal(LangManager.GetText("Result.HaveBox"), TitleTests.Note());
                // Armour and fuel at 1, so a full service shows as both back at maximum.
                me.Armour.Value = me.Fuel.Value = 1;
                // Seed 3 stops the wheel on Full service; seed 4 below stops it on 50 coins.
                Rnd.SetSeed(3);
                Game.Run("call BootyBoxFoil.OnCrateClick");
                Until(() => foil.BootyButtons.gameObject.activeSelf);
                // The card the wheel stops on is the one with the largest Scale.
                BootyCard stop = foil.BootyWheel.GetComponentsInChildren<BootyCard>().OrderBy(k => k.Scale).Last();
                Assert.Equal("Full service", stop.Value.text);
                Assert.Equal((me.Armour.Maximum, me.Fuel.Maximum), (me.Armour.Value, me.Fuel.Value));
                // the second crate is opened with the button that says so
                Assert.Equal(LangManager.GetText("Result.OpenBox"), foil.ContinueButtonText.text);
                Game.Run("call BootyBoxFoil.OnContinueClick");
                Game.Run("wait 1");
                Assert.True(foil.BootyCrate.enabled);
                // The result stays hidden while a crate is waiting.
                Assert.False(C.ResultFoil.gameObject.activeSelf);
                Game.Run("call BootyBoxFoil.OnCrateClick");
                Until(() => foil.BootyButtons.gameObject.activeSelf);
                // After the last crate the button reads Continue instead of Open.
                Assert.Equal(LangManager.GetText("Result.ButtonContinue"), foil.ContinueButtonText.text);

                float stash = Player.Stash;
                Game.Run("call BootyBoxFoil.OnBuyMoreBootyClick");
                // The price is taken at once, before the bought crate is opened.
                Assert.Equal(stash - Defaults.Get<float>("Booty.Price"), Player.Stash);
                Game.Run("wait 1");
                Assert.True(foil.BootyCrate.enabled);
                Rnd.SetSeed(4);
                Game.Run("call BootyBoxFoil.OnCrateClick");
                Until(() => foil.BootyButtons.gameObject.activeSelf);
                stop = foil.BootyWheel.GetComponentsInChildren<BootyCard>().OrderBy(k => k.Scale).Last();
                Assert.Equal("50", stop.Value.text);
                // Net effect of the buy: minus the price, plus the 50 won.
                Assert.Equal(stash - Defaults.Get<float>("Booty.Price") + 50, Player.Stash);

                // One coin short of the price: a note refuses the buy and the stash is unchanged.
                Player.Stash = Defaults.Get<float>("Booty.Price") - 1;
                Game.Run("call BootyBoxFoil.OnBuyMoreBootyClick");
                Assert.Equal(LangManager.GetText("BuyForm.NotEnoughCoins"), TitleTests.Note());
                Assert.Equal(Defaults.Get<float>("Booty.Price") - 1, Player.Stash);
                Game.Run("call BootyBoxFoil.OnContinueClick");
                Until(ResultShown);
                Assert.False(foil.gameObject.activeSelf);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void ADefeatShowsItsSequenceCountsTheLossAndPaysNothing()
        {
            using (ToBattle())
            {
                float stash = Player.Stash;
                Unit me = C.UnitManager.PlayerUnit;
                while (me.Alive) me.Crash(1f);
                Until(ResultShown);
                Assert.Equal(LangManager.GetText("Result.TitleDefeat"), C.ResultFoil.Title.Main.text);
                Assert.Equal(("0", stash.ToString("#,##0")), (C.ResultFoil.XPValue.text, C.ResultFoil.StashValue.text));
                // Saved: one loss, no win, stash unchanged.
                Assert.Equal((1, 0, stash), (Saved.Player.LostBattles, Saved.Player.WonBattles, Saved.Player.Stash));
                Assert.False(Saved.LevelData[0].Accomplished);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void RetryReplaysTheLevelAndTheHangarButtonGoesThroughAnAdWhenOneIsDue()
        {
            // a corporal sees an ad after every AdCounterDefault-th victory, the first after the second
            using (ToBattle(Corporal))
            {
                // Ground control points joined as x:y pairs; the same string after the replay
                // means the same terrain was rebuilt.
                string Layout() { return string.Join(",", Scorched.Scenes.Battle.Ground.Instance.ControlPoints.Select(p => p.x + ":" + p.y)); }
                string layout = Layout();
                int index = Session.Instance.ActiveMission.LevelIndex;
                BattleSceneController first = C;
                Win();
                Until(ResultShown);
                Game.Run("call ResultFoil.OnReplayClick");
                Game.Run("frames 2");
                // Replay reloads Battle at the same level index with the same layout, under a new
                // controller.
                Assert.Equal(("Battle", index, layout), (Game.Run("scene"), Session.Instance.ActiveMission.LevelIndex, Layout()));
                Assert.NotSame(first, C);

                // Waits for the replayed battle to start; this second victory is the one that
                // makes an ad due.
                Game.Run("wait 4");
                Win();
                Until(ResultShown);
                float stash = Player.Stash;
                Game.Run("call ResultFoil.OnHangarClick");
                Game.Run("frames 2");
                Assert.Equal("Ads", Game.Run("scene"));
                Game.Run("wait 2.5");
                Assert.Equal("Hangar", Game.Run("scene"));
                // The Hangar button went through the ad, so its reward is paid on top of the
                // stash.
                Assert.Equal(stash + Defaults.Get<float>("Defaults.AdsReward"), Player.Stash);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void StarsCountTheTimeLeftAndADefeatPaysItsHitsButNoWinningOrStarBonus()
        {
            using (ToBattle())
            {
                BattleProgress progress = C.BattleProgress;
                float max = progress.MaxValue;
                // Progress from full down to nearly nothing: 3 stars at full and at half, 2 just
                // below half, 1 just below a quarter and at 0.05, none at 0.04.
                int[] stars = new[] { max, max * 0.5f, max * 0.5f - 0.1f, max * 0.25f - 0.1f, 0.05f, 0.04f }
                    .Select(v => { progress.Value = v; return Objective.Instance.Challenge.GetStarCount(); }).ToArray();
                Assert.Equal(new[] { 3, 3, 2, 1, 1, 0 }, stars);

                // Back to full time before the defeat part.
                progress.Value = max;
                float stash = Player.Stash;
                Unit me = C.UnitManager.PlayerUnit;
                // One weak hit on an enemy earns one HitPrize; the defeat then adds neither the
                // winning nor a star prize.
                C.UnitManager.Units.First(u => u != me).Hit(me, Shell(me), 0.1f);
                while (me.Alive) me.Crash(1f);
                Until(ResultShown);
                Assert.Equal((stash + Defaults.Get<float>("Prizes.HitPrize"), 1), (Player.Stash, Player.LostBattles));
            }
        }

        [Fact]
        public void ThePromotionComesOnTheLastLevelOfEachRankBlockAndNeverLowersTheRank()
        {
            // Rank and promotion come from the level index alone: 8 Private with no promotion, 9
            // Lance Corporal promoting, 10 Lance Corporal not, 19 Corporal promoting.
            Assert.Equal(new[] { (Rank.Private, false), (Rank.Lance_Corporal, true), (Rank.Lance_Corporal, false), (Rank.Corporal, true) },
                         new[] { 8, 9, 10, 19 }.Select(i => new LevelData { Index = i }).Select(l => (l.Rank, l.Promoting)));
            // level 8 won, the fight goes on to level 9
            using (ToBattle(m => { m.LevelIndex = 8; Corporal(m); }))
            {
                // Level 9 promotes, yet the corporal already ranks higher, so no form appears and
                // the saved rank stays Corporal.
                Assert.True(Session.Instance.ActiveMission.ActiveLevelData.Promoting);
                Win();
                Until(ResultShown);
                Assert.False(C.PromotionForm.gameObject.activeSelf);
                Assert.Equal(Rank.Corporal, Saved.Player.Rank);
            }
        }

        [Fact]
        public void EachWheelPrizeIsAppliedByItsClassCoinsToTheStashRefillsToTheUnit()
        {
            using (ToBattle())
            {
                Crate();
                Win();
                Game.Run("wait 3");
                Unit me = C.UnitManager.PlayerUnit;
                Amount[] parts = { me.Armour, me.Fuel, me.Parachute, me.ActiveWeapon.Ammo };
                Amount[] others = me.Weapons.Where(w => w != me.ActiveWeapon).Select(w => w.Ammo).ToArray();
                var seen = new HashSet<string>();
                var shown = new List<string>();
                // 300 seeds, so every prize kind turns up; each round first sets every amount one
                // below its maximum, so a refill shows.
                for (int seed = 0; seed < 300; seed++)
                {
                    foreach (Amount a in parts.Concat(others)) a.Value = a.Maximum - 1;
                    float stash = Player.Stash;
                    Rnd.SetSeed(seed);
                    Game.Run("call BootyBoxFoil.OnCrateClick");
                    shown.AddRange(C.BootyFoil.BootyWheel.GetComponentsInChildren<BootyCard>().Select(k => k.Value.text));
                    // Key is the stash gain, then A, F, P, a for armour, fuel, parachute and
                    // active ammo at maximum, and o when every other weapon's ammo is full; e.g.
                    // "0:F" is a fuel refill and "50:" fifty coins.
                    seen.Add((Player.Stash - stash) + ":" + string.Concat(parts.Select((a, i) => a.Value == a.Maximum ? "AFPa"[i].ToString() : ""))
                             + (others.Length > 0 && others.All(a => a.Value == a.Maximum) ? "o" : ""));
                }
                // Exactly ten outcomes: five coin sums, four single refills, and full service,
                // which also fills other weapons when there are any.
                Assert.Equal(new[] { "25:", "50:", "100:", "500:", "1000:", "0:A", "0:F", "0:P", "0:a", "0:AFPa" + (others.Length > 0 ? "o" : "") }.OrderBy(k => k), seen.OrderBy(k => k));
                // the cards around the prize are drawn from the whole catalogue, its last entry too:
                // that one shows no more rarely than the rarest other
                string last = (string)JObject.Parse(Resources.Load<TextAsset>("BootyPrizes").text)["Prizes"].Last["Label"];
                var shownCounts = shown.GroupBy(k => k).ToDictionary(g => g.Key, g => g.Count());
                Assert.True(shownCounts[last] >= shownCounts.Where(k => k.Key != last).Min(k => k.Value));
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void PassTurnGoesToTheEnemyAndTheGameShopAfterAVictoryDeclinedGoesThroughAnAdApprovedToTheHangar()
        {
            // a victory, "without ads" on the result, the game shop's buy button pressed: declined
            void WinAndBuyTheGame()
            {
                Win();
                Until(ResultShown);
                // Cleared so the declined payment is the only error counted.
                Engine.Errors.Clear();
                Game.Run("call ResultFoil.OnWithoutAdsClick");
                Game.Run("wait 1");
                Assert.Equal("", Game.Run("press BuyGameButton"));
                Assert.Single(Engine.Errors, e => e.Contains("PaymentDeclined"));
            }
            using (ToBattle())
            {
                Unit me = BattleTests.PlayerTurn(C);
                // Passing ends the player's turn.
                Assert.Equal("", Game.Run("press PassTurnButton"));
                Assert.False(me.Active);

                WinAndBuyTheGame();
                // Closing the shop after the declined buy leads through the Ads scene to the
                // Hangar, the game still not purchased.
                Game.Run("call ShopForm.CallOut");
                Game.Run("wait 1");
                Assert.Equal("Ads", Game.Run("scene"));
                Game.Run("wait 3");
                Assert.Equal(("Hangar", false), (Game.Run("scene"), LocalData.Instance.GamePurchased));

                Game.Run("call HangarSceneController.OnGoFight");
                // Back into a fight for the second buy.
                Until(() => Game.Run("scene") == "Battle" && C.BattleProgress.Base.enabled);
                WinAndBuyTheGame();
                // Approved this time: the game is marked purchased and the Hangar follows.
                UnityPurchasing.ApproveForTest(C.ShopForm.BuyGameButton.ShopId);
                Game.Run("wait 1");
                Assert.Equal(("Hangar", true), (Game.Run("scene"), LocalData.Instance.GamePurchased));
            }
        }
    }
}
