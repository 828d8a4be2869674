/*
 * Runs the game host against a local UplinkServer for the player's jobs that go through the
 * server: device registration, the start event, registering, logging in, changing and forgetting
 * passwords, choosing between a local and a remote save, weekly races and server-side defaults.
 * Play owns one server per test and quits the game before the server is disposed. Open restarts
 * the game on a save folder and waits for the link, and Register and LogIn fill the forms the way
 * a player does. The server's state is read back through DocStores, Users and Events, and requests
 * are put in directly with Handle.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using Newtonsoft.Json.Linq;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.UI;
using UnityEngine;
using UnityEngine.UI;
using Wellaren.Uplink;
using Xunit;

namespace Scorched.Tests
{
    // The host pointed at the server stand-in, started here on a free port; the player's jobs
    // that go through the server.
    [Collection("Engine")]
    public class ServerTests
    {
        /// <summary>
        /// The mail address used for every registration and login.
        /// </summary>
        const string Mail = "dan@example.com";

        // The server on a free port for one job; the game quits before the server stops, so no
        // link is left behind reconnecting (each reconnect holds a pool thread for seconds).
        static void Play(Action<UplinkServer.Server> job)
        {
            // Logging is turned off on the server.
            using (var server = new UplinkServer.Server { Log = false })
            {
                // Port 0 gives a free port.
                server.Start(0);
                // Errors are checked inside the try, so the game quits even when the job or this
                // check fails.
                try { job(server); Assert.Empty(Engine.Errors); }
                finally { Game.Run("quit"); }
            }
        }

        // The running game quits; a new one starts on a new save folder (or the given one), frames
        // run until the link is open (without a server: the link closed), then the Title plays.
        static void Open(UplinkServer.Server server, string save = null)
        {
            // The running game quits first so only one link exists at a time.
            Game.Run("quit");
            // With no server the game gets the no-server address; with no save folder it gets a
            // new one.
            Game.Start(save ?? TitleTests.NewSave(), server?.Address ?? TitleTests.NoServer);
            // Up to 1000 frames of 10 ms wait for the link to open; without a server the loop does
            // not run.
            for (int i = 0; server != null && i < 1000 && Uplink.Instance.Status != Status.Opened; i++) { Game.Run("frames 1"); Thread.Sleep(10); }
            // Six seconds let the Title scene run.
            Game.Run("wait 6");
        }

        // Requests sent without waiting land on the server's thread a little later.
        static bool Until(Func<bool> done)
        {
            // Only sleeps and runs no frames: it waits for the server's side of requests that were
            // already sent.
            for (int i = 0; i < 500 && !done(); i++) Thread.Sleep(10);
            return done();
        }

        static JObject Persistent(UplinkServer.Server server, string name)
        {
            // Returns the persistent document with that name, or null while the server has none.
            return server.DocStores.Documents("persistent").FirstOrDefault(d => (string)d["PersistentName"] == name);
        }

        // A new player Dan goes to the Hangar and registers in the PlayerForm's settings tab.
        static void Register(UplinkServer.Server server)
        {
            // A new save folder, so a new player.
            Open(server);
            Game.Set("NameSelector.Name.text", "Dan");
            Game.Run("call NameSelector.OnRegisterName");
            Game.Run("call TitleSceneController.StartCareerMode");
            Game.Run("wait 1");
            // The player form opens on its fourth tab, where the account fields are.
            Game.Run("call HangarSceneController.OnPlayerStat");
            Game.Run("call PlayerForm.OnTabClick 3");
            Game.Set("PlayerForm.Email.text", Mail);
            Game.Set("PlayerForm.Password.text", "secret");
            Game.Run("call PlayerForm.OnRegister");
        }

        static void LogIn(string password)
        {
            // Switches the name selector to the login of an existing player before filling it.
            Game.Run("call NameSelector.OnExistingSoldier");
            Game.Set("NameSelector.Email.text", Mail);
            Game.Set("NameSelector.Password.text", password);
            Game.Run("call NameSelector.OnLogin");
        }

        // The start event waits in the event queue; quitting sends the batch.
        [Fact]
        public void StartEventAndDeviceRegistrationReachTheServer()
        {
            Play(server =>
            {
                Open(server);
                // The device's document appears on the server's thread some time after the start.
                Assert.True(Until(() => server.DocStores.Documents("device").Any(d => (string)d["DeviceId"] == SystemInfo.deviceUniqueIdentifier)));
                // Quitting sends the queued events, so they can be read right after.
                Game.Run("quit");
                // Exactly one StartGame event, sent with the device's id and "Normal" as the start
                // info.
                JObject start = server.Events.Recorded().Single(e => (string)e["name"] == "StartGame");
                Assert.Equal((SystemInfo.deviceUniqueIdentifier, "Normal"), ((string)start["uid"], (string)start["info"]["Start"]));
            });
        }

        [Fact]
        public void RegisteringKeepsTheKeyAndMovesTheScoresAndTheSameNameAgainIsRefused()
        {
            Play(server =>
            {
                // A score recorded under the device's id before the player registers.
                server.Handle("{request:'register_score',uid:'" + SystemInfo.deviceUniqueIdentifier + "',board:'battle',score:500,details:{}}");
                Register(server);
                // The key the player got from registering.
                string key = LocalData.Instance.LocalPlayer.UserKey;
                Assert.Equal(LangManager.GetText("PlayerForm.RegisterSuccessful"), TitleTests.Note());
                // One user exists on the server, and the link uses the same key as the local
                // player.
                Assert.Equal((1, key), (server.Users.Count, Uplink.Instance.UserKey));
                // The score moves to the new key: the best of the battle board now has it as uid.
                Assert.True(Until(() => (string)JObject.Parse(server.Handle("{request:'get_topscores',board:'battle',count:5}"))["scores"][0]["uid"] == key));

                // A second player with the same name on a new save folder.
                Register(server);
                Assert.Equal(LangManager.GetText("Error.301"), TitleTests.Note());
                // The server refuses it: still one user, and the local player has no key.
                Assert.Equal((1, null), (server.Users.Count, LocalData.Instance.LocalPlayer.UserKey));
            });
        }

        // Dan registered, then multiplayer turned off on the player form: a change that is saved.
        static string RegisterWithMultiplayerOff(UplinkServer.Server server)
        {
            Register(server);
            Game.Set("PlayerForm.Multiplayer.isOn", "false");
            Game.Run("call PlayerForm.OnMultiplayerEnabledClick");
            // The key lets the caller find the player's documents on the server.
            return LocalData.Instance.LocalPlayer.UserKey;
        }

        [Fact]
        public void LoggingInOnANewSaveLoadsThePlayerAndTheMissionFromTheServer()
        {
            Play(server =>
            {
                string key = RegisterWithMultiplayerOff(server);
                // The test waits until the mission has been saved to the server.
                Assert.True(Until(() => Persistent(server, key + "_/scorched_career.mission") != null));

                Open(server);
                // A wrong password is refused with the login error note.
                LogIn("wrong");
                Assert.Equal(LangManager.GetText("NameSelector.LoginError"), TitleTests.Note());
                LogIn("secret");
                // Logging in on a new save loads the key and the name from the server.
                Assert.Equal((key, key, "Dan"), (LocalData.Instance.LocalPlayer.UserKey, Uplink.Instance.UserKey, LocalData.Instance.LocalPlayer.Name));
                Game.Run("call TitleSceneController.StartCareerMode");
                // The mission comes from the server, since the multiplayer setting turned off
                // before is still off.
                Assert.False(Session.Instance.ActiveMission.MultiplayerEnabled);
            });
        }

        [Fact]
        public void ChangedAndForgottenPasswordsLogInWhileTheOldOnesAreRefused()
        {
            Play(server =>
            {
                Register(server);
                Game.Run("call HangarSceneController.OnPlayerStat");
                Game.Run("call PlayerForm.OnTabClick 3");
                Game.Set("PlayerForm.OldPassword.text", "secret");
                Game.Set("PlayerForm.NewPassword.text", "changed");
                // The old password goes with the new one.
                Game.Run("call PlayerForm.OnPasswordChange");
                Assert.Equal(LangManager.GetText("PlayerForm.SuccessfulChangePass"), TitleTests.Note());

                Open(server);
                // On a new save the old password is refused and the new one is accepted.
                LogIn("secret");
                Assert.Equal(LangManager.GetText("NameSelector.LoginError"), TitleTests.Note());
                LogIn("changed");
                Assert.Equal(LangManager.GetText("NameSelector.LoginSuccess"), TitleTests.Note());

                Open(server);
                Game.Run("call NameSelector.OnForgot");
                Game.Set("NameSelector.ForgotEmail.text", Mail);
                // Forgetting the password sends a mail and invalidates the changed one.
                Game.Run("call NameSelector.OnForgotConfirm");
                Assert.Equal(LangManager.GetText("NameSelector.ForgotMailSent"), TitleTests.Note());
                LogIn("changed");
                Assert.Equal(LangManager.GetText("NameSelector.LoginError"), TitleTests.Note());
                // The server sent one mail; the text after ": " is the new password, and it logs
                // in.
                LogIn(server.Users.Mails.Single().Split(": ")[1]);
                Assert.Equal(LangManager.GetText("NameSelector.LoginSuccess"), TitleTests.Note());
            });
        }

        // The Hangar of a second start on the same save folder, with or without the server.
        static float StashAtStart(string save, UplinkServer.Server server)
        {
            // The given save folder is reused, so the local save from before is there.
            Open(server, save);
            Game.Run("call TitleSceneController.StartCareerMode");
            Game.Run("wait 1");
            // The stash shows which save was loaded.
            return Session.Instance.ActiveMission.Player.Stash;
        }

        [Fact]
        public void ANewerLocalSaveMadeOfflineIsLoadedButANewerRemoteOneStillWins()
        {
            Play(server =>
            {
                Register(server);
                Game.Run("wait 1");
                // The forms opened by registering are closed before buying.
                Game.Run("call HangarSceneController.CloseAllForm");
                Game.Run("wait 1");
                HangarTests.BuyFront();
                string save = Application.persistentDataPath, name = LocalData.Instance.LocalPlayer.UserKey + "_/scorched_career.mission";
                // Waits until the mission on the server has the bought unit in it.
                Assert.True(Until(() => Persistent(server, name)?["Player"]["Units"].HasValues == true));

                // An offline start on the same save folder, so changes are made without the
                // server.
                StashAtStart(save, null);
                Game.Set("Session.Instance.ActiveMission.Player.Stash", "350");
                // This call saves the changed stash of 350 locally, which makes the local save
                // newer than the remote one.
                Game.Run("call PlayerForm.OnMultiplayerEnabledClick");
                // On a start with the server the newer local save wins.
                Assert.Equal(350f, StashAtStart(save, server));

                JObject remote = Persistent(server, name);
                // The remote save is dated an hour ahead and given a stash of 700, then written
                // back to the server.
                remote["Saved"] = DateTime.Now.AddHours(1);
                remote["Player"]["Stash"] = 700;
                server.Handle(new JObject { ["request"] = "update_docstore", ["store"] = "persistent", ["search"] = "PersistentName == '" + name + "'", ["document"] = remote }.ToString());
                // Now the remote save is newer and its 700 is loaded.
                Assert.Equal(700f, StashAtStart(save, server));
            });
        }

        // The Hangar's score board check walks the weekly races since the stored week: the short
        // last week of 2025 and the short first week of 2026 are races of their own, each offered.
        // The checks within the day leave the beginner's bonus day as it was.
        [Fact]
        public void WeeklyRacesAcrossAYearEndAreEachOfferedAndChecksWithinADayKeepTheBonusDay()
        {
            string me = SystemInfo.deviceUniqueIdentifier;
            DateTime now = DateTime.Now, hourAgo = now.AddHours(-1);
            Play(server =>
            {
                // The check document: its date is now, its bonus day an hour ago, and its week an
                // earlier stored week.
                server.Handle("{request:'write_docstore',store:'check',document:{uid:'" + me + "',date:'" + now.ToString("s") + "',datebb:'" + hourAgo.ToString("s") + "',week:'2025-12-26T12:00:00'}}");
                foreach (string week in new[] { "202553", "202601" })
                    server.Handle("{request:'register_score',uid:'" + me + "',board:'weekly_" + week + "',score:300,details:{name:'Dan'}}");
                Open(server);
                TitleTests.ToHangar();
                // The prize is the first place reward times the weekly multiplier.
                float prize = GameMechanics.GetScoreBoardWinnerReward(1) * Defaults.Get<float>("Calculation.ScoreBoardWeeklyMultiplier");
                foreach (int week in new[] { 53, 1 })
                {
                    Game.Run("press ScoreBoardButton");
                    Game.Run("wait 1");
                    // Each race's note names first place, the week's number and the prize;
                    // claiming it moves on to the next race.
                    Assert.Equal(string.Format(LangManager.GetText("ScoreBoard.WonWeekly"), LangManager.GetOrdinal(1), LangManager.GetOrdinal(week), prize),
                                 Game.Run("get ScoreBoardForm.RewardText.text"));
                    Game.Run("press Claim");
                    Game.Run("wait 1");
                }
                // Reads a date field from the one check document on the server.
                Func<string, DateTime> check = name => server.DocStores.Documents("check").Single()[name].ToObject<DateTime>();
                Assert.True(Until(() => check("week") > now.AddDays(-7)));
                // The bonus day is still an hour ago; the "s" format drops fractions of seconds,
                // so up to a second's difference is allowed.
                Assert.InRange((check("datebb") - hourAgo).TotalSeconds, -1.5, 1.5);
            });
        }

        [Fact]
        public void SavesGoToTheServerWhileLoggedInAndTheServersDefaultsOverrideTheGames()
        {
            Play(server =>
            {
                string key = RegisterWithMultiplayerOff(server);
                // The mission on the server shows multiplayer off once the save has landed.
                Assert.True(Until(() => Persistent(server, key + "_/scorched_career.mission")?["MultiplayerEnabled"]?.Value<bool>() == false));
                // The local data, the player's mail included, is also saved to the server.
                Assert.Equal(Mail, (string)Persistent(server, key + "_/scorched_local.data")["LocalPlayer"]["Email"]);

                var defaults = JObject.Parse(File.ReadAllText(Path.Combine(Engine.ResourcesPath, "Defaults.json")));
                defaults["App"]["Revision"] = 523;
                // The changed defaults go into the persistent store as a document of their own.
                server.Handle(new JObject { ["request"] = "write_docstore", ["store"] = "persistent",
                    ["document"] = new JObject { ["defaults"] = defaults, ["Saved"] = DateTime.Now, ["PersistentName"] = "/defaults18529.data" } }.ToString());
                Open(server);
                // On the next start the server's defaults replace the game's, and a confirm form
                // asks about a new version.
                Assert.Equal(LangManager.GetText("Title.NewVersion"), TitleTests.Live<ConfirmForm>().Question.text);
                // URLs opened earlier are dropped so only the one opened by this answer is seen.
                Application.OpenedUrls.Clear();
                Game.Run("call ConfirmForm.OnClickButtonA");
                // Answering yes opens the store link from the defaults.
                Assert.Equal(new[] { Defaults.Get<string>("App.GooglePlayURL") }, Application.OpenedUrls);
            });
        }
    }
}
