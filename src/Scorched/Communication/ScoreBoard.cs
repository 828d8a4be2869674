/*
 * Records a player's results on online leaderboards and pays out prizes for past daily and weekly
 * boards where the player placed. Register writes each result to the overall, per-level, daily and
 * weekly boards, under keys built from the date. CheckScoreBoards rebuilds the same keys to walk
 * forward from three markers (daily, weekly, beginner bonus) kept in a per-player check record. It
 * stops at the first prize found and holds it until ClaimIt pays it and moves the matching marker
 * past it. A separate cache of level top scores feeds the per-level listings and the per-rank
 * winner tables, and one shared instance holds all this state.
 */
using Newtonsoft.Json.Linq;
using Wellaren.Uplink.Message;
using CyviLin.Util;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Scenes.Hangar;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Communication
{
    public class ScoreBoard
    {
        /// <summary>
        /// Cache of level top scores, keyed by the board key from LevelName, each value an array of
        /// score rows. It stays null until the first successful fetch, which is what
        /// LevelScoresAvailable reports.
        /// </summary>
        JObject LevelScores;
        /// <summary>
        /// Set whenever a check moves a marker, so CheckScoreBoards writes the check record once at
        /// its end instead of after each step.
        /// </summary>
        bool storeChecks;

        /// <summary>
        /// Member names are used through ToString as board key prefixes, so renaming one changes
        /// the keys read and written on the server.
        /// </summary>
        public enum Boards
        {
            battle,
            daily,
            weekly,
            check,
            level,
        }
        /// <summary>
        /// Records which marker ClaimIt must advance once the held prize is paid.
        /// </summary>
        enum EPrizeType
        {
            Daily,
            Weekly,
            BestBeginner
        }

        public DateTime CheckedDate { get; set; }
        public DateTime CheckedBbDate { get; set; }
        public DateTime CheckedWeek { get; set; }
        public float Prize { get; set; }
        public string PrizeText { get; set; }
        EPrizeType PrizeType { get; set; }
        /// <summary>
        /// Event payload for the held prize. It is recreated on every check, so it only ever
        /// describes the current prize.
        /// </summary>
        JObject PrizeReport { get; set; }

        static ScoreBoard instance;
        public static ScoreBoard Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ScoreBoard();
                }
                return instance;
            }
        }
        /// <summary>
        /// CheckedWeek is left at its default here; CheckScoreBoards loads all three markers when
        /// CheckedDate is still the default.
        /// </summary>
        private ScoreBoard()
        {
            this.CheckedDate = default(DateTime);
            this.CheckedBbDate = default(DateTime);
            this.Prize = 0f;
            this.PrizeText = string.Empty;
            this.PrizeReport = new JObject();
        }

        #region score register 
        /// <summary>
        /// Each result goes to four boards. The level board key is zero padded, so level 7 gives
        /// "level_007". The daily key is the year plus a two-digit month and day, and week 3 gives
        /// the weekly key a "03" suffix; CheckDailyRace and CheckWeeklyRace must build the same
        /// strings to find these boards.
        /// </summary>
        public static void Register(float score, int starCount, int levelIndex)
        {
            if (Config.Development)
            {
                return;
            }

            SendScore(Boards.battle.ToString(), score, RegisterScore.Mode.NORMAL);
            SendScore(Boards.level + "_" + levelIndex.ToString("000"), score, RegisterScore.Mode.NORMAL, starCount);

            var now = System.DateTime.Now;
            string date = Boards.daily + "_" + now.Year + now.Month.ToString("00") + now.Day.ToString("00");
            SendScore(date, score, RegisterScore.Mode.CUMULATIVE);

            string week = Boards.weekly + "_" + now.Year + GetWeek(now).ToString("00");
            SendScore(week, score, RegisterScore.Mode.CUMULATIVE);
        }
        /// <summary>
        /// A starCount of -1 means none was given, and the starcount detail is then left out. Only
        /// the level board passes one.
        /// </summary>
        private static void SendScore(string board, float score, RegisterScore.Mode mode, int starCount = -1)
        {
            var reg = new RegisterScore();
            var details = new JObject();
            details.Add("name", LocalData.Instance.LocalPlayer.Name);
            details.Add("unit", Session.Instance.ActiveMission.Player.ActiveUnit.Name);

            if (starCount != -1)
            {
                details.Add("starcount", starCount);
            }

            reg.SendAsync(Session.Instance.UID, board, score, details, mode);
        }
        #endregion

        #region score retrieval
        public static GetScoresResponse GetScores(string board, int days, int count)
        {
            var req = new GetScores();
            return req.Send(board, days, count);
        }
        public static GetScoresResponse GetTopScores(string board, int count)
        {
            var req = new GetTopScores();
            return req.Send(board, count);
        }

        public static int GetWeek(DateTime date)
        {
            // Week 1 is the week containing 1 January, and weeks start on Monday. If 1 January is
            // a Sunday, it is week 1 and 2 January is week 2. The Gregorian calendar is used on
            // every device, as the board keys pair the week with the Gregorian year.
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        }

        /// <summary>
        /// The first day of the week after the one holding date: the next Monday, or 1 January when
        /// the year ends first, as GetWeek counts a short last week and a short week 1.
        /// </summary>
        static DateTime NextWeek(DateTime date)
        {
            // Worked example: Sunday gives (0+6)%7 = 6, so 1 day is added; Wednesday gives 2, so 5
            // days; Monday gives 0, so a full 7. The time of day is kept.
            DateTime next = date.AddDays(7 - ((int)date.DayOfWeek + 6) % 7);
            // Going back by next.Day - 1 days lands on 1 January, since a step of at most seven
            // days out of the year lands in January.
            return next.Year == date.Year ? next : next.AddDays(1 - next.Day);
        }

        public void CheckScoreBoards()
        {
            // An unclaimed prize blocks new checks, so only one prize is offered at a time.
            if (this.Prize > 0) return;

            this.Prize = 0;
            this.PrizeText = string.Empty;
            this.PrizeReport = new JObject();
            Scorched.Core.SceneController.Instance<HangarSceneController>().UpdateScoreBoardNotification(string.Empty);
            this.storeChecks = false;

            // The stored markers are read only while CheckedDate is still the default, normally on
            // the first check in a session.
            if (CheckedDate == default(DateTime))
            {
                var req = new ReadDocStore();
                var get = req.Send(Boards.check.ToString(), "uid == '" + Session.Instance.UID + "'", string.Empty);
                // With no readable record, all markers start now and are stored. Nothing is
                // checked, so earlier boards pay nothing.
                if (get.code != 0 || get.count == 0)
                {
                    this.CheckedDate = DateTime.Now;
                    this.CheckedBbDate = this.CheckedDate;
                    this.CheckedWeek = this.CheckedDate;
                    StoreCheckedDate();
                    return;
                }
                this.CheckedDate = get.result[0]["date"].ToObject<DateTime>();
                this.CheckedBbDate = get.result[0]["datebb"].ToObject<DateTime>();
                // A week value with no colon is not read as a date-time; the week marker then
                // starts at the daily marker.
                if (get.result[0]["week"].ToString().IndexOf(":") == -1)
                {
                    this.CheckedWeek = this.CheckedDate;
                }
                else
                {
                    this.CheckedWeek = get.result[0]["week"].ToObject<DateTime>();
                }
            }

            // The weekly race is checked first, then the daily race, then the bonus. Each later
            // check runs only while no prize has been found.
            CheckWeeklyRace();
            if (this.Prize <= 0) CheckDailyRace();
            if (this.Prize <= 0) CheckBestBeginner();

            if (this.Prize > 0)
            {
                Scorched.Core.SceneController.Instance<HangarSceneController>().UpdateScoreBoardNotification("$");
            }
            else if ((DateTime.Now - this.CheckedDate).Days != 0)
            {
                this.CheckedDate = DateTime.Now;
                this.CheckedBbDate = this.CheckedDate;
                this.CheckedWeek = this.CheckedDate;
                this.storeChecks = true;
            }

            if (storeChecks)
            {
                StoreCheckedDate();
            }
        }
        /// <summary>
        /// The bonus needs more than three game starts, a full day since CheckedBbDate, a player
        /// rank no higher than the configured AdRank, and a Rnd.Range(0, 100) roll below 70.
        /// </summary>
        private void CheckBestBeginner()
        {
            if (LocalData.Instance.GameStarts > 3)
            {
                if ((DateTime.Now - this.CheckedBbDate).Days != 0
                    && Session.Instance.ActiveMission.Player.Rank <= Defaults.Get<Rank>("Defaults.AdRank")
                    && Rnd.Range(0, 100) < 70
                    )
                {
                    this.Prize = Defaults.Get<float>("Prizes.BestBeginnerPrize");
                    this.PrizeText = string.Format(LangManager.GetText("ScoreBoard.BestBeginner"), this.Prize);
                    this.PrizeType = EPrizeType.BestBeginner;
                    this.PrizeReport.Add("Type", this.PrizeType.ToString());
                    this.PrizeReport.Add("Prize", Math.Round(this.Prize, 2));
                    return;
                }
            }
            // Reached whenever no bonus is given, including the first three game starts. A day
            // that has passed is marked checked, so the next roll waits at least a day; checks
            // within the day leave the date, so a roll is still reached a day after it.
            if ((DateTime.Now - this.CheckedBbDate).Days != 0)
            {
                this.CheckedBbDate = DateTime.Now;
                this.storeChecks = true;
            }
        }
        /// <summary>
        /// The loop visits one daily board per day still a full day behind now. The marker keeps
        /// its time of day, so a marker set yesterday at 20:00 reaches yesterday's board only after
        /// 20:00 today.
        /// </summary>
        private void CheckDailyRace()
        {
            int safety = 100;
            while ((DateTime.Now - this.CheckedDate).Days > 0)
            {
                string date = Boards.daily + "_" + this.CheckedDate.Year + this.CheckedDate.Month.ToString("00") + this.CheckedDate.Day.ToString("00");
                string displayDate = LangManager.GetOrdinal(this.CheckedDate.Day) + " of " + this.CheckedDate.ToString("MMMM");
                var results = GetTopScores(date, Defaults.Get<int>("Defaults.ScoreBoardPoolSize"));
                // On a failed request the day is still skipped, so that board is never checked
                // again.
                if (results.code == 0)
                {
                    int rank = 0;
                    foreach (JObject row in results.scores)
                    {
                        // Rank is the player's 1-based position in the returned list, so only
                        // players inside the configured pool size can win.
                        rank++;
                        if (row.GetValue("uid").ToString() == Session.Instance.UID)
                        {
                            this.Prize = GameMechanics.GetScoreBoardWinnerReward(rank);
                            this.PrizeText = string.Format(LangManager.GetText("ScoreBoard.WonDaily"), LangManager.GetOrdinal(rank), displayDate, this.Prize);
                            this.PrizeType = EPrizeType.Daily;
                            this.PrizeReport.Add("Type", this.PrizeType.ToString());
                            this.PrizeReport.Add("Date", this.CheckedDate.Year + this.CheckedDate.Month.ToString("00") + this.CheckedDate.Day.ToString("00"));
                            this.PrizeReport.Add("Prize", Math.Round(this.Prize, 2));
                            // The marker stays on the winning day; ClaimIt moves it one day on,
                            // and the next check resumes from there.
                            return;
                        }
                    }
                }
                this.CheckedDate = this.CheckedDate.AddDays(1);
                this.storeChecks = true;
                // This stops a long gap: safety is tested from 100 down to 0 and breaks on -1, so
                // at most 102 days are walked per check.
                if (safety-- < 0) break;
            }
        }
        private void CheckWeeklyRace()
        {
            int safety = 100;
            // Same walk as the daily race, one week of GetWeek at a time. The week number comes
            // from GetWeek on the checked date, paired with that date's year, to match the key
            // Register writes.
            while ((DateTime.Now - this.CheckedWeek).Days >= 7)
            {
                string date = Boards.weekly + "_" + this.CheckedWeek.Year + GetWeek(this.CheckedWeek).ToString("00");
                string displayDate = LangManager.GetOrdinal(GetWeek(this.CheckedWeek));
                var results = GetTopScores(date, Defaults.Get<int>("Defaults.ScoreBoardPoolSize"));
                if (results.code == 0)
                {
                    int rank = 0;
                    foreach (JObject row in results.scores)
                    {
                        rank++;
                        if (row.GetValue("uid").ToString() == Session.Instance.UID)
                        {
                            // The daily reward for the same rank, scaled by the configured weekly
                            // multiplier.
                            this.Prize = GameMechanics.GetScoreBoardWinnerReward(rank) * Defaults.Get<float>("Calculation.ScoreBoardWeeklyMultiplier");
                            this.PrizeText = string.Format(LangManager.GetText("ScoreBoard.WonWeekly"), LangManager.GetOrdinal(rank), displayDate, this.Prize);
                            this.PrizeType = EPrizeType.Weekly;
                            this.PrizeReport.Add("Type", this.PrizeType.ToString());
                            this.PrizeReport.Add("Week", this.CheckedWeek.Year + GetWeek(this.CheckedWeek).ToString("00"));
                            this.PrizeReport.Add("Prize", Math.Round(this.Prize, 2));
                            return;
                        }
                    }
                }
                this.CheckedWeek = NextWeek(this.CheckedWeek);
                this.storeChecks = true;
                if (safety-- < 0) break;
            }
        }

        /// <summary>
        /// It pays the held prize into the player's stash, saves the mission, reports the claim,
        /// refreshes the stash display, and then moves the marker for the prize type past the paid
        /// board. The notification is not cleared here; the next CheckScoreBoards clears it.
        /// </summary>
        public void ClaimIt()
        {
            if (this.Prize <= 0) return;

            Audio.AudioController.Instance.PlaySound(Audio.Sound.coin_added);
            Session.Instance.ActiveMission.Player.Stash += this.Prize;
            Session.Instance.ActiveMission.Save();
            Events.ReportEvent("ScoreBoardClaim", this.PrizeReport);
            Core.SceneController.Instance<HangarSceneController>().Stash.text = Session.Instance.ActiveMission.Player.StashString;
            switch (this.PrizeType)
            {
                case EPrizeType.Daily:
                    this.CheckedDate = this.CheckedDate.AddDays(1);
                    break;

                case EPrizeType.Weekly:
                    this.CheckedWeek = NextWeek(this.CheckedWeek);
                    break;

                case EPrizeType.BestBeginner:
                    this.CheckedBbDate = DateTime.Now;
                    break;
            }

            // The record is stored before Prize is cleared. Clearing Prize lets the next
            // CheckScoreBoards run again.
            StoreCheckedDate();

            this.Prize = 0f;
        }

        /// <summary>
        /// Moving all markers to now skips every past board unchecked and drops any held prize.
        /// </summary>
        public void ResetCheckedDates()
        {
            this.Prize = 0;
            Scorched.Core.SceneController.Instance<HangarSceneController>().UpdateScoreBoardNotification(string.Empty);
            this.CheckedDate = DateTime.Now;
            this.CheckedBbDate = this.CheckedDate;
            this.CheckedWeek = this.CheckedDate;
            StoreCheckedDate();
        }
        private void StoreCheckedDate()
        {
            JObject rec = new JObject();
            rec.Add("uid", Session.Instance.UID);
            rec.Add("date", this.CheckedDate);
            rec.Add("datebb", this.CheckedBbDate);
            rec.Add("week", this.CheckedWeek);

            var req = new UpdateDocStore();
            // The record is matched by the same uid filter CheckScoreBoards reads it with.
            req.SendAsync(Boards.check.ToString(), "uid == '" + Session.Instance.UID + "'", rec, true);
        }
        #endregion

        #region score modification
        /// <summary>
        /// Only the battle board and today's daily and this week's weekly boards are moved to the
        /// new uid. Level boards and older boards keep the old one.
        /// </summary>
        public void ChangeUid(string oldUid, string newUid)
        {
            SendUpdateScore(Boards.battle.ToString(), oldUid, newUid);

            var now = System.DateTime.Now;
            string daily = Boards.daily + "_" + now.Year + now.Month.ToString("00") + now.Day.ToString("00");
            SendUpdateScore(daily, oldUid, newUid);

            string week = Boards.weekly + "_" + now.Year + GetWeek(now).ToString("00");
            SendUpdateScore(week, oldUid, newUid);
        }

        private static void SendUpdateScore(string board, string oldUid, string newUid)
        {
            var req = new UpdateScore();
            req.SendAsync(board, oldUid, newUid);
        }
        #endregion

        #region level score updates
        /// <summary>
        /// The level range is inclusive at both ends. The result reaches the cache later, through
        /// LevelScoresUpdated.
        /// </summary>
        public void UpdateAllLevelScores(int minLevel, int maxLevel, int count)
        {
            var boards = new List<string>();
            for (int lvl = minLevel; lvl <= maxLevel; lvl++)
            {
                boards.Add(LevelName(lvl));
            }
            var req = new GetMultiTopScores();
            req.SendAsync(boards, count, LevelScoresUpdated, null, 15);
        }
        /// <summary>
        /// Boards in the response are added or replaced, and boards not in it keep their cached
        /// scores. A failed response leaves the cache unchanged, and null if nothing was loaded
        /// before.
        /// </summary>
        private void LevelScoresUpdated(GetMultiScoresResponse response)
        {
            if (response.code != 0) return;

            if (this.LevelScores == null) this.LevelScores = new JObject();
            foreach (var board in response.boards)
            {
                if (this.LevelScores[board.Key] == null)
                {
                    this.LevelScores.Add(board.Key, board.Value);
                }
                else
                {
                    this.LevelScores[board.Key] = board.Value;
                }
            }
        }

        /// <summary>
        /// A blocking fetch that replaces one board's cached scores; a failed request leaves the
        /// cache as it was.
        /// </summary>
        public void UpdateLevelScore(int index, int count)
        {
            string board = LevelName(index);
            var req = new GetTopScores();
            var get = req.Send(board, count);
            if (get.code != 0) return;

            if (this.LevelScores == null) this.LevelScores = new JObject();
            this.LevelScores[board] = JArray.FromObject(get.scores);
        }
        /// <summary>
        /// It returns an empty array before anything is cached. A level whose board is not cached
        /// gives null, since a missing key cast to JArray is null.
        /// </summary>
        public JArray GetLevelScores(int level)
        {
            return this.LevelScores == null ? new JArray() : (JArray)this.LevelScores[LevelName(level)];
        }
        public bool LevelScoresAvailable
        {
            get
            {
                return !(this.LevelScores == null);
            }
        }

        static string LevelName(int index)
        {
            return Boards.level + "_" + index.ToString("000");
        }
        #endregion

        #region rank scores
        /// <summary>
        /// Returns null before any level scores are cached, and otherwise up to three entries, so
        /// possibly an empty list.
        /// </summary>
        public List<ScoreCollector> GetRankWinners(Rank rank)
        {
            if (this.LevelScores == null) return null;

            // get the level indexes allocated to this Rank
            int minLevel = ((int)rank * Scorched.Core.Battle.LevelData.LevelPerRank);
            // The range excludes maxLevel; with LevelPerRank 10, rank 2 covers levels 20 to 29.
            int maxLevel = minLevel + Scorched.Core.Battle.LevelData.LevelPerRank;

            var collectors = new Dictionary<string, ScoreCollector>();
            for (int i = minLevel; i < maxLevel; i++)
            {
                // add the scores from these levels into one store
                // A level the cache does not hold yet adds no scores.
                JArray scores = (JArray)this.LevelScores[LevelName(i)] ?? new JArray();
                foreach (JObject score in scores)
                {
                    if (collectors.ContainsKey(score["uid"].ToObject<string>()))
                    {
                        // A player's scores are summed over all of the rank's levels. The name is
                        // taken from the first row seen for that uid.
                        collectors[score["uid"].ToObject<string>()].score += score["score"].ToObject<float>();
                    }
                    else
                    {
                        var collector = new ScoreCollector();
                        collector.uid = score["uid"].ToObject<string>();
                        collector.name = score["details"]["name"].ToObject<string>();
                        collector.score = score["score"].ToObject<float>();
                        collectors.Add(score["uid"].ToObject<string>(), collector);
                    }
                }
            }
            // sort the list in descending order
            var array = new ScoreCollector[collectors.Count];
            collectors.Values.CopyTo(array, 0);
            Array.Sort(array, new ScoreComparator());
            List<ScoreCollector> list = new List<ScoreCollector>(array);
            // prune the list down to only the top 3
            while (list.Count > 3)
            {
                list.RemoveAt(list.Count - 1);
            }

            return list;
        }
        #endregion
    }
}
