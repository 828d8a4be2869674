/*
 * Plays the game end to end into its battle scene and checks what follows. It covers level layout,
 * landing, shots and craters, weapon switching, driving, opponents' turns, turn order, boxes,
 * challenges, blast damage and ground outlines. Most tests reach a battle through ToBattle, which
 * starts a new save, passes Title and the Hangar, and seeds the random source once the battle is
 * loaded. Fire, DoubleTap and PlayerTurn then feed drags, clicks and game-time waits through
 * Game.Run script commands. Heights, Altitude, Flying and Landed read state back from the Ground
 * singleton and the engine's object list, and each test checks that Engine.Errors stays empty.
 */
using System;
using System.Linq;
using CyviLin.Util;
using Host;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Evaluate;
using Scorched.Scenes.Battle;
using Scorched.Units;
using Scorched.Units.Armament;
using UnityEngine;
using Xunit;
using static Scorched.Tests.TitleTests;
using Ground = Scorched.Scenes.Battle.Ground;

namespace Scorched.Tests
{
    /// <summary>
    /// xUnit never runs two tests of one collection in parallel, which matters here because every
    /// test drives the static Game and the Session singleton.
    /// </summary>
    [Collection("Engine")]
    public class BattleTests
    {
        /// <summary>From the start through Title and the Hangar (a tank bought) to the fight; the
        /// level may be set up first. The battle's own draws are seeded so a test replays.</summary>
        public static BattleSceneController ToBattle(Action<Mission> level = null, int seed = 1, Action<Level> battle = null)
        {
            // A new save on every call keeps purchases and won battles from an earlier test out of
            // this one; NewSave, ToHangar, NoServer and Live come from TitleTests through the
            // static using.
            Game.Start(NewSave(), TitleTests.NoServer);
            ToHangar();
            return Fight(level, seed, battle);
        }

        /// <summary>From the Hangar: the tank in front bought, the level set up, the fight on, its
        /// help closed.</summary>
        public static BattleSceneController Fight(Action<Mission> level = null, int seed = 1, Action<Level> battle = null)
        {
            // Buying and confirming the tank in front gives the mission a unit to send, and the
            // one-second wait lets that settle before the level hook edits the mission.
            Game.Run("call BuyForm.OnBuyClick");
            Game.Run("call ConfirmForm.OnClickButtonA");
            Game.Run("wait 1");
            // Runs before OnGoFight so mission changes, such as LevelIndex or a weapon's grade,
            // decide what the battle loads.
            level?.Invoke(Session.Instance.ActiveMission);
            Game.Run("call HangarSceneController.OnGoFight");
            // The two frames let the battle scene start, so the battle hook edits the ActiveLevel
            // actually being fought.
            Game.Run("frames 2");
            battle?.Invoke(Session.Instance.ActiveMission.ActiveLevel);
            // Seeded only after the level is built, so the seed governs later draws such as AI and
            // box rolls but not the layout. The first test relies on this: seeds 1 and 2 give the
            // same layout.
            Rnd.SetSeed(seed);
            Game.Run("call HelpFoil.OnHelpClick");
            return Live<BattleSceneController>();
        }

        /// <summary>Waits (at most a minute) until the player's unit, landed, has the turn.</summary>
        internal static Unit PlayerTurn(BattleSceneController c)
        {
            // Up to 120 half-second waits, one minute in all; the 6-second floor covers the
            // parachute descent, which the first test sees finish within about 5.5 seconds.
            for (int i = 0; i < 120 && !(Time.timeSinceLevelLoad > 6f && c.UnitManager.PlayerUnit.Active); i++) Game.Run("wait 0.5");
            // If the minute runs out, this fails the test instead of returning a unit that does
            // not have the turn.
            Assert.True(c.UnitManager.PlayerUnit.Active);
            return c.UnitManager.PlayerUnit;
        }

        /// <summary>
        /// Game.Drag and the click commands take screen pixels, so world points go through the main
        /// camera first.
        /// </summary>
        private static Vector3 Screen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

        /// <summary>Press on the unit, drag back from it (away from the target), release: the shot
        /// leaves at 40 degrees with the speed that reaches the target (gravity 15 x 9.81).</summary>
        private static float Fire(Unit unit, Vector3 target)
        {
            // True when the target and the unit's facing lie on opposite sides. The drag then ends
            // 50 units on the far side of the target, pulling away from it, and half a second lets
            // the turn finish.
            if ((target.x > unit.transform.position.x) != (unit.Direction == Unit.UnitDirection.Right))
            {
                // turned towards the target first
                Game.Drag(Screen(unit.transform.position + new Vector3(0, 10)), Screen(unit.transform.position + new Vector3(target.x > unit.transform.position.x ? -50 : 50, -20)));
                Game.Run("wait 0.5");
            }
            // The muzzle, not the unit's origin, is where the shell leaves, so the reach is
            // measured from there.
            Vector3 muzzle = unit.Muzzle.transform.position;
            float dx = Mathf.Abs(target.x - muzzle.x), dy = target.y - muzzle.y;
            float cos = Mathf.Cos(40f * Mathf.Deg2Rad), sin = Mathf.Sin(40f * Mathf.Deg2Rad);
            // From dy = dx·tanθ − g·dx²/(2v²cos²θ) solved for v, with g = 9.81 × 15 and θ = 40°.
            // Example: dx 200, dy 0 gives v² = 147.15 × 40000 / (2 × 0.766 × 128.6) ≈ 29878, so v
            // ≈ 172.9, whose range v²·sin80°/g is 200. The target must lie below the 40° line from
            // the muzzle, or the root is of a negative number.
            float speed = Mathf.Sqrt(9.81f * 15f * dx * dx / (2f * cos * (dx * sin - dy * cos)));
            // The drag vector points opposite the shot and is scaled by 1/(5 × the unit's shoot
            // power modifier). The second test confirms the shot then leaves at this speed to
            // within a fiftieth.
            Vector3 back = new Vector3(target.x > muzzle.x ? -cos : cos, -sin) * speed / (5f * unit.GetShootPowerModifier());
            // The press starts 10 units above the unit so it lands on it, and the release point is
            // measured from the weaponry, not the muzzle.
            Game.Drag(Screen(unit.transform.position + new Vector3(0, 10)), Screen(unit.Weaponry.transform.position + back));
            // Returned so callers can compare it with the launched body's velocity.
            return speed;
        }

        /// <summary>How high the unit's base is above the highest ground under it.</summary>
        private static float Altitude(Unit unit)
        {
            // The unit's local x is used as a ground column index. The base spans half columns on
            // each side, e.g. BaseWidth 40 gives 41 columns from x−20 to x+20.
            int x = (int)unit.transform.localPosition.x, half = unit.BaseWidth / 2;
            // The ground object's world y is subtracted because GetHeightAt is in ground
            // coordinates. The result is negative when the base sits below the highest column
            // under it.
            return unit.transform.position.y - Ground.Instance.transform.position.y - Enumerable.Range(x - half, 2 * half + 1).Max(Ground.Instance.GetHeightAt);
        }

        /// <summary>
        /// One height per ground column from 0 to Width−1; before and after snapshots of it are
        /// compared element by element.
        /// </summary>
        private static int[] Heights()
        {
            return Enumerable.Range(0, Ground.Instance.Width).Select(Ground.Instance.GetHeightAt).ToArray();
        }

        /// <summary>A projectile in flight (fired by the unit, if one is given).</summary>
        private static Projectile Flying(Unit by = null)
        {
            // Only active objects whose bodies are simulated count. Null means nothing is flying,
            // which the wait loops use to tell when a shot has ended.
            return Engine.FindAll(typeof(Projectile)).Cast<Projectile>().FirstOrDefault(p => p.gameObject.activeInHierarchy && p.body.simulated && (by == null || p.Unit == by));
        }

        /// <summary>
        /// Checks that a level's layout is fixed by the level itself and that units arrive by
        /// parachute.
        /// </summary>
        [Fact]
        public void TheLevelComesFromItsSeedAndTheUnitsParachuteOntoTheGround()
        {
            // Joins everything level generation decides into one string: control points, a sample
            // height, wind, cloud count, sun tail, star field, and each unit's name, type and
            // owner.
            string Layout(BattleSceneController c)
            {
                Level level = Session.Instance.ActiveMission.ActiveLevel;
                return string.Join(",", Ground.Instance.ControlPoints.Select(p => p.x + ":" + p.y)) + Ground.Instance.GetHeightAt(500)
                    + c.Wind + c.CloudManager.transform.childCount + c.Sun.Tail.enabled + c.StarManager.gameObject.activeSelf
                    + string.Join(",", level.Units.Select(u => u.Name + u.Type + u.Owner));
            }
            var first = ToBattle();
            Game.Run("wait 1");
            Level level = Session.Instance.ActiveMission.ActiveLevel;
            // One cloud object per cloud in the level, and the sun's tail shows only when the
            // level defines no stars.
            Assert.Equal(level.Clouds.Count, first.CloudManager.transform.childCount);
            Assert.Equal(level.Stars == null, first.Sun.Tail.enabled);
            // level 0 is calm: no wind blows, so none has a speed
            Assert.Equal((Wind.Direction.None, 0f), (first.Wind.direction, first.Wind.speed));
            // The player's unit comes first in the list, and every other unit belongs to the AI.
            Assert.True(level.Units.Count > 1 && level.Units.Skip(1).All(u => u.Owner == Owner.AI));
            Assert.All(first.UnitManager.Units, u =>
            {
                // One second in, every unit is still more than 10 above the ground under its
                // parachute.
                Assert.True(Altitude(u) > 10);
                Assert.True(u.GetComponentInChildren<Scorched.Units.Parachute>().Opened);
            });
            Game.Run("wait 0.5");
            Assert.Equal(LangManager.GetText("Challenge.Challenge"), first.ChallengeText.GetComponent<UnityEngine.UI.Text>().text);
            Game.Run("wait 4");
            Assert.All(first.UnitManager.Units, u =>
            {
                Assert.InRange(Altitude(u), -1f, 3f);
                // The true argument includes inactive children, so a parachute that is switched
                // off after landing is still found and checked as closed.
                Assert.False(u.GetComponentInChildren<Scorched.Units.Parachute>(true).Opened);
            });
            BattleProgress progress = first.BattleProgress;
            Assert.True(progress.Base.enabled);
            // The bar's stars sit on a 400-wide span starting at −200. With level 0's time marks
            // (0.05, 11.25, 22.5 of 45), 11.25/45 = 0.25 gives −100 and 22.5/45 = 0.5 gives 0.
            Assert.Equal(new[] { -200f + 400f * 0.05f / progress.MaxValue, -100f, 0f }, new[] { progress.Star1, progress.Star2, progress.Star3 }.Select(s => s.transform.localPosition.x), (a, b) => Mathf.Abs(a - b) < 0.01f);
            string layout = Layout(first);
            Assert.Empty(Engine.Errors);

            // A new game with a different seed must produce the identical layout string.
            Assert.Equal(layout, Layout(ToBattle(seed: 2)));
        }

        /// <summary>
        /// Covers aiming limits, launch angle and speed, the crater and damage of a shot, and
        /// touches on a player's wreck.
        /// </summary>
        [Fact]
        public void AShotFliesFromTheMuzzleDigsACraterAndHurtsWhatItHits()
        {
            var c = ToBattle();
            Unit me = PlayerTurn(c);
            Unit enemy = c.UnitManager.Units.First(u => u != me);
            // with the trajectory shown (a private's levels), an aim out of the gun's limits shows
            // none and fires nothing
            LineRenderer trajectory = me.Weaponry.GetComponent<LineRenderer>();
            // Dragging behind the unit, opposite its facing, aims forward.
            float back = me.Direction == Unit.UnitDirection.Right ? -1 : 1;
            Input.SetMousePosition(Screen(me.transform.position + new Vector3(0, 10)));
            Input.SetMouseButton(0, true);
            Game.Run("frames 1");
            Input.SetMousePosition(Screen(me.Weaponry.transform.position + new Vector3(back * 60, -50)));
            Game.Run("frames 1");
            // 60 back and 50 down from the weaponry is a valid aim, and the trajectory preview has
            // 100 points.
            Assert.Equal(100, trajectory.positionCount);
            Input.SetMousePosition(Screen(me.Weaponry.transform.position + new Vector3(back * 30, 80)));
            Game.Run("frames 1");
            // 30 back and 80 above the weaponry is out of the gun's limits: the preview empties,
            // and the release that follows fires nothing.
            Assert.Equal(0, trajectory.positionCount);
            Input.SetMouseButton(0, false);
            Game.Run("frames 1");
            Assert.Null(Flying());

            // first at the ground in front of the enemy, then (next turn) at the enemy
            int x = (int)enemy.transform.localPosition.x + (me.transform.position.x < enemy.transform.position.x ? -60 : 60);
            int[] before = Heights();
            // TransformPoint turns the column and its height into the world point that Fire
            // expects.
            float speed = Fire(me, Ground.Instance.transform.TransformPoint(new Vector3(x, before[x])));
            Projectile shell = Flying();
            // One round spent from 50.
            Assert.Equal(49, me.ActiveWeapon.Ammo.Value);
            // With a precision of 1, the angle must round to 40.0 at one decimal place.
            Assert.Equal(40f, Mathf.Atan2(shell.body.velocity.y, Mathf.Abs(shell.body.velocity.x)) * Mathf.Rad2Deg, 1);
            Assert.Equal(speed, shell.body.velocity.magnitude, speed / 50f);
            Assert.InRange(Vector2.Distance(shell.transform.position, me.Muzzle.transform.position), 0f, 10f);
            while (Flying() != null) Game.Run("frames 1");
            // The extra second gives the crater time to settle before heights are read.
            Game.Run("wait 1");
            int[] after = Heights();
            // Columns that ended lower than before the shot are the crater.
            int[] dug = Enumerable.Range(0, after.Length).Where(i => after[i] < before[i]).ToArray();
            Assert.InRange(dug.Length, 6, 25);
            Assert.InRange(dug.Max() - dug.Min(), 5, 25);
            Assert.InRange(dug.Average(), x - 30, x + 30);
            // 60 columns away, the enemy's armour is untouched at 100.
            Assert.Equal(100, enemy.Armour.Value);

            PlayerTurn(c);
            // Strength is set to 1 so that any hit destroys the enemy.
            enemy.Strength.Value = 1;
            Fire(me, enemy.transform.position + new Vector3(0, 10));
            while (Flying() != null) Game.Run("frames 1");
            Assert.True(enemy.Armour.Value < 100);
            Assert.False(enemy.Alive);
            Assert.True(enemy.Wreckage.activeSelf);
            Assert.False(enemy.Components.activeSelf);
            Assert.Empty(Engine.Errors);

            // a touch held on a destroyed unit of the player's, while another of theirs fights
            // on, does not take the wreck up to aim (nor zoom in on it)
            c = ToBattle(m => m.LevelIndex = 4, battle: level => level.Units[2].Owner = Owner.Player);
            Game.Run("wait 6");
            Unit wreck = c.UnitManager.Units.Last(u => u.IsPlayerControlled);
            // The first hard landing takes all the armour and the second destroys the unit, as the
            // star-marks test shows.
            wreck.Crash(10);
            wreck.Crash(10);
            Assert.False(wreck.Alive);
            float size = Camera.main.orthographicSize;
            Vector2 on = Screen(wreck.transform.position + new Vector3(0, 10));
            Input.SetTouches(new Touch { position = on, phase = TouchPhase.Began });
            Game.Run("frames 1");
            Input.SetTouches(new Touch { position = on, phase = TouchPhase.Stationary });
            Game.Run("wait 1");
            // The camera's zoom is unchanged after a second of holding.
            Assert.Equal(size, Camera.main.orthographicSize);
            Input.SetTouches(new Touch { position = on, phase = TouchPhase.Ended });
            Game.Run("frames 1");
            // An empty touch list clears input, so later frames see no finger down.
            Input.SetTouches();
            Assert.Null(Flying());
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Covers switching weapons with the selector, an empty weapon failing to fire, and the
        /// selector with two of the player's units.
        /// </summary>
        [Fact]
        public void TheSelectorSwitchesWeaponsAndAnEmptyOneDoesNotFire()
        {
            // a second weapon bought in the Hangar (its grade raised from 0) with one round
            var c = ToBattle(m => { Weapon big = m.Player.ActiveUnit.Weapons[1]; big.Grade++; big.Ammo.Value = 1; });
            Unit me = PlayerTurn(c);
            Unit enemy = c.UnitManager.Units.First(u => u != me);
            Assert.Equal(new[] { "Shell", "Big Shell" }, me.Weapons.Select(w => w.Name));
            // panning sideways by key leaves the roller still
            Game.Run("key LeftArrow");
            Assert.Equal("Shell", me.ActiveWeapon.Name);
            Game.Run("key DownArrow");
            Assert.Equal("Big Shell", me.ActiveWeapon.Name);
            Assert.Equal("Big Shell", c.Dashboard.WeaponSelector.WeaponName.text);
            Fire(me, enemy.transform.position);
            // The pooled projectile's name identifies the weapon that fired it.
            Assert.Equal("BigShell", Flying().name);
            Assert.Equal(0, me.ActiveWeapon.Ammo.Value);
            Assert.Equal(0, c.Dashboard.WeaponSelector.Ammunition.Percent);
            while (Flying() != null) Game.Run("frames 1");

            PlayerTurn(c);
            // With Big Shell empty, the drag launches nothing and the turn stays with the player.
            Fire(me, enemy.transform.position);
            Assert.Null(Flying());
            Assert.True(me.Active);
            // DownArrow from the last of two weapons wraps back to the first.
            Game.Run("key DownArrow");
            Assert.Equal("Shell", me.ActiveWeapon.Name);
            float shells = me.ActiveWeapon.Ammo.Value;
            Fire(me, enemy.transform.position);
            Assert.Equal("Shell", Flying().name);
            Assert.Equal(shells - 1, me.ActiveWeapon.Ammo.Value);
            Assert.Empty(Engine.Errors);

            // two units of the player's with all their weapons: the roller steps on from the weapon
            // of the unit whose turn it is
            c = ToBattle(m => m.Player.ActiveUnit.Weapons[1].Grade++, battle: level => { level.Units[1].Owner = Owner.Player; level.Units[1].Weapons.ForEach(w => w.Grade = Math.Max(w.Grade, 1)); });
            // The level hook buys Big Shell for the player's unit, and the battle hook gives unit
            // 1 to the player with every weapon raised to at least grade 1.
            Unit first = PlayerTurn(c);
            Game.Run("key DownArrow");
            Assert.Equal("Big Shell", first.ActiveWeapon.Name);
            Game.Run("call BattleSceneController.OnClickPassTurn");
            Unit second = c.UnitManager.Units.Single(u => u.Active);
            Assert.NotEqual(first, second);
            // After the pass, the selector shows the new active unit's first weapon, not the first
            // unit's Big Shell.
            Assert.Equal(second.Weapons[0].Name, c.Dashboard.WeaponSelector.WeaponName.text);
            Game.Run("wait 0.5");
            Game.Run("key DownArrow");
            Assert.Equal(second.Weapons[1].Name, second.ActiveWeapon.Name);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Two clicks in a row at one screen point make the double tap that orders a drive.
        /// </summary>
        private static void DoubleTap(Vector3 world)
        {
            Vector3 at = Screen(world);
            Game.Run($"click {at.x} {at.y}");
            Game.Run($"click {at.x} {at.y}");
        }

        /// <summary>
        /// Covers driving by double tap, fuel use and running dry, panning, the minimap, passing
        /// the turn, and a climb that is too steep.
        /// </summary>
        [Fact]
        public void ADoubleTapDrivesOnFuelPanningAndTheMinimapMoveTheViewAndTheTurnIsPassed()
        {
            var c = ToBattle();
            Unit me = PlayerTurn(c);
            // side points toward the middle of the ground, so a 100-unit drive stays on the map.
            float start = me.transform.position.x, fuel = me.Fuel.Value, side = start < 0 ? 1 : -1;
            DoubleTap(me.transform.position + new Vector3(side * 100, 150));
            Game.Run("wait 6");
            Assert.Equal(start + side * 100, me.transform.position.x, 2f);
            Assert.InRange(Altitude(me), -1f, 3f);
            // About 3 to 6 units of fuel are burned over the 100-unit drive.
            Assert.InRange(fuel - me.Fuel.Value, 3f, 6f);

            // With an empty tank, a tap the other way leaves the unit where it stopped.
            me.Fuel.Value = 0;
            DoubleTap(me.transform.position + new Vector3(-side * 100, 150));
            Game.Run("wait 2");
            Assert.Equal(start + side * 100, me.transform.position.x, 2f);

            float view = Camera.main.transform.position.x;
            Game.Run(side > 0 ? "drag 900 500 500 500" : "drag 400 500 800 500");
            // A 400-pixel drag moves the camera 400 × 700/720 ≈ 388.9 world units, opposite the
            // drag.
            Assert.Equal(view + side * 400 * 700 / 720f, Camera.main.transform.position.x, 2f);
            Vector3 minimap = Screen(GameObject.Find("Minimap").transform.position);
            Game.Run($"click {minimap.x} {minimap.y}");
            Game.Run("wait 1");
            // Clicking the minimap brings the view back to within 50 of the unit.
            Assert.InRange(Camera.main.transform.position.x, me.transform.position.x - 50, me.transform.position.x + 50);

            Game.Run("call BattleSceneController.OnClickPassTurn");
            Assert.False(me.Active);
            Assert.True(c.UnitManager.Units.Single(u => u.Active) != me);
            Assert.Empty(Engine.Errors);

            // a climb steeper than the unit can take slows it down to stop it 5 seconds later; a
            // new move meanwhile ends that wait, and drives on past it
            c = ToBattle();
            // Second part: the unit is tilted past ClimbingAngle by 10 degrees for ten frames
            // mid-drive, then set level again.
            me = PlayerTurn(c);
            side = me.transform.position.x < 0 ? 1 : -1;
            DoubleTap(me.transform.position + new Vector3(side * 300, 150));
            Game.Run("wait 1");
            me.transform.rotation = Quaternion.Euler(0, 0, side * (me.ClimbingAngle + 10));
            Game.Run("frames 10");
            me.transform.rotation = Quaternion.identity;
            // The new target lies Speed × 10 ahead. Still moving more than 10 units between 6 and
            // 7 seconds shows the earlier stop did not cut this drive short.
            DoubleTap(me.transform.position + new Vector3(side * me.UnitDef.Speed * 10, 150));
            Game.Run("wait 6");
            float driven = me.transform.position.x;
            Game.Run("wait 1");
            Assert.True(side * (me.transform.position.x - driven) > 10);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Covers an opponent driving and firing on its turn, and an opponent turning toward the
        /// player's unit that survives.
        /// </summary>
        [Fact]
        public void AnOpponentOnItsTurnFollowsItsStrategiesDrivingAndFiringAtThePlayer()
        {
            // seed 1: the opponent, right of the player, also runs to the left edge; seed 2: it
            // stands left of the player and faces right
            for (int seed = 1; seed <= 2; seed++)
            {
                // Unit 1 is given the Runner and RandomAttacking strategies after the level loads.
                var c = ToBattle(seed: seed, battle: level => level.Units[1].Strategies = new[] { "Runner", "RandomAttacking" });
                Game.Run("wait 5");
                Unit me = c.UnitManager.PlayerUnit, ai = c.UnitManager.Units.Single(u => u != me);
                float start = ai.transform.localPosition.x, fuel = ai.Fuel.Value;
                // Up to 120 × 5 frames are allowed for the opponent's first shot.
                for (int i = 0; i < 120 && Flying(ai) == null; i++) Game.Run("frames 5");
                Projectile shell = Flying(ai);
                Assert.True(ai.Active);
                // The shell's horizontal velocity points toward the player, and it leaves
                // climbing.
                Assert.Equal(Math.Sign(me.transform.position.x - ai.transform.position.x), Math.Sign(shell.body.velocity.x));
                Assert.True(shell.body.velocity.y > 0);
                if (seed == 1)
                {
                    // With seed 1 the opponent has driven more than 10 columns left and burned
                    // fuel.
                    Assert.True(ai.transform.localPosition.x < start - 10);
                    Assert.True(ai.Fuel.Value < fuel);
                }
                Assert.Empty(Engine.Errors);
            }

            // level 4 with two units of the player's, the opponent between them: the last of the
            // player's in the list destroyed, at its next shot it turns to the one still alive
            var c4 = ToBattle(m => m.LevelIndex = 4, battle: level => level.Units[2].Owner = Owner.Player);
            // Level 4 with its third unit the player's; the next assertion checks the opponent
            // stands between the two player units.
            Game.Run("wait 5");
            Unit wreck = c4.UnitManager.Units.Last(u => u.IsPlayerControlled), alive = c4.UnitManager.Units.First(u => u.IsPlayerControlled);
            Unit opponent = c4.UnitManager.Units.Single(u => !u.IsPlayerControlled);
            Assert.NotEqual(Math.Sign(wreck.transform.position.x - opponent.transform.position.x), Math.Sign(alive.transform.position.x - opponent.transform.position.x));
            wreck.Crash(10);
            wreck.Crash(10);
            Assert.False(wreck.Alive);
            Game.Run("wait 4");
            // After the wreck, the opponent faces the player's unit that is still alive.
            Assert.Equal(alive.transform.position.x < opponent.transform.position.x ? Unit.UnitDirection.Left : Unit.UnitDirection.Right, opponent.Direction);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Covers sequential turns, a timed turn, and continuous play where all units act at once.
        /// </summary>
        [Fact]
        public void TurnsGoInSequenceByTimerOrAllAtOnceAsTheLevelSays()
        {
            // level 4: sequential, the player and two opponents
            var c = ToBattle(m => m.LevelIndex = 4);
            // Level 4: the player and two opponents.
            Assert.Equal(BattleOrder.Sequential, Session.Instance.ActiveMission.ActiveLevel.Order);
            Unit me = PlayerTurn(c);
            var units = c.UnitManager.Units;
            // A flat shot 200 ahead gives the opponents their turns.
            Fire(me, me.transform.position + new Vector3(me.Direction == Unit.UnitDirection.Right ? 200 : -200, 0));
            var turns = new System.Collections.Generic.List<int>();
            // Samples every 3 frames, up to 600 times, and records the active unit's index
            // whenever it changes. A sample with no active unit would record −1 and break the
            // expected list.
            for (int i = 0; i < 600 && turns.Count < 3; i++)
            {
                Game.Run("frames 3");
                int active = units.FindIndex(u => u.Active);
                if (turns.Count == 0 || turns.Last() != active) turns.Add(active);
            }
            int mine = units.IndexOf(me);
            // With three units and the player at index 0, the expected order is 1, 2, 0.
            Assert.Equal(new[] { (mine + 1) % 3, (mine + 2) % 3, mine }, turns);

            // level 0: timed, 14 seconds a turn
            c = ToBattle();
            Assert.Equal(14, Session.Instance.ActiveMission.ActiveLevel.TurnLength);
            me = PlayerTurn(c);
            while (me.Active) Game.Run("frames 1");
            while (!me.Active) Game.Run("frames 1");
            float begun = Time.time;
            Game.Run("wait 7");
            // Halfway through the 14-second turn the timer shows half full, to one decimal.
            Assert.Equal(0.5f, c.Timer.fullImage.fillAmount, 1);
            while (me.Active) Game.Run("frames 1");
            // Precision 0 means the measured turn must round to 14 seconds.
            Assert.Equal(14f, Time.time - begun, 0);
            Assert.Single(c.UnitManager.Units, u => u.Active);

            // level 8 for a general: continuous, everyone at once
            c = ToBattle(m => { m.Player.Rank = Scorched.Core.Player.Rank.General; m.LevelIndex = 8; });
            Assert.Equal(BattleOrder.Continuous, Session.Instance.ActiveMission.ActiveLevel.Order);
            me = PlayerTurn(c);
            Unit ai = c.UnitManager.Units.Single(u => u != me);
            Assert.True(ai.Active);
            Fire(me, ai.transform.position);
            Assert.NotNull(Flying(me));
            // Up to 300 frames for the opponent to fire while both units stay active.
            for (int i = 0; i < 300 && Flying(ai) == null; i++) Game.Run("frames 1");
            Assert.NotNull(Flying(ai));
            Assert.True(me.Active && ai.Active);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// A box counts as landed once it is active, its body is simulated, and its velocity is
        /// exactly zero.
        /// </summary>
        private static Box Landed()
        {
            return Engine.FindAll(typeof(Box)).Cast<Box>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.GetComponent<Rigidbody2D>().simulated && b.GetComponent<Rigidbody2D>().velocity == Vector2.zero);
        }

        /// <summary>
        /// Covers boxes falling, being collected by driving and by shooting, and level 15's castle
        /// losing rocks.
        /// </summary>
        [Fact]
        public void BoxesParachuteDownAndAreCollectedByDrivingOrShootingAndTheCastleFallsRockByRock()
        {
            // fuel boxes only, dropped a little right of the player (a quarter of the way in)
            var c = ToBattle(battle: level =>
            {
                // Only fuel boxes remain, and both drop bounds are pinned to 28, a percentage of
                // the ground's width as the last test's x × 100 / Width shows.
                level.Boxes.Types.RemoveAll(t => t.Type != BoxType.Fuel);
                level.Boxes.LeftPosition = level.Boxes.RightPosition = 28;
            });
            Unit me = PlayerTurn(c);
            Box box = null;
            // Up to 600 frames for the first box to appear.
            for (int i = 0; i < 600 && box == null; i++)
            {
                Game.Run("frames 1");
                box = Engine.FindAll(typeof(Box)).Cast<Box>().FirstOrDefault(b => b.gameObject.activeInHierarchy);
            }
            Game.Run("wait 1");
            // The box is falling with its parachute more than half opened.
            Assert.True(box.Parachute.transform.localScale.x > 0.5f);
            Assert.True(box.GetComponent<Rigidbody2D>().velocity.y < 0);
            for (int i = 0; i < 900 && Landed() == null; i++) Game.Run("frames 1");
            int bx = (int)box.transform.localPosition.x;
            // The box's bottom, 12 below its position, rests within −1 to 3 of the highest of the
            // 25 columns under it.
            Assert.InRange(box.transform.localPosition.y - 12 - Enumerable.Range(bx - 12, 25).Max(Ground.Instance.GetHeightAt), -1f, 3f);
            PlayerTurn(c);
            // Ten units of fuel for the drive; more than 10 afterwards shows the box's fuel was
            // added.
            me.Fuel.Value = 10;
            DoubleTap(box.transform.position + new Vector3(10, 150));
            Game.Run("wait 4");
            Assert.False(box.gameObject.activeSelf);
            Assert.Equal(1, me.StatBoxes);
            Assert.True(me.Fuel.Value > 10);

            // the next one, well left of the player, is shot
            Session.Instance.ActiveMission.ActiveLevel.Boxes.LeftPosition = Session.Instance.ActiveMission.ActiveLevel.Boxes.RightPosition = 12;
            for (int i = 0; i < 3000 && !(me.Active && (box = Landed()) != null); i++) Game.Run("frames 1");
            // Boxes and booty are summed so a box counts whichever statistic it raises.
            int collected = me.StatBoxes + me.StatBooty;
            Fire(me, box.transform.position);
            while (Flying(me) != null) Game.Run("frames 1");
            Game.Run("wait 1");
            Assert.False(box.gameObject.activeSelf);
            Assert.Equal(collected + 1, me.StatBoxes + me.StatBooty);
            Assert.Empty(Engine.Errors);

            // level 15: a Destroy challenge, the castle in the middle of three units
            c = ToBattle(m => m.LevelIndex = 15);
            // Active castle rocks only, queried afresh after each shot.
            CastleRock[] Rocks() => Engine.FindAll(typeof(CastleRock)).Cast<CastleRock>().Where(r => r.gameObject.activeInHierarchy).ToArray();
            Game.Run("wait 1");
            Assert.Equal(9, Rocks().Length);
            // The nine rocks are centred at 62 percent of the ground's width.
            Assert.Equal((int)(Ground.Instance.Width * 0.62f), Rocks().Average(r => r.transform.localPosition.x), 1);
            for (int shot = 1; shot <= 2; shot++)
            {
                me = PlayerTurn(c);
                CastleRock[] rocks = Rocks();
                // Each shot aims at the rock nearest the player's unit.
                Fire(me, rocks.OrderBy(r => Mathf.Abs(r.transform.position.x - me.transform.position.x)).First().transform.position);
                while (Flying(me) != null) Game.Run("frames 1");
                Game.Run("wait 2");
                // Each shot knocks out some rocks but not all of them.
                Assert.InRange(Rocks().Length, 1, rocks.Length - 1);
                // The Destroy bar counts rocks gone from the 9.
                Assert.Equal(9 - Rocks().Length, c.BattleProgress.Value);
                Assert.All(Rocks(), r => Assert.Equal(RigidbodyType2D.Dynamic, r.Body.bodyType));
                // Every rock is dynamic after the hit, and none has sunk more than 2 below the
                // ground at its column, taking its bottom as 10 × its y scale below its position.
                Assert.All(Rocks(), r => Assert.True(r.transform.localPosition.y - 10 * r.transform.localScale.y >= Ground.Instance.GetHeightAt((int)r.transform.localPosition.x) - 2));
            }
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Covers how each challenge moves its bar during play and how the battle ends.
        /// </summary>
        [Fact]
        public void EachChallengeMovesItsBarAndTheBattleEndsByItsRule()
        {
            // Time (level 0): the clock runs on the player's turns only; the enemy destroyed wins
            var c = ToBattle();
            BattleProgress bar = c.BattleProgress;
            Unit me = PlayerTurn(c), enemy = c.UnitManager.Units.Single(u => u != me);
            float left = bar.Value;
            // During the player's turn, three seconds take three off the time left, within 0.1.
            Game.Run("wait 3");
            Assert.Equal(left - 3, bar.Value, 0.1f);
            while (me.Active) Game.Run("frames 1");
            left = bar.Value;
            Game.Run("wait 3");
            // During the opponent's turn the clock stands still.
            Assert.Equal(left, bar.Value);
            PlayerTurn(c);
            enemy.Strength.Value = 1;
            Fire(me, enemy.transform.position + new Vector3(0, 10));
            while (Flying(me) != null) Game.Run("frames 1");
            // Ten seconds for the battle to end and its results to be recorded.
            Game.Run("wait 10");
            Assert.Equal(Result.Success, Objective.Instance.Result);
            Assert.Equal(1, Session.Instance.ActiveMission.Player.WonBattles);
            // The stars the bar shows are saved for level 0.
            Assert.Equal(bar.ActiveStarCount, Session.Instance.ActiveMission.LevelData[0].StarCount);
            Assert.True(c.ResultFoil.gameObject.activeSelf || c.BootyFoil.gameObject.activeSelf);

            // Ammo (level 10): each of the player's shots counts down
            c = ToBattle(m => m.LevelIndex = 10);
            me = PlayerTurn(c);
            left = c.BattleProgress.Value;
            Fire(me, me.transform.position + new Vector3(me.Direction == Unit.UnitDirection.Right ? 200 : -200, 0));
            // The Ammo bar drops by one as soon as the shot leaves.
            Assert.Equal(left - 1, c.BattleProgress.Value);

            // Survive (level 13): the clock runs on the opponent's turns; running out of it wins
            c = ToBattle(m => m.LevelIndex = 13);
            bar = c.BattleProgress;
            me = PlayerTurn(c);
            left = bar.Value;
            Game.Run("wait 2");
            // Survive's clock stands still on the player's turn and grows by 2 over two seconds of
            // the opponent's.
            Assert.Equal(left, bar.Value);
            while (me.Active) Game.Run("frames 1");
            Game.Run("wait 2");
            Assert.Equal(left + 2, bar.Value, 0.1f);
            // Setting the bar one short of its maximum lets the running clock reach the end within
            // the wait.
            bar.Value = bar.MaxValue - 1;
            Game.Run("wait 2");
            Assert.Equal(Result.Success, Objective.Instance.Result);
            Assert.Equal(3, Objective.Instance.Challenge.GetStarCount());
            Assert.Empty(Engine.Errors);
        }

        // ---------------------------------------------------------------- the rules beneath

        /// <summary>A Big Shell (power 28, reach 31) of the player's, falling straight down at a
        /// point in the ground's coordinates, as near the camera as a fired one.</summary>
        private static Projectile Drop(Unit by, Vector2 at)
        {
            // Spawned under the ground's transform so its local position is in ground coordinates.
            // z copies the shooter's world z less 30, and the 150 downward speed makes it strike
            // at once.
            var shell = ObjectPool.Instance.Spawn<Projectile>("BigShell", Ground.Instance.transform);
            shell.Unit = by;
            shell.Weapon = WeaponFactory.Instance.GetWeapon("Big Shell");
            shell.Weapon.Grade = 1;
            shell.transform.localPosition = new Vector3(at.x, at.y, by.transform.position.z - 30);
            shell.body.simulated = true;
            shell.body.velocity = new Vector2(0, -150);
            return shell;
        }

        [Fact]
        public void ABlastHurtsByDistanceWithinItsReachAndAStruckUnitFully()
        {
            var c = ToBattle();
            Game.Run("wait 6");
            Unit me = c.UnitManager.PlayerUnit, enemy = c.UnitManager.Units.Single(u => u != me);
            // The shell lands 26 columns right of the enemy, 8 above the ground there.
            float mod = enemy.GetArmourModifier(), x = Ground.Instance.transform.InverseTransformPoint(enemy.transform.position).x + 26;
            Projectile shell = Drop(me, new Vector2(x, Ground.Instance.GetHeightAt((int)x) + 8));
            Game.Run("frames 3");
            // effect = (31 − distance)/31 and impact = 28 × 20 × effect. At distance 24.8, effect
            // 0.2 gives impact 112.
            float effect = (31f - Vector2.Distance(shell.transform.position, enemy.transform.position)) / 31f, impact = 28 * 20 * effect;
            Assert.InRange(effect, 0.05f, 0.5f);
            // Armour loses 5 × impact / (armour before × modifier), strength one fifth of that.
            // With modifier 1 and impact 112: armour 94.4, strength 98.88.
            Assert.Equal(100 - 5 * impact / (100 * mod), enemy.Armour.Value, 0.01f);
            Assert.Equal(100 - impact / (100 * mod), enemy.Strength.Value, 0.01f);

            float armour = enemy.Armour.Value, strength = enemy.Strength.Value;
            // Dropped 40 above the enemy so the shell strikes it directly.
            Drop(me, Ground.Instance.transform.InverseTransformPoint(enemy.transform.position + new Vector3(0, 40)));
            Game.Run("frames 10");
            // A strike deals the full 560, divided by the current armour. For example, with armour
            // 94.4 and modifier 1, armour loses about 29.66 and strength about 5.93.
            Assert.Equal(armour - 5 * 560 / (armour * mod), enemy.Armour.Value, 0.01f);
            Assert.Equal(strength - 560 / (armour * mod), enemy.Strength.Value, 0.01f);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ACraterTakesItsCircleAndTheGroundAboveAHoleSettles()
        {
            var c = ToBattle();
            Game.Run("wait 6");
            var shell = ObjectPool.Instance.Spawn<Projectile>("Shell", Ground.Instance.transform);
            shell.Unit = c.UnitManager.PlayerUnit;
            shell.Weapon = shell.Unit.Weapons[0];
            int x = Ground.Instance.Width / 2, h = Ground.Instance.GetHeightAt(x);
            int[] before = Heights();
            // power 20: a circle of radius 10, 30 under the surface
            shell.transform.localPosition = new Vector3(x, h - 30);
            Ground.Instance.Hit(shell.Unit, shell, 1f);
            // Hit changes no column at once; the heights change only after the wait.
            Assert.Equal(before, Heights());
            Game.Run("wait 2");
            int[] after = Heights();
            Assert.InRange(h - after[x], 19, 22);
            // Six columns off centre, the circle's chord is 2 × √(100 − 36) = 16 high, and the
            // ground above drops by that much.
            Assert.InRange(before[x - 6] - after[x - 6], 14, 18);
            // Columns x−12 to x+12 may change; every column outside them must be unchanged.
            Assert.Equal(before.Take(x - 12).Concat(before.Skip(x + 13)), after.Take(x - 12).Concat(after.Skip(x + 13)));

            // at the surface: a bowl of the same radius
            x += 100;
            h = after[x];
            shell.transform.localPosition = new Vector3(x, h);
            // The blast's particles take the colour of the ground they hit.
            Color ground = Ground.Instance.GetColorAt(x);
            Ground.Instance.Hit(shell.Unit, shell, 1f);
            Explosion blast = Engine.FindAll(typeof(Explosion)).Cast<Explosion>().Single(e => e.gameObject.activeInHierarchy);
            Assert.Equal(ground, blast.GetComponent<ParticleSystem>().main.startColor.color);
            Game.Run("wait 1");
            // At the surface, the bowl is about 10 deep.
            Assert.InRange(Ground.Instance.GetHeightAt(x), h - 11, h - 9);
            // the pooled blast used again without a colour of its own takes the prefab's again
            Game.Run("wait 0.5");
            Assert.Same(blast, ObjectPool.Instance.Spawn<Explosion>("Explosion", Ground.Instance.transform));
            blast.Ignition(Color.clear);
            Assert.Equal(Resources.Load<GameObject>("Prefabs/Battle/Explosion").GetComponent<ParticleSystem>().main.startColor.color, blast.GetComponent<ParticleSystem>().main.startColor.color);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void EachChallengeSetsItsStarMarksAndTheClockEndsTheBattleItsWay()
        {
            // level 0: a private against one opponent
            var c = ToBattle();
            Game.Run("wait 6");
            BattleProgress bar = c.BattleProgress;
            // Maximum and three star marks per challenge. Time's 45 and Survive's 36 are the
            // products written out. Most marks fall at a quarter and a half of the maximum, or at
            // a half, three quarters and all of it.
            var rules = new (ChallengeType, float, float[])[]
            {
                (ChallengeType.Time, 30 * 1.2f * 1.25f, new[] { 0.05f, 11.25f, 22.5f }),
                (ChallengeType.Ammo, 24, new[] { 0.05f, 6f, 12f }),
                (ChallengeType.Collect, 2, new[] { 1f, 1.5f, 2f }),
                (ChallengeType.Destroy, 9, new[] { 4.5f, 6.75f, 9f }),
                (ChallengeType.Survive, 30 * 0.8f * 1.5f, new[] { 18f, 27f, 36f }),
            };
            foreach (var (type, max, marks) in rules)
            {
                Objective.Initialize(bar, type);
                Objective.Instance.Challenge.Start();
                Assert.Equal(max, bar.MaxValue, 0.01f);
                Assert.Equal(marks, new[] { bar.Star1Trigger, bar.Star2Trigger, bar.Star3Trigger }, (a, b) => Mathf.Abs(a - b) < 0.01f);
                // Just below the first mark gives no star, and a value exactly on mark k gives k
                // stars, so marks count inclusively.
                for (int stars = 0; stars <= 3; stars++)
                {
                    bar.Value = stars == 0 ? marks[0] - 0.01f : marks[stars - 1];
                    Assert.Equal(stars, Objective.Instance.Challenge.GetStarCount());
                }
            }

            // a clock ticking while the bar is hidden leaves its stars hidden too
            Objective.Initialize(bar, ChallengeType.Survive);
            // Initialized but never started here, the bar stays hidden; the stars must stay hidden
            // even though the clock is set running.
            bar.TimeBased = BattleProgress.TimeBase.Grow;
            Game.Run("frames 2");
            Assert.False(bar.Star1.enabled || bar.Star2.enabled || bar.Star3.enabled);

            // the clock out: surviving wins with three stars whatever the bar, the time challenge is lost
            foreach (var (type, result) in new[] { (ChallengeType.Survive, Result.Success), (ChallengeType.Time, Result.Failed) })
            {
                Objective.Initialize(bar, type);
                Objective.Instance.Challenge.Start();
                bar.TimeBased = type == ChallengeType.Survive ? BattleProgress.TimeBase.Grow : BattleProgress.TimeBase.Wane;
                // Survive grows to just under its end and Time wanes to just over zero, so two
                // frames finish either clock.
                bar.Value = type == ChallengeType.Survive ? bar.MaxValue - 0.01f : 0.01f;
                Game.Run("frames 2");
                Assert.Equal(result, Objective.Instance.Result);
                Assert.Equal(type == ChallengeType.Survive ? 3 : 0, Objective.Instance.Challenge.GetStarCount());
                // Once the result is set, the clock is stopped.
                Assert.Equal(BattleProgress.TimeBase.None, bar.TimeBased);
            }

            // the player's unit destroyed (by hard landings: the first takes its armour) loses,
            // whatever the challenge
            Objective.Initialize(bar, ChallengeType.Destroy);
            // The Destroy challenge is set first to show that losing the player's unit fails the
            // battle whatever the challenge.
            c.UnitManager.PlayerUnit.Crash(10);
            Assert.Equal(0, c.UnitManager.PlayerUnit.Armour.Value);
            c.UnitManager.PlayerUnit.Crash(10);
            Assert.False(c.UnitManager.PlayerUnit.Alive);
            Assert.Equal(Result.Failed, Objective.Instance.Result);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void EachGroundTypeDrawsItsOutline()
        {
            ToBattle();
            Game.Run("wait 1");
            var def = new GroundDef { Width = 1.5f, Type = GroundType.Line, GroundLow = 200, GroundHigh = 300, InitialRange = 60, MaxDelta = 50, GroundFill = GroundFill.Solid, FillColor = Color.green };
            // A Line ground is flat to within one, somewhere between 200 and 400.
            Ground.Instance.InitGround(def);
            Assert.InRange(Heights().Max() - Heights().Min(), 0, 1);
            Assert.InRange(Heights()[0], 200, 400);

            // the outline through the points (given top down)
            def.Type = GroundType.Points;
            // A y of 500 comes out as a height of about 200 and 300 as about 400, so smaller y
            // means higher ground; the outline never falls from left to right.
            def.Points = new System.Collections.Generic.List<IntVector2> { new IntVector2(0, 500), new IntVector2(500, 500), new IntVector2(1000, 300), new IntVector2(1500, 300) };
            Ground.Instance.InitGround(def);
            int[] heights = Heights();
            Assert.InRange(heights[0], 199, 201);
            Assert.InRange(heights[1499], 399, 401);
            Assert.True(heights.Zip(heights.Skip(1), (a, b) => a <= b).All(rising => rising));

            // a hill: a unit's base (as a cannon's) is levelled to its higher side at either edge
            def.Points = new System.Collections.Generic.List<IntVector2> { new IntVector2(0, 500), new IntVector2(250, 400), new IntVector2(500, 300), new IntVector2(750, 300), new IntVector2(1000, 300), new IntVector2(1250, 400), new IntVector2(1500, 500) };
            // Each base is 40 wide and levelled to the higher of the heights 20 to either side.
            // begin and the end at 1499 keep the span on the map: at x = 10 it covers columns 0 to
            // 29.
            Ground.Instance.InitGround(def);
            foreach (int x in new[] { 10, 1470, 1490 })
            {
                int h = Math.Max(Ground.Instance.GetHeightAt(x - 20), Ground.Instance.GetHeightAt(x + 20)), begin = Math.Max(x - 20, 0);
                Ground.Instance.PrepareUnitBase(x, h, 40);
                Assert.All(Heights().Skip(begin).Take(Math.Min(x + 20, 1499) - begin), y => Assert.InRange(y, h - 1, h));
            }

            // random curves within the limits, the same for the same seed
            foreach (GroundType type in new[] { GroundType.Bezier, GroundType.BalancedBezier })
            {
                // The same seed must rebuild identical heights; more than 20 distinct heights show
                // a real curve rather than a line.
                def.Type = type;
                Rnd.SetSeed(7);
                Ground.Instance.InitGround(def);
                heights = Heights();
                Assert.True(heights.Distinct().Count() > 20);
                Assert.InRange(heights.Min(), 150, 420);
                Assert.InRange(heights.Max(), 150, 420);
                Rnd.SetSeed(7);
                Ground.Instance.InitGround(def);
                Assert.Equal(heights, Heights());
            }
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void EachBoxGivesItsContentsAndCountsForTheCollector()
        {
            var c = ToBattle();
            Game.Run("wait 6");
            Objective.Initialize(c.BattleProgress, ChallengeType.Collect);
            Unit me = c.UnitManager.PlayerUnit;
            // Values are set low so each five-unit box shows clearly in the totals.
            me.Fuel.Value = me.Parachute.Value = 1;
            me.Armour.Value = 50;
            me.ActiveWeapon.Ammo.Value = 10;
            foreach (BoxType type in new[] { BoxType.Ammo, BoxType.Fuel, BoxType.Parachute, BoxType.Armour, BoxType.Booty })
            {
                var box = ObjectPool.Instance.Spawn<Box>("Box", c.BoxManager.transform);
                box.BoxBlower = c.BoxManager.BoxBlower;
                box.Drop(type, 5, 50, false);
                box.Hit(me);
            }
            // Ammo, fuel, parachute and armour each rise by the 5 dropped.
            Assert.Equal(new[] { 15f, 6f, 6f, 55f }, new[] { me.ActiveWeapon.Ammo.Value, me.Fuel.Value, me.Parachute.Value, me.Armour.Value });
            // The booty box counts apart from the other four, yet all five count toward Collect.
            Assert.Equal((4, 1), (me.StatBoxes, me.StatBooty));
            Assert.Equal(5, c.BattleProgress.Value);

            // a type without a chance is never dropped: the one roll of a one-in-one set is fuel
            Session.Instance.ActiveMission.ActiveLevel.Boxes.Types = new System.Collections.Generic.List<TypeDef>
            {
                new TypeDef { Type = BoxType.Ammo, Chance = 0, Amount = new[] { 5, 5 } },
                new TypeDef { Type = BoxType.Fuel, Chance = 1, Amount = new[] { 5, 5 } },
            };
            // With Ammo at chance 0 and Fuel at chance 1, three drops are each collected, picking
            // the box with the highest uid as the newest. Ammo staying at 15 shows none of them
            // was ammunition.
            for (int i = 0; i < 3; i++)
            {
                c.BoxManager.Drop();
                Engine.FindAll(typeof(Box)).Cast<Box>().Where(b => b.gameObject.activeInHierarchy).OrderBy(b => b.GetUid()).Last().Hit(me);
            }
            Assert.Equal(15f, me.ActiveWeapon.Ammo.Value);
            Assert.Empty(Engine.Errors);

            // level 4 (two opponents): a box falling onto a wreck is not collected and expires as
            // one on the ground
            c = ToBattle(m => m.LevelIndex = 4);
            // Level 4: its first opponent is wrecked by two hard landings.
            Game.Run("wait 6");
            Unit wreck = c.UnitManager.Units.First(u => u != c.UnitManager.PlayerUnit);
            wreck.Crash(10);
            wreck.Crash(10);
            Assert.False(wreck.Alive);
            var crate = ObjectPool.Instance.Spawn<Box>("Box", c.BoxManager.transform);
            crate.BoxBlower = c.BoxManager.BoxBlower;
            // The drop position is the wreck's column as a percentage of the width, e.g. x 600 on
            // a width of 1500 gives 40.
            crate.Drop(BoxType.Fuel, 5, wreck.transform.localPosition.x * 100f / Ground.Instance.Width, false);
            Game.Run("wait 1");
            // Up to 900 frames for the crate to come to rest.
            for (int i = 0; i < 900 && crate.GetComponent<Rigidbody2D>().velocity != Vector2.zero; i++) Game.Run("frames 1");
            Assert.InRange(crate.transform.position.x, wreck.transform.position.x - 20, wreck.transform.position.x + 20);
            // The crate rests on top of the wreck, more than 5 above it, and the wreck has not
            // collected it.
            Assert.True(crate.transform.position.y > wreck.transform.position.y + 5);
            Assert.Equal(0, wreck.StatBoxes);
            // Waiting one second past the default expiry time shows the crate lapses like any box
            // lying on the ground.
            Game.Run("wait " + (Scorched.Core.Data.Defaults.Get<float>("Boxes.Expires") + 1));
            Assert.False(crate.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }
    }
}
