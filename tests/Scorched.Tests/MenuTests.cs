/*
 * Exercises the game's forms in the Hangar and the Battle: the shop with test purchasing, the
 * pause menu with its confirm questions, the settings and their persistence, the first battle's
 * help and a Hangar card's help, and the admin ground editor. Setup comes from HangarTests.Hangar,
 * HangarTests.BuyFront and BattleTests.ToBattle, and Live from TitleTests (imported statically)
 * finds the running instance of a form or controller. Choose opens the pause menu, picks an entry
 * and answers the confirm form, so the restart, retreat and abort cases share one path. Results
 * are read from Session, LocalData, AudioController, LangManager and Ground.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Scenes.Battle;
using Scorched.Scenes.Battle.Admin;
using Scorched.Scenes.Hangar;
using Scorched.UI;
using Scorched.Units;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Scorched.Tests.TitleTests;

namespace Scorched.Tests
{
    /// <summary>
    /// Shares the "Engine" collection, so it never runs at the same time as the other engine tests.
    /// </summary>
    [Collection("Engine")]
    public class MenuTests
    {
        [Fact]
        public void ShopPurchasesAreDeclinedUnpaidAndOnlyATestsApprovalPays()
        {
            // The Hangar setup lives for the using block and is disposed at its end.
            using (HangarTests.Hangar())
            {
                HangarTests.BuyFront();
                var shop = TitleTests.Live<ShopForm>();
                // The expected products come from the same ShopInfo.json the game reads from its
                // resources.
                var info = JObject.Parse(File.ReadAllText(Path.Combine(Engine.ResourcesPath, "ShopInfo.json")));
                // The stash before any purchase is the baseline for the checks below.
                float stash = Session.Instance.ActiveMission.Player.Stash;

                Game.Run("call HangarSceneController.OnStash");
                Game.Run("wait 1");
                Assert.True(shop.CoinShop.activeSelf);
                // The button amounts must match the JSON entries in order.
                Assert.Equal(info["CoinShop"].Select(p => (string)p["Amount"]), shop.CoinShopButtons.Select(b => b.Amount.text));
                // Earlier errors are dropped so the count below covers only the two purchases.
                Engine.Errors.Clear();
                Game.Run("press Coins2");
                shop.ShowGameShop(null);
                Game.Run("wait 1");
                Game.Run("press BuyGameButton");
                // Neither purchase was approved, so both fail and each logs "Purchasing Failed"
                // once.
                Assert.Equal(2, Engine.Errors.Count(e => e.Contains("Purchasing Failed")));
                Assert.Equal(stash, Session.Instance.ActiveMission.Player.Stash);
                Assert.False(LocalData.Instance.GamePurchased);

                // Approving the CoinShop entry at index 1 and then the game's product completes
                // those purchases.
                UnityPurchasing.ApproveForTest((string)info["CoinShop"][1]["ShopID"]);
                UnityPurchasing.ApproveForTest((string)info["ShopID"]);
                // The stash rises by exactly that entry's Amount.
                Assert.Equal(stash + (float)info["CoinShop"][1]["Amount"], Session.Instance.ActiveMission.Player.Stash);
                // LocalData is updated before GamePurchased is read again.
                LocalData.Update();
                Assert.True(LocalData.Instance.GamePurchased);
            }
        }

        // The pause menu's choice asks the confirm form; No keeps the battle, Yes does it.
        private static ConfirmForm Choose(string choice, bool yes)
        {
            // The pause menu opens first; each choice on it goes through the confirm form.
            Game.Run("press AbortButton");
            Game.Run("wait 0.5");
            Game.Run("press " + choice);
            Game.Run("wait 0.5");
            var confirm = Live<ConfirmForm>();
            Assert.True(confirm.gameObject.activeSelf);
            // ButtonA answers yes and ButtonB answers no.
            Game.Run(yes ? "press ButtonA" : "press ButtonB");
            Game.Run("wait 1");
            // The form is returned so the caller can read the question it asked.
            return confirm;
        }

        [Fact]
        public void ThePauseMenuPausesAsksBeforeEachChoiceAndClosingGoesOn()
        {
            // ToBattle returns the battle's controller, which is later compared with Live to tell
            // whether the battle restarted.
            var c = BattleTests.ToBattle();
            // Five seconds let the battle start before the menu is used.
            Game.Run("wait 5");
            var abort = Live<AbortForm>();
            // a landslide's sound pauses with the battle and goes on after it
            SoundHandle landslide = AudioController.Instance.PlayTimescaleDependantSound(Sound.landslide);
            Game.Run("press AbortButton");
            Game.Run("wait 0.5");
            // Time.time does not advance while timeScale is 0, so after a second of waiting it
            // must still equal this value.
            float time = Time.time;
            // Unit positions are kept to check that nothing moved during the pause.
            Vector3[] units = c.UnitManager.Units.Select(u => u.transform.position).ToArray();
            Game.Run("wait 1");
            Assert.True(abort.gameObject.activeSelf);
            Assert.Equal((0f, time), (Time.timeScale, Time.time));
            // Pressing the same button again closes the menu.
            Game.Run("press AbortButton");
            Game.Run("wait 0.5");
            Assert.False(abort.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            // The landslide sound was neither dropped nor stopped by the pause.
            Assert.True(!landslide.IsExpired && landslide.Player.TimeDependant && landslide.Player.Source.isPlaying);
            Assert.Equal(units, c.UnitManager.Units.Select(u => u.transform.position));
            // Closing the menu carries on with the same battle.
            Assert.Same(c, Live<BattleSceneController>());

            // The ground as "x:y" pairs, to check that a restart rebuilds the same level.
            string level = string.Join(",", Ground.Instance.ControlPoints.Select(p => p.x + ":" + p.y));
            Unit me = c.UnitManager.PlayerUnit;
            float strength = me.Strength.Value;
            // Damage in the battle: the unit's strength drops to 1, and a restart must undo it.
            me.Strength.Value = 1;
            // Answering no keeps the same battle controller.
            Assert.Equal(LangManager.GetText("UI.QuestionRestart"), Choose("Restart", false).Question.text);
            Assert.Same(c, Live<BattleSceneController>());
            Choose("Restart", true);
            // Yes starts a new battle controller on the same ground.
            Assert.NotSame(c, Live<BattleSceneController>());
            Assert.Equal(level, string.Join(",", Ground.Instance.ControlPoints.Select(p => p.x + ":" + p.y)));
            // The mission's unit has its strength from before the damage.
            Assert.Equal(strength, Session.Instance.ActiveMission.Player.Units[0].Strength.Value);

            Assert.Equal(LangManager.GetText("UI.QuestionRetreat"), Choose("Retreat", true).Question.text);
            Assert.Equal("Hangar", Game.Run("scene"));
            // A retreat returns to the Hangar and counts one retreated battle.
            Assert.Equal(1, Session.Instance.ActiveMission.Player.RetreatedBattles);
            Game.Run("call HangarSceneController.OnGoFight");
            // A new battle is started so that abort can be tried.
            Game.Run("wait 5");
            Assert.Equal(LangManager.GetText("UI.QuestionAbort"), Choose("Abort", true).Question.text);
            // Abort goes back to the Title.
            Assert.Equal("Title", Game.Run("scene"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void SettingsSetTheVolumesAndTheLanguageAndKeepThem()
        {
            BattleTests.ToBattle();
            // The save folder is kept so the game can be restarted from it at the end.
            string save = Application.persistentDataPath;
            // The expected texts are read from the same language file the game uses.
            var magyar = JObject.Parse(File.ReadAllText(Path.Combine(Engine.ResourcesPath, "Languages", "magyar.json")));
            var settings = Live<SettingsForm>();
            // a new playlist fades the playing music out; the volume set during the fade holds after it
            AudioController.Instance.PlayMusic(new[] { Music.industrial_cinematic });
            Game.Run("press SettingsButton");
            Game.Run("wait 0.5");
            Assert.True(settings.gameObject.activeSelf);
            // The open settings form pauses the game and shows the default volumes 0.7 and 0.6.
            Assert.Equal((0f, 0.7f, 0.6f), (Time.timeScale, settings.MusicVolume.value, settings.SoundVolume.value));
            Game.Run("set SettingsForm.MusicVolume.value 0.3");
            // Each slider value is set and then its change handler is called.
            Game.Run("call SettingsForm.OnMusicVolumeChanged");
            Game.Run("set SettingsForm.SoundVolume.value 0.2");
            Game.Run("call SettingsForm.OnSoundVolumeChanged");
            Assert.Equal((0.3f, 0.2f), (AudioController.Instance.MusicVolume, AudioController.Instance.SoundVolume));
            // Choosing language 1 switches to magyar; the form then closes by itself and the game
            // resumes.
            Game.Run("set SettingsForm.Languages.value 1");
            Game.Run("wait 0.5");
            Assert.Equal((string)magyar["UI"]["QuestionRetreat"], LangManager.GetText("UI.QuestionRetreat"));
            Assert.False(settings.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Engine.Errors);
            Game.Run("wait 3");
            // After the fade the player's volume is the one set, 0.3.
            Assert.Equal(0.3f, (float)Game.Get("AudioController.MusicPlayer.volume"));
            // asked for again during its fade, it still comes back at the set volume
            AudioController.Instance.PlayMusic(new[] { Music.industrial_cinematic });
            Game.Run("frames 1");
            // A second request one frame into the fade must still end at the set volume.
            AudioController.Instance.PlayMusic(new[] { Music.industrial_cinematic });
            Game.Run("wait 3");
            Assert.Equal(0.3f, (float)Game.Get("AudioController.MusicPlayer.volume"));

            // A new start on the same save folder with no server must load the volumes and the
            // language saved earlier.
            Game.Start(save, TitleTests.NoServer);
            Assert.Equal((0.3f, 0.2f), (AudioController.Instance.MusicVolume, AudioController.Instance.SoundVolume));
            Assert.Equal((string)magyar["Title"]["EmptyNameError"], LangManager.GetText("Title.EmptyNameError"));
        }

        [Fact]
        public void TheFirstBattleShowsItsHelpOnceAndAHangarCardExplainsItself()
        {
            // The first battle opens its help: time stands still and no units exist yet.
            var c = BattleTests.ToBattle();
            // the help that the battle opened is fading out after its tap; the battle waits for it
            Assert.True(c.HelpFoil.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Assert.Null(c.UnitManager.Units);
            // One second later the help is gone, time runs and the units have been made.
            Game.Run("wait 1");
            Assert.False(c.HelpFoil.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.NotEmpty(c.UnitManager.Units);

            // A retreat leads to the Hangar, where the help card is tried.
            Session.Instance.ActiveMission.Retreat();
            Game.Run("wait 1");
            // The Shell weapon gives the prices the help form should show.
            Weapon shell = Session.Instance.ActiveMission.Player.Units[0].Weapons.First(w => w.Name == "Shell");
            // The card's "Help" child is tapped, not the card itself.
            HangarTests.Tap(HangarTests.Card("Shell").transform.Find("Help"));
            Game.Run("wait 1");
            var help = Live<HelpForm>();
            Assert.True(help.gameObject.activeSelf);
            Assert.Equal(("Shell", LangManager.GetText("Card.Shell")), (help.Title.text, help.Description.text));
            // The costs are the next grade's price and the filling price, joined by a line break.
            Assert.Equal(string.Format(LangManager.GetText("Hangar.NextGradePrice"), GameMechanics.GetPriceOfNextGrade(shell)) + "\n"
                + string.Format(LangManager.GetText("Hangar.FillingPrice"), GameMechanics.GetPriceOfFilling(shell)), help.Costs.text);

            // The second battle opens without the help, so the help is shown once.
            Game.Run("call HangarSceneController.OnGoFight");
            Game.Run("wait 1");
            c = Live<BattleSceneController>();
            Assert.False(c.HelpFoil.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.NotEmpty(c.UnitManager.Units);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAdminGroundEditorMovesAddsAndRemovesPointsAndRebuildsTheGroundFromThem()
        {
            var c = BattleTests.ToBattle();
            Game.Run("wait 5");
            // Admin mode is switched on in the pause menu before its Ground button is pressed.
            Game.Run("press AbortButton");
            Game.Run("wait 0.5");
            Game.Run("set AbortForm.AdminMode.isOn true");
            Game.Run("wait 0.5");
            Game.Run("press Ground");
            GroundPoint[] points = c.AdminGround.GetComponentsInChildren<GroundPoint>();
            // One handle for every three control points plus one; for example 30 control points
            // give 11 handles.
            Assert.Equal(Ground.Instance.ControlPointCount / 3 + 1, points.Length);
            // an inner point in view, clear of the units and of its own handles, dragged up
            GroundPoint point = points.Skip(1).First(p => Mathf.Abs(p.transform.position.x) < 500
                && c.UnitManager.Units.All(u => Mathf.Abs(u.transform.position.x - p.transform.position.x) > 50)
                && p.ControlPoint1.transform.localPosition.magnitude > 20 && p.ControlPoint2.transform.localPosition.magnitude > 20);
            // The handle's local position and its screen pixel are kept so the drag can start on
            // the handle.
            Vector3 at = point.transform.localPosition, screen = Camera.main.WorldToScreenPoint(point.transform.position);
            // The ground height at the handle's x before the drag.
            int x = (int)at.x, height = Ground.Instance.GetHeightAt(x);
            // The invariant format keeps a decimal point in the command whatever the culture; 72
            // pixels up is 72 × 700 / 720 = 70 units, as asserted below.
            Game.Run(FormattableString.Invariant($"drag {screen.x} {screen.y} {screen.x} {screen.y + 72}"));
            Game.Run("wait 0.5");
            Assert.Equal(at + new Vector3(0, 70), point.transform.localPosition);

            // Console output is captured while the ground is rebuilt, and stdout is put back
            // before any assert.
            var log = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(log);
            Game.Run("press UpdateGround");
            Console.SetOut(stdout);
            // After the rebuild the ground at that x is within 5 units of 70 above the old height.
            Assert.InRange(Ground.Instance.GetHeightAt(x), height + 65, height + 75);
            // The last line starting with "[" is the JSON array of points that UpdateGround
            // printed.
            string json = log.ToString().Split('\n').Last(l => l.StartsWith("["));
            // The printed points must equal the ground's control points in order.
            Assert.Equal(Ground.Instance.ControlPoints.Select(p => p.x + ":" + p.y), JArray.Parse(json).Select(p => p["x"] + ":" + p["y"]));

            Game.Run("press AddPoint");
            points = c.AdminGround.GetComponentsInChildren<GroundPoint>();
            // Integer division: for example a width of 2000 and 11 handles give a step of 200.
            int step = Ground.Instance.Width / (points.Length - 1);
            // After AddPoint the handles are spread evenly from 0 across the ground's width.
            Assert.Equal(Enumerable.Range(0, points.Length).Select(i => (float)i * step), points.Select(p => p.transform.localPosition.x));
            Game.Run("press RemovePoint");
            // RemovePoint leaves one point fewer than the handles counted after AddPoint.
            Assert.Equal(points.Length - 1, c.AdminGround.ControlPointCount);
            Assert.Empty(Engine.Errors);
        }
    }
}
