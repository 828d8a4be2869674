/*
 * Drives the game host from the Title and Hangar into the Map scene against a local uplink server,
 * then checks what the map draws and how it reacts: stars, rank, paths, clouds, the tank, panning,
 * clicks on stops, per-level score boards and the way back. ToMap is the shared setup: it starts
 * the server, registers a name, marks the first levels as won and opens the map. Each test then
 * reads the live MapSlice components that Slices gathers. Until keeps frames running while the
 * link and the server's replies arrive on other threads. Every test ends by requiring
 * Engine.Errors to be empty.
 */
using System;
using System.Linq;
using System.Threading;
using Host;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Scenes;
using Scorched.Scenes.Map;
using UnityEngine;
using UnityEngine.UI;
using Wellaren.Uplink;
using Xunit;

namespace Scorched.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, so these tests never use the
    /// shared Engine at the same time as the other "Engine" classes.
    /// </summary>
    [Collection("Engine")]
    public class MapTests
    {
        // The link and the server's replies come on other threads, so frames run until they land.
        static void Until(Func<bool> done) { for (int i = 0; i < 500 && !done(); i++) { Engine.Frame(); Thread.Sleep(10); } Assert.True(done()); }

        /// <summary>
        /// Only active slices count, sorted by level index, so slices[0] is the leftmost visible
        /// level; with the player at level 0 that is level 0, and after a pan it can be level 1.
        /// </summary>
        static MapSlice[] Slices() { return Engine.FindAll(typeof(MapSlice)).Cast<MapSlice>().Where(s => s.gameObject.activeInHierarchy).OrderBy(s => s.Level.Index).ToArray(); }

        /// <summary>
        /// Truncating x and y to ints lets two positions be compared without float noise; z is
        /// dropped.
        /// </summary>
        static (int, int) At(Component part) { return ((int)part.transform.position.x, (int)part.transform.position.y); }

        /// <summary>
        /// The pan tests measure movement as the change in this value.
        /// </summary>
        static float CameraX { get { return Camera.main.transform.position.x; } }

        /// <summary>
        /// The stop's world position becomes a screen pixel through the main camera, truncated to
        /// ints for the "click x y" command, so the click goes through the game's own input path.
        /// </summary>
        static void Click(Component part) { Vector3 p = Camera.main.WorldToScreenPoint(part.transform.position); Game.Run("click " + (int)p.x + " " + (int)p.y); }

        // From the start through Title and Hangar to the Map, the server running; the first levels
        // are won with the stars given, and the player stands at `level`.
        static MapSlice[] ToMap(UplinkServer.Server server, int level, params int[] stars)
        {
            // Port 0 gives a free port, which server.Address then carries into Game.Start.
            server.Start(0);
            // A new save folder means no player or mission from an earlier test is loaded.
            Game.Start(TitleTests.NewSave(), server.Address);
            // Six seconds of game time let the Title scene run before the name is entered.
            Game.Run("wait 6");
            Game.Set("NameSelector.Name.text", "Dan");
            Game.Run("call NameSelector.OnRegisterName");
            // Career mode is started only once the link is open, so the Hangar can reach the
            // server.
            Until(() => Uplink.Instance.Status == Status.Opened);
            Game.Run("call TitleSceneController.StartCareerMode");
            // The map reads the level score boards, so both the Hangar scene and those scores must
            // be there before the map opens.
            Until(() => Game.Run("scene") == "Hangar" && ScoreBoard.Instance.LevelScoresAvailable);
            Mission mission = Session.Instance.ActiveMission;
            // Example: ToMap(server, 1, 2) gives level 0 a result of 100 and two stars; levels
            // past stars.Length are left as they were.
            for (int i = 0; i < stars.Length; i++) { mission.LevelData[i].Result = 100; mission.LevelData[i].StarCount = stars[i]; }
            // LevelIndex is the level the player stands at, so the tank is placed at this level's
            // stop.
            mission.LevelIndex = level;
            Game.Run("call HangarSceneController.OnShowMap");
            // Two frames let the scene load finish before the scene name is read.
            Game.Run("frames 2");
            Assert.Equal("Map", Game.Run("scene"));
            return Slices();
        }

        [Fact]
        public void TheMapShowsTheLevelsAroundThePlayerWithStarsIconsPathsCloudsAndTheTank()
        {
            using (var server = new UplinkServer.Server { Log = false })
            {
                MapSlice[] slices = ToMap(server, 1, 2);
                // With the player at level 1 the visible window still starts at level 0 and holds
                // ten levels.
                Assert.Equal(Enumerable.Range(0, 10), slices.Select(s => s.Level.Index));
                // Disabled renderers read as "off", so this checks that all three star renderers
                // of level 0 are on, with these sprites for two stars.
                Assert.Equal(new[] { "mapstar_1", "mapstar_0", "mapstar_1" }, new[] { slices[0].star1, slices[0].star2, slices[0].star3 }.Select(r => r.enabled ? r.sprite.name : "off"));
                // Level 1 has not been won, so none of its stars show.
                Assert.False(slices[1].star1.enabled || slices[1].star2.enabled || slices[1].star3.enabled);
                // Level 9 promotes: its stop is larger and carries the next rank.
                Assert.Equal(("lance_corporal", 1.3f), (slices[9].rank.enabled ? slices[9].rank.sprite.name : "off", slices[9].stop.transform.localScale.x));
                // Only level 9 carries a rank among the visible slices.
                Assert.DoesNotContain(slices.Take(9), s => s.rank.enabled);
                // Every visible slice shows the "time" challenge sprite and has some battle type
                // sprite.
                Assert.All(slices, s => Assert.Equal(("time", true), (s.challenge.sprite.name, s.battleType.sprite != null)));
                // Each slice but the first has the dotted path from its left neighbour's stop to its own.
                Assert.False(slices[0].path.enabled);
                // Each path sprite is as wide as the x distance between two neighbouring stops
                // (stops 240 apart give a 240 pixel wide sprite), and its texture holds at least
                // one pixel with red 150, the dotted line.
                for (int i = 1; i < 10; i++)
                    Assert.Equal((true, slices[i].GetStopPosition().x - slices[i - 1].GetStopPosition().x, true),
                                 (slices[i].path.enabled, (int)slices[i].path.sprite.rect.width, slices[i].path.sprite.texture.GetPixels32().Any(c => c.r == 150)));
                // Clouds cover the slice eight past the top available level (1): 55% of 13 clouds.
                Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 7 }, slices.Select(s => s.Clouds.GetComponentsInChildren<Cloud>().Length));
                // The tank stands at the stop of LevelIndex 1.
                Assert.Equal(At(slices[1].stop), At(TitleTests.Live<MapTank>()));
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void DragAndKeysPanTheMapAndBackToUnitBringsTheCurrentLevelBack()
        {
            using (var server = new UplinkServer.Server { Log = false })
            {
                // No level won, player at level 0.
                ToMap(server, 0);
                float start = CameraX;
                // 400 of 1280 pixels across a view 2 * 350 * 16 / 9 units wide.
                Game.Run("drag 800 360 400 360");
                // 400 × (11200 / 9) / 1280 ≈ 388.9; a drag to the left moves the camera to the
                // right. The last argument compares to one decimal place.
                Assert.Equal(start + 388.9f, CameraX, 1);
                // The pan moves the window by one level: level 0 is no longer shown and level 10
                // is.
                Assert.Equal(Enumerable.Range(1, 10), Slices().Select(s => s.Level.Index));
                // The tank is hidden after the pan.
                Assert.False(TitleTests.Live<MapTank>().gameObject.activeSelf);
                // One frame of the axis: 350 / KeyboardSpeed 5.
                Game.Run("key RightArrow");
                // 388.9 + 350 / 5 = 458.9.
                Assert.Equal(start + 458.9f, CameraX, 1);

                // The sprite of every drawn path is kept, keyed by its slice, to check later that
                // redrawing destroyed it.
                var paths = Slices().Where(s => s.path.enabled).ToDictionary(s => s, s => s.path.sprite);
                Game.Run("call MapController.OnBackToUnit");
                Game.Run("frames 1");
                // Back to unit puts the camera exactly where it started.
                Assert.Equal(start, CameraX);
                MapSlice[] slices = Slices();
                // a slice drawn again has let its old path's sprite and texture go
                Assert.NotEmpty(slices.Where(s => paths.ContainsKey(s) && s.path.enabled));
                // Unity's == reports a destroyed object as null, so this checks that the old
                // sprite and texture were destroyed, not that the kept references were cleared.
                Assert.All(slices.Where(s => paths.ContainsKey(s) && s.path.enabled), s => Assert.True(paths[s] == null && paths[s].texture == null));
                Assert.Equal(Enumerable.Range(0, 10), slices.Select(s => s.Level.Index));
                // The tank is back at the stop of level 0.
                Assert.Equal(At(slices[0].stop), At(TitleTests.Live<MapTank>()));
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void AClickOnAnOpenStopPlaysThatLevelAndTheTankDrivesThereALockedStopIsRefused()
        {
            using (var server = new UplinkServer.Server { Log = false })
            {
                // Level 0 won with one star and the player at level 0, so level 1 is open and
                // level 2 is locked.
                MapSlice[] slices = ToMap(server, 0, 1);
                Mission mission = Session.Instance.ActiveMission;
                // The stop positions are read now, while the map is loaded; the tank drive is
                // checked against them after the battle.
                var (from, to) = (At(slices[0].stop), At(slices[1].stop));
                // Level 2 is locked: the scene and LevelIndex stay as they were, and a quick note
                // shows the not-available text.
                Click(slices[2].stop);
                Assert.Equal(("Map", 0), (Game.Run("scene"), mission.LevelIndex));
                // The true argument lets GetComponentInChildren also find an inactive Text.
                Assert.Equal(LangManager.GetText("Map.BattleNotAvailable"), TitleTests.Live<Scorched.UI.QuickNote>().GetComponentInChildren<Text>(true).text);

                // a click on an open form in front of the stop stays with the form
                var form = Build.Root<Scorched.UI.Form>("Form", f =>
                {
                    // The "Form" tag and a 100 × 100 collider over the stop let the form catch the
                    // click; its z is one unit less than the stop's.
                    f.gameObject.tag = "Form";
                    f.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
                    f.transform.position = slices[1].stop.transform.position + new Vector3(0, 0, -1);
                });
                // One frame lets the built form start before CallIn opens it.
                Game.Run("frames 1");
                form.CallIn();
                Game.Run("wait 1");
                Click(slices[1].stop);
                // The click landed on the open form, so no battle started and the form is still
                // open.
                Assert.Equal(("Map", true), (Game.Run("scene"), form.gameObject.activeSelf));
                Game.Run("call MapController.CloseAllForm");
                // The wait lets the forms close before the stop is clicked again.
                Game.Run("wait 1");

                Click(slices[1].stop);
                // An open stop starts the Battle at that level and records that the tank is to
                // drive forward.
                Assert.Equal(("Battle", 1, Session.MapTankMove.FORWARD), (Game.Run("scene"), mission.LevelIndex, Session.Instance.MapTankStatus));
                // The battle's end brings the Hangar back (CareerMission.StartScene); the map then
                // shows the tank driving from level 0 to level 1. What the Battle scene logged is not the map's.
                SceneController.Base.LoadScene(Scene.Hangar);
                Game.Run("frames 2");
                // Errors logged by the Battle scene are dropped so the last check only covers the
                // map.
                Engine.Errors.Clear();
                Game.Run("call HangarSceneController.OnShowMap");
                Game.Run("frames 2");
                // Two frames after the map opens the tank is still within 10 units right of level
                // 0's stop, so it starts its drive from there.
                Assert.InRange(TitleTests.Live<MapTank>().transform.position.x, from.Item1, from.Item1 + 10);
                Game.Run("wait 3");
                // Three seconds later the tank stands at level 1's stop and its status is back to
                // STATIONARY.
                Assert.Equal((to, Session.MapTankMove.STATIONARY), (At(TitleTests.Live<MapTank>()), Session.Instance.MapTankStatus));
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void EachSliceShowsTheBestFiveOfItsLevelsBoardFromTheServer()
        {
            using (var server = new UplinkServer.Server { Log = false })
            {
                // Six scores on level 0's board: R0 with 50 up to R5 with 550, since the score is
                // i × 100 + 50.
                for (int i = 0; i < 6; i++)
                    server.Handle("{request:'register_score',uid:'r" + i + "',board:'level_000',score:" + (i * 100 + 50) + ",details:{name:'R" + i + "'}}");
                MapSlice[] slices = ToMap(server, 0);
                // Hidden rows are left out, so an empty board gives an empty array.
                Func<MapSlice, string[]> rows = s => new[] { s.TopScorers.score1, s.TopScorers.score2, s.TopScorers.score3, s.TopScorers.score4, s.TopScorers.score5 }
                                                        .Where(t => t.gameObject.activeSelf).Select(t => t.text).ToArray();
                // The five best in falling order; R0 with 50 is the sixth and is not shown.
                Assert.Equal(new[] { "1. R5 550", "2. R4 450", "3. R3 350", "4. R2 250", "5. R1 150" }, rows(slices[0]));
                // Level 1 has no scores, so all its rows are hidden.
                Assert.Empty(rows(slices[1]));

                // After a won battle the map asks the server again for that level's board.
                server.Handle("{request:'register_score',uid:'r6',board:'level_000',score:999,details:{name:'R6'}}");
                // MapScoreUpdate is set to 0 before going back to the unit; the test relies on
                // this to make slice 0's board load again.
                Session.Instance.MapScoreUpdate = 0;
                Game.Run("call MapController.OnBackToUnit");
                // The new best score of 999 now heads slice 0's board.
                Assert.Equal("1. R6 999", rows(Slices()[0])[0]);
                Assert.Empty(Engine.Errors);
            }
        }

        [Fact]
        public void BackToHangarLoadsTheHangar()
        {
            using (var server = new UplinkServer.Server { Log = false })
            {
                ToMap(server, 0);
                Game.Run("call MapController.OnBackToHangar");
                Game.Run("frames 2");
                // Two frames after OnBackToHangar the Hangar is the loaded scene.
                Assert.Equal("Hangar", Game.Run("scene"));
                Assert.Empty(Engine.Errors);
            }
        }
    }
}
