// Stand-in for the game's server: score boards (register_score, get_scores, get_topscores,
// update_score, remove_score), kept in memory.
// Register modes: NORMAL adds a row per score; LATEST, LOWEST, HIGHEST and CUMULATIVE keep one row
// per uid (the newest, the lowest, the highest, the running sum). Rows come back best first: highest
// score first, or lowest first on a board last registered with LOWEST; equal scores keep the order
// they were reached in. A board with no rows (or none inside "days") answers 601.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UplinkServer
{
    public class Scores
    {
        static readonly string[] Modes = { "NORMAL", "LATEST", "LOWEST", "HIGHEST", "CUMULATIVE" };

        class Row
        {
            public string Uid;
            public double Score;
            public JToken Details;
            public DateTime Date;      // server time of the last change
        }

        class Board
        {
            public string Mode = "NORMAL";
            public readonly List<Row> Rows = new List<Row>();

            public IEnumerable<Row> Ranked()
            {
                return Mode == "LOWEST" ? Rows.OrderBy(r => r.Score) : Rows.OrderByDescending(r => r.Score);
            }
        }

        readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();

        /// <summary>Server time; a test may set it to place scores on other days.</summary>
        public Func<DateTime> Now { get; set; } = () => DateTime.Now;

        // register_score {uid, board, date, score, details, mode} -> {}
        public JObject Register(Call call)
        {
            string uid = call.Required("uid");
            string name = call.Required("board");
            double score = Number(call.Request["score"]);
            string mode = (call.String("mode") ?? "NORMAL").ToUpperInvariant();
            if (int.TryParse(mode, out int index) && index >= 0 && index < Modes.Length) mode = Modes[index];
            if (Array.IndexOf(Modes, mode) < 0) throw new RequestError(ErrorCodes.InvalidParam, "unknown mode: " + mode);
            JToken details = call.Request["details"]?.DeepClone() ?? new JObject();

            if (!boards.TryGetValue(name, out var board)) boards[name] = board = new Board();
            board.Mode = mode;

            var incoming = new Row { Uid = uid, Score = score, Details = details, Date = Now() };
            var existing = mode == "NORMAL" ? null : board.Rows.FirstOrDefault(r => r.Uid == uid);
            if (existing == null) board.Rows.Add(incoming);
            else Combine(existing, incoming, mode);
            return null;
        }

        /// <summary>
        /// get_scores {board, days, count} / get_topscores {board, count}: board is a name -> {scores:
        /// [rows]} (601 when empty), or a list of names -> {boards: {name: [rows]}} with every name
        /// present. A row is {uid, place, score, details}. days &lt;= 0 or count &lt;= 0: no limit.
        /// </summary>
        public JObject Get(Call call, bool withDays)
        {
            int days = withDays ? call.Int("days", 0) : 0;
            int count = call.Int("count", 0);
            var board = call.Request["board"];

            if (board is JArray list)
            {
                var result = new JObject();
                foreach (var item in list)
                {
                    string name = Json.Text(item);
                    if (name != null) result[name] = Rows(name, days, count);
                }
                return new JObject { ["boards"] = result };
            }

            string single = Json.Text(board);
            if (string.IsNullOrEmpty(single)) throw new RequestError(ErrorCodes.InvalidParam, "missing 'board'");
            var rows = Rows(single, days, count);
            if (rows.Count == 0) throw new RequestError(ErrorCodes.BoardDoesNotExist, "no records on board " + single);
            return new JObject { ["scores"] = rows };
        }

        // update_score {board, olduid, newuid} -> {count}: the old uid's rows move to the new uid
        public JObject Update(Call call)
        {
            string name = call.Required("board");
            string oldUid = call.Required("olduid");
            string newUid = call.Required("newuid");
            if (!boards.TryGetValue(name, out var board)) throw new RequestError(ErrorCodes.BoardDoesNotExist, "no board " + name);

            var moving = board.Rows.Where(r => r.Uid == oldUid).ToList();
            if (oldUid == newUid) return new JObject { ["count"] = moving.Count };
            foreach (var row in moving)
            {
                var target = board.Mode == "NORMAL" ? null : board.Rows.FirstOrDefault(r => r.Uid == newUid);
                if (target == null)
                {
                    row.Uid = newUid;
                }
                else
                {
                    board.Rows.Remove(row);
                    Combine(target, row, board.Mode);
                }
            }
            return new JObject { ["count"] = moving.Count };
        }

        // remove_score {uid, board} -> {count}
        public JObject Remove(Call call)
        {
            string uid = call.Required("uid");
            string name = call.Required("board");
            if (!boards.TryGetValue(name, out var board)) throw new RequestError(ErrorCodes.BoardDoesNotExist, "no board " + name);
            int removed = board.Rows.RemoveAll(r => r.Uid == uid);
            return new JObject { ["count"] = removed };
        }

        JArray Rows(string name, int days, int count)
        {
            var rows = new JArray();
            if (!boards.TryGetValue(name, out var board)) return rows;
            DateTime since = days > 0 ? Now().AddDays(-days) : DateTime.MinValue;
            int place = 0;
            foreach (var row in board.Ranked())
            {
                if (row.Date < since) continue;
                if (count > 0 && place >= count) break;
                place++;
                rows.Add(new JObject
                {
                    ["uid"] = row.Uid,
                    ["place"] = place,
                    ["score"] = row.Score,
                    ["details"] = row.Details.DeepClone(),
                });
            }
            return rows;
        }

        /// <summary>
        /// Folds another row of the same uid into <paramref name="row"/> by the board's mode; the
        /// newer of the two counts as the later registration.
        /// </summary>
        static void Combine(Row row, Row other, string mode)
        {
            bool otherIsNewer = other.Date >= row.Date;
            bool take;
            switch (mode)
            {
                case "CUMULATIVE":
                    row.Score += other.Score;
                    if (otherIsNewer) { row.Details = other.Details; row.Date = other.Date; }
                    return;
                case "HIGHEST": take = other.Score > row.Score; break;
                case "LOWEST": take = other.Score < row.Score; break;
                default: take = otherIsNewer; break;   // LATEST
            }
            if (!take) return;
            row.Score = other.Score;
            row.Details = other.Details;
            row.Date = other.Date;
        }

        static double Number(JToken token)
        {
            if (token != null && (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)) return (double)token;
            if (token != null && double.TryParse((string)token, System.Globalization.NumberStyles.Float,
                                                 System.Globalization.CultureInfo.InvariantCulture, out double value)) return value;
            throw new RequestError(ErrorCodes.InvalidParam, "'score' must be a number");
        }
    }
}
