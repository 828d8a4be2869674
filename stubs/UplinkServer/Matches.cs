// Stand-in for the game's server: match making (match_signup, match_broadcast), kept in memory.
// A signup joins the open match of that name, or opens one; a match is full at rules.players
// parties (2 when not given). The other parties of the match get pushed messages, which carry a
// "request" key as the client's Uplink expects of server-pushed ones:
//   {request:"match_signup", name, matchid, init, parties}  when someone joins,
//   {request:"match_broadcast", id, from, message}           for each broadcast.
// A party is one connection; closing it leaves its matches.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UplinkServer
{
    public class Matches
    {
        class Party { public string Session; public JToken Info; }

        class Match
        {
            public string Id, Name;
            public JToken Init;
            public int Size;
            public readonly List<Party> Parties = new List<Party>();

            public JArray PartyList()
            {
                return new JArray(Parties.Select((p, i) => new JObject { ["party"] = i, ["info"] = p.Info?.DeepClone() }));
            }
        }

        readonly List<Match> matches = new List<Match>();

        // match_signup {name, rules, init, info} -> {name, matchid, init, parties: [{party, info}]}
        public JObject Signup(Call call)
        {
            string name = call.Required("name");
            var match = matches.FirstOrDefault(m => m.Name == name && m.Parties.Count < m.Size
                                                    && m.Parties.All(p => p.Session != call.Session));
            if (match == null)
            {
                int size = 2;
                if (call.Request["rules"] is JObject rules && rules["players"] != null
                    && int.TryParse(Json.Text(rules["players"]), out int players) && players >= 1) size = players;
                match = new Match { Id = Guid.NewGuid().ToString("N"), Name = name, Init = call.Request["init"]?.DeepClone(), Size = size };
                matches.Add(match);
            }
            match.Parties.Add(new Party { Session = call.Session, Info = call.Request["info"]?.DeepClone() });

            var reply = new JObject { ["name"] = match.Name, ["matchid"] = match.Id, ["init"] = match.Init?.DeepClone(), ["parties"] = match.PartyList() };
            foreach (var other in match.Parties.Where(p => p.Session != call.Session))
            {
                var push = (JObject)reply.DeepClone();
                push.AddFirst(new JProperty("request", "match_signup"));
                call.Push(other.Session, push);
            }
            return reply;
        }

        // match_broadcast {id, message} -> {count}: the message goes to the match's other parties
        public JObject Broadcast(Call call)
        {
            string id = call.Required("id");
            var match = matches.FirstOrDefault(m => m.Id == id);
            if (match == null) throw new RequestError(ErrorCodes.InvalidParam, "no match " + id);
            int from = match.Parties.FindIndex(p => p.Session == call.Session);
            if (from < 0) throw new RequestError(ErrorCodes.PermissionError, "not a party of match " + id);

            int count = 0;
            foreach (var other in match.Parties.Where(p => p.Session != call.Session))
            {
                call.Push(other.Session, new JObject
                {
                    ["request"] = "match_broadcast",
                    ["id"] = id,
                    ["from"] = from,
                    ["message"] = call.Request["message"]?.DeepClone(),
                });
                count++;
            }
            return new JObject { ["count"] = count };
        }

        /// <summary>A closed connection leaves every match; empty matches go.</summary>
        public void Leave(string session)
        {
            foreach (var match in matches) match.Parties.RemoveAll(p => p.Session == session);
            matches.RemoveAll(m => m.Parties.Count == 0);
        }
    }
}
