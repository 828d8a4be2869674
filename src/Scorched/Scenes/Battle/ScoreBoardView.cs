/*
 * Builds a rich-text score summary for the battle scene from up to three remote leaderboards: best
 * battles of the past day, today's race board and this week's race board. Init fetches each board
 * in turn and appends one titled section per board to Content through PrepareContent, WriteTitle
 * and WriteLine. WriteContent then copies the finished text to the Board label, so it must follow
 * Init. Ready reports whether any section was written.
 */
namespace Scorched.Scenes.Battle
{
    using System;
    using System.Globalization;
    using Newtonsoft.Json.Linq;
    using Wellaren.Uplink;
    using Wellaren.Uplink.Message;
    using UnityEngine;
    using UnityEngine.UI;
    using Scorched.Communication;
    using Scorched.Core;
    using Scorched.UI;

    public class ScoreBoardView : MonoBehaviour
    {
        private const int recordCount = 10;

        public RankPanel RankPanel;
        public Text Board;

        /// <summary>
        /// Content is either empty after the early return or ends with Init's trailing newline. If
        /// every board fails it is just "\n", length 1, so a length over 5 means at least one
        /// section title was written.
        /// </summary>
        public bool Ready => this.Content.Length > 5;

        private string Content { get; set; }

        public void Init()
        {
            this.Content = string.Empty;

            // Without multiplayer or an open uplink, Content stays empty, RankPanel is left
            // untouched and no requests are made.
            if (!Session.Instance.ActiveMission.MultiplayerEnabled || Uplink.Instance.Status != Status.Opened)
            {
                return;
            }

            this.RankPanel.Init(Session.Instance.ActiveMission.Player.Rank, 0);

            // best battles
            GetScoresResponse response = ScoreBoard.GetScores(ScoreBoard.Boards.battle.ToString(), days: 1, count: recordCount);
            this.PrepareContent(response, LangManager.GetText("ScoreBoard.BestBattles"), true);

            var date = DateTime.Now;

            // daily race
            var board = ScoreBoard.Boards.daily + "_" + date.Year + date.Month.ToString("00") + date.Day.ToString("00");
            response = ScoreBoard.GetTopScores(board, recordCount);
            this.PrepareContent(response, LangManager.GetText("ScoreBoard.DailyRace"));

            // weekly race
            var week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
            board = ScoreBoard.Boards.weekly + "_" + date.Year + week.ToString("00");
            response = ScoreBoard.GetTopScores(board, recordCount);
            this.PrepareContent(response, LangManager.GetText("ScoreBoard.WeeklyRace"));

            this.Content += "\n";
        }

        private void PrepareContent(GetScoresResponse resp, string title, bool unitNameRequired = false)
        {
            // non error or no records
            if (resp.code != 0 && resp.code != 601)
            {
                return;
            }

            this.WriteTitle(title);

            if (resp.code == 0)
            {
                // there is data
                foreach (JObject record in resp.scores)
                {
                    // A row whose uid equals the session's UID is the player's own and is
                    // highlighted by WriteLine.
                    this.WriteLine(this.GetRecord(record, unitNameRequired), record["uid"].ToString() == Session.Instance.UID);
                }
            }
            else
            {
                // no data
                this.WriteLine(LangManager.GetText("ScoreBoard.NoRecord"), false);
            }
        }

        private void WriteTitle(string title)
        {
            // The blank-line separator is skipped only for the very first text, so sections are
            // parted by an empty line without a leading one.
            if (this.Content != string.Empty)
            {
                this.Content += "\n\n";
            }

            this.Content += " <color=#EAE72DFF><size=\"28\">" + title + "</size></color>";
        }

        private void WriteLine(string line, bool mine)
        {
            if (this.Content != string.Empty)
            {
                this.Content += "\n";
            }

            // Rows are indented two spaces, and the player's own row is also wrapped in a color
            // tag.
            if (mine)
            {
                this.Content += "  <color=#FFFFFFFF>" + line + "</color>";
            }
            else
            {
                this.Content += "  " + line;
            }
        }

        private string GetRecord(JObject record, bool unitNameRequired)
        {
            if (unitNameRequired)
            {
                // Place is padded to two digits and score grouped with n0. For example, place 3
                // with score 12345 gives "03. name (unit) - 12,345" in an English culture. The
                // unit appears only for the battle board.
                return $"{record["place"].ToObject<int>().ToString("00")}. {record["details"]["name"]} ({record["details"]["unit"]}) - {record["score"]:n0}";
            }

            return $"{record["place"].ToObject<int>().ToString("00")}. {record["details"]["name"]} - {record["score"]:n0}";
        }

        public void WriteContent()
        {
            // Only this assignment touches the label, so text built by Init stays invisible until
            // this is called.
            this.Board.text = this.Content;
        }
    }
}
