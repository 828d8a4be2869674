/*
 * Runs the Uplink websocket client and ScoreBoard against local servers. One test uses an
 * in-process UplinkServer that stores scores, one a bare websocket service that never replies, and
 * one a free port with nothing on it. StartUplink builds the component the way a scene does and
 * pumps engine frames until the wanted status appears. Answered polls a request until its code is
 * zero. Each test calls Engine.Reset first, and the tests that open a server close the link or
 * stop the server before they end.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Units;
using UnityEngine;
using Wellaren.Uplink;
using Wellaren.Uplink.Message;
using WebSocketSharp.Server;
using Xunit;

namespace Scorched.Tests
{
    [Collection("Engine")]
    public class UplinkTests
    {
        // The Uplink a scene holds: its fields set before Awake, as a scene file sets them; the
        // socket connects on another thread, so frames run until the link reports the status.
        static Uplink StartUplink(string address, bool reconnect, Status until)
        {
            // The address is static, so it is set before the component exists; clearing Instance
            // drops any link a previous test left behind.
            Uplink.ServerAddress = address;
            Uplink.Instance = null;
            var go = new GameObject("Uplink");
            // The object stays inactive while the fields are set, because Unity runs Awake only
            // when it is activated.
            go.SetActive(false);
            var uplink = go.AddComponent<Uplink>();
            uplink.AutoConnect = true;
            uplink.Reconnect = reconnect;
            uplink.OnOpen = new Uplink.MyOnOpen();
            go.SetActive(true);
            // Up to 500 frames with 10 ms sleeps, about five seconds. The link is returned with
            // whatever status it reached, so callers assert the status themselves.
            for (int i = 0; i < 500 && uplink.Status != until; i++) { Engine.Frame(); Thread.Sleep(10); }
            return uplink;
        }

        // Sends run on the thread pool, so a board answers once the score's request has landed.
        static GetScoresResponse Answered(Func<GetScoresResponse> get)
        {
            var response = get();
            // A nonzero code means the request has not been answered yet, or failed. Up to 100
            // retries of 10 ms each are made, and the last response is returned even if it still
            // fails.
            for (int i = 0; i < 100 && response.code != 0; i++) { Thread.Sleep(10); response = get(); }
            return response;
        }

        [Fact]
        public void RegisteredScoreComesBackFromGetScoresAndGetTopScoresInItsPlace()
        {
            Engine.Reset();
            // A fresh persistentDataPath makes LocalData.Update read an empty data folder instead
            // of one left by an earlier test.
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            LocalData.Update();
            using (var server = new UplinkServer.Server { Log = false })
            {
                server.Start(0);
                // A rival score of 2000 is seeded on three boards. Only the level_047 entry
                // carries a name, and GetRankWinners must return it.
                server.Handle("{request:'register_score',uid:'rival',board:'battle',score:2000,details:{}}");
                server.Handle("{request:'register_score',uid:'rival',board:'level_007',score:2000,details:{}}");
                server.Handle("{request:'register_score',uid:'rival',board:'level_047',score:2000,details:{name:'Ann'}}");
                var uplink = StartUplink(server.Address, true, Status.Opened);
                Assert.Equal(Status.Opened, uplink.Status);
                // A new Session with a career mission, a Tank and a player name: the assertions
                // expect the name and unit type in the registered score's details.
                Session.Instance = null;
                new GameObject("Session").AddComponent<Session>();
                Session.Instance.ActiveMission = Mission.ReadFromDefault("career");
                Session.Instance.ActiveMission.Player.Units.Add(UnitManager.PurchaseUnit(UnitType.Tank));
                Session.Instance.ActiveMission.Player.Name = "Alex";

                // a device whose culture counts in another calendar: the week is the one every
                // other device reads
                CultureInfo culture = CultureInfo.CurrentCulture;
                // This culture counts in another calendar. The weekly board that Register writes
                // must still match the key built below under the test's own culture.
                CultureInfo.CurrentCulture = new CultureInfo("fa-IR");
                try { ScoreBoard.Register(1234f, 2, 7); }
                finally { CultureInfo.CurrentCulture = culture; }
                var battle = Answered(() => ScoreBoard.GetScores("battle", 1, 10));
                var level = Answered(() => ScoreBoard.GetTopScores("level_007", 10));
                // The weekly key is the year followed by the week padded to two digits, so week 5
                // ends in 05.
                var weekly = Answered(() => ScoreBoard.GetTopScores("weekly_" + DateTime.Now.Year + ScoreBoard.GetWeek(DateTime.Now).ToString("00"), 10));
                // the level scores of a rank with only one of its levels fetched so far
                ScoreBoard.Instance.UpdateLevelScore(47, 10);
                var winners = ScoreBoard.Instance.GetRankWinners(Rank.Staff_Sergeant);
                uplink.Close();

                // The rival's 2000 ranks above 1234, so the session's score comes second.
                Assert.Equal(new[] { "rival", Session.Instance.UID }, battle.scores.Select(r => (string)r["uid"]));
                Assert.Equal((2, 1234f, "Alex", "Tank"), ((int)battle.scores[1]["place"], (float)battle.scores[1]["score"],
                             (string)battle.scores[1]["details"]["name"], (string)battle.scores[1]["details"]["unit"]));
                // Register's second argument, 2, comes back as the star count on the level_007
                // board, where the session again places second.
                Assert.Equal((Session.Instance.UID, 2, 2), ((string)level.scores[1]["uid"], (int)level.scores[1]["place"],
                             (int)level.scores[1]["details"]["starcount"]));
                // The rival never registered a weekly score, so the weekly board holds the
                // session's entry alone.
                Assert.Equal(new[] { Session.Instance.UID }, weekly.scores.Select(r => (string)r["uid"]));
                Assert.Equal(new[] { "Ann" }, winners.Select(w => w.name));
            }
        }

        // A server that takes requests and has not answered yet.
        class Unanswering : WebSocketBehavior { }

        [Fact]
        public void ARequestPendingWhenTheLinkClosesFailsOnceAndAfterAConnectTheHeartbeatRunsAgain()
        {
            Engine.Reset();
            int port = UplinkServer.Server.FreePort();
            var server = new WebSocketServer(IPAddress.Loopback, port);
            server.AddWebSocketService<Unanswering>("/api");
            server.Start();
            try
            {
                var uplink = StartUplink("ws://127.0.0.1:" + port, false, Status.Opened);
                // Both values are shortened to 1, so a pending request and the heartbeat act
                // within the few dozen frames below.
                uplink.Timeout = 1;
                uplink.HeartBeatInterval = 1;
                var codes = new ConcurrentQueue<int>();
                // The request has no reply pending when Close runs. Its callback must then fire
                // exactly once, with LinkClosed, within 60 frames.
                new GetTopScores().SendAsync("battle", 10, r => codes.Enqueue(r.code));
                uplink.Close();
                for (int i = 0; i < 60; i++) Engine.Frame();
                Assert.Equal(new[] { Uplink.LinkClosed }, codes);

                // The same component reconnects to the same server, so the second half checks that
                // a closed link recovers.
                uplink.Connect();
                for (int i = 0; i < 500 && uplink.Status != Status.Opened; i++) { Engine.Frame(); Thread.Sleep(10); }
                // Trace logging goes to the console. Console output is swapped for a synchronized
                // writer, because the socket may write from other threads.
                uplink.LogLevel = WebSocketSharp.LogLevel.Trace;
                var log = new StringWriter();
                TextWriter stdout = Console.Out;
                Console.SetOut(TextWriter.Synchronized(log));
                new GetTopScores().SendAsync("battle", 10);
                for (int i = 0; i < 45; i++) Engine.Frame();
                // The console is restored before Close, so only the frames after the send are
                // captured.
                Console.SetOut(stdout);
                uplink.Close();
                Assert.Contains("Uplink heartbeat...", log.ToString());
                Assert.Empty(Engine.Errors);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void WithNoServerTheLinkReportsClosedAndRequestsFailWithoutException()
        {
            Engine.Reset();
            // A free port with nothing listening, so the link is expected to settle on Closed.
            var uplink = StartUplink("ws://127.0.0.1:" + UplinkServer.Server.FreePort(), false, Status.Closed);
            Assert.Equal(Status.Closed, uplink.Status);
            // With the link closed, the call returns at once with TimeoutError instead of
            // throwing.
            Assert.Equal(Uplink.TimeoutError, ScoreBoard.GetTopScores("battle", 10).code);
            Engine.Frame();
            Assert.Empty(Engine.Errors);
        }
    }
}
