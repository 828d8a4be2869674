// Stand-in for the game's server: document stores (read_docstore, write_docstore,
// update_docstore, delete_docstore), kept in memory. A store is created by its first write; any
// name works (the game uses device, register, check, persistent).
// Search strings are what the client builds: Field == 'value'. Also understood: != , several
// conditions joined by && (or "and"), values in '…' or "…", or bare numbers/true/false/null,
// dotted field paths. An empty search matches every document. Order: "Field [asc|desc], ...".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UplinkServer
{
    public class DocStores
    {
        readonly Dictionary<string, List<JObject>> stores = new Dictionary<string, List<JObject>>();

        /// <summary>A copy of a store's documents (empty when it does not exist), for tests.</summary>
        public JObject[] Documents(string store)
        {
            return stores.TryGetValue(store, out var docs) ? docs.Select(d => (JObject)d.DeepClone()).ToArray() : new JObject[0];
        }

        // read_docstore {store, search, order} -> {count, result: [documents]}
        public JObject Read(Call call)
        {
            var docs = Store(call, false);
            var found = docs.Where(Search.Parse(call.String("search")).Matches).ToList();
            found = Order(found, call.String("order"));
            return new JObject
            {
                ["count"] = found.Count,
                ["result"] = new JArray(found.Select(d => d.DeepClone())),
            };
        }

        // write_docstore {store, document} -> {count}; a document, or an array of documents
        public JObject Write(Call call)
        {
            var docs = Store(call, true);
            var document = call.Request["document"];
            var written = document is JArray array ? array.ToList() : new List<JToken> { document };
            if (written.Count == 0 || written.Any(d => !(d is JObject)))
                throw new RequestError(ErrorCodes.InvalidParam, "'document' must be an object or an array of objects");
            foreach (var doc in written) docs.Add((JObject)doc.DeepClone());
            return new JObject { ["count"] = written.Count };
        }

        // update_docstore {store, search, document, insert} -> {count}: each match is replaced by
        // the document; with no match the document is added when insert is true, else 350.
        public JObject Update(Call call)
        {
            var search = Search.Parse(call.String("search"));
            if (!(call.Request["document"] is JObject document))
                throw new RequestError(ErrorCodes.InvalidParam, "'document' must be an object");
            bool insert = call.Request["insert"]?.Type != JTokenType.Boolean || (bool)call.Request["insert"];

            var docs = Store(call, insert);
            int count = 0;
            for (int i = 0; i < docs.Count; i++)
            {
                if (!search.Matches(docs[i])) continue;
                docs[i] = (JObject)document.DeepClone();
                count++;
            }
            if (count == 0)
            {
                if (!insert) throw new RequestError(ErrorCodes.DocumentNotFound, "no document matches");
                docs.Add((JObject)document.DeepClone());
                count = 1;
            }
            return new JObject { ["count"] = count };
        }

        // delete_docstore {store, search} -> {count}
        public JObject Delete(Call call)
        {
            var docs = Store(call, false);
            int removed = docs.RemoveAll(Search.Parse(call.String("search")).Matches);
            return new JObject { ["count"] = removed };
        }

        List<JObject> Store(Call call, bool create)
        {
            string name = call.String("store");
            if (string.IsNullOrWhiteSpace(name)) throw new RequestError(ErrorCodes.InvalidStoreName, "missing store name");
            if (stores.TryGetValue(name, out var docs)) return docs;
            docs = new List<JObject>();
            if (create) stores[name] = docs;
            return docs;
        }

        static List<JObject> Order(List<JObject> docs, string order)
        {
            if (string.IsNullOrWhiteSpace(order)) return docs;
            IOrderedEnumerable<JObject> sorted = null;
            foreach (string part in order.Split(','))
            {
                var words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                string field = words[0];
                bool desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                if (words.Length > 2 || (words.Length == 2 && !desc && !words[1].Equals("asc", StringComparison.OrdinalIgnoreCase)))
                    throw new RequestError(ErrorCodes.QueryError, "cannot read order: " + order);
                Func<JObject, JToken> key = d => d.SelectToken(field);
                sorted = sorted == null
                    ? (desc ? docs.OrderByDescending(key, Comparer) : docs.OrderBy(key, Comparer))
                    : (desc ? sorted.ThenByDescending(key, Comparer) : sorted.ThenBy(key, Comparer));
            }
            return sorted == null ? docs : sorted.ToList();
        }

        static readonly IComparer<JToken> Comparer = Comparer<JToken>.Create((a, b) =>
        {
            string x = Json.Text(a), y = Json.Text(b);
            if (x == null || y == null) return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            if (IsNumber(a) && IsNumber(b)) return ((double)a).CompareTo((double)b);
            return string.CompareOrdinal(x, y);
        });

        static bool IsNumber(JToken t) { return t.Type == JTokenType.Integer || t.Type == JTokenType.Float; }

        /// <summary>A parsed search string: conditions that must all hold.</summary>
        class Search
        {
            class Condition { public string Field; public bool Equal; public string Value; public bool Quoted; }

            readonly List<Condition> conditions = new List<Condition>();

            public static Search Parse(string text)
            {
                var search = new Search();
                if (string.IsNullOrWhiteSpace(text)) return search;
                int pos = 0;
                while (true)
                {
                    var condition = new Condition();
                    condition.Field = Word(text, ref pos);
                    if (condition.Field == null) throw Fail(text);
                    Skip(text, ref pos);
                    if (At(text, pos, "==")) { condition.Equal = true; pos += 2; }
                    else if (At(text, pos, "!=")) { condition.Equal = false; pos += 2; }
                    else if (At(text, pos, "=")) { condition.Equal = true; pos += 1; }
                    else throw Fail(text);
                    Skip(text, ref pos);
                    if (pos < text.Length && (text[pos] == '\'' || text[pos] == '"'))
                    {
                        char quote = text[pos];
                        int end = text.IndexOf(quote, pos + 1);
                        if (end < 0) throw Fail(text);
                        condition.Value = text.Substring(pos + 1, end - pos - 1);
                        condition.Quoted = true;
                        pos = end + 1;
                    }
                    else
                    {
                        condition.Value = Word(text, ref pos);
                        if (condition.Value == null) throw Fail(text);
                    }
                    search.conditions.Add(condition);

                    Skip(text, ref pos);
                    if (pos >= text.Length) return search;
                    if (At(text, pos, "&&")) pos += 2;
                    else if (string.Equals(Word(text, ref pos), "and", StringComparison.OrdinalIgnoreCase)) { }
                    else throw Fail(text);
                }
            }

            public bool Matches(JObject doc)
            {
                foreach (var c in conditions)
                    if (Same(doc.SelectToken(c.Field), c) != c.Equal) return false;
                return true;
            }

            static bool Same(JToken token, Condition c)
            {
                if (!c.Quoted && c.Value == "null") return token == null || token.Type == JTokenType.Null;
                string text = Json.Text(token);
                if (text == null) return false;
                if (IsNumber(token) && double.TryParse(c.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    return (double)token == number;
                return text == c.Value;
            }

            static string Word(string text, ref int pos)
            {
                Skip(text, ref pos);
                var word = new StringBuilder();
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || "_.$-+".IndexOf(text[pos]) >= 0))
                    word.Append(text[pos++]);
                return word.Length == 0 ? null : word.ToString();
            }

            static void Skip(string text, ref int pos) { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

            static bool At(string text, int pos, string what) { return string.CompareOrdinal(text, pos, what, 0, what.Length) == 0; }

            static RequestError Fail(string text) { return new RequestError(ErrorCodes.QueryError, "cannot read search: " + text); }
        }
    }
}
