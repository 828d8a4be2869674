// Stand-in for the game's server: event logging (register_event, register_events), kept in
// memory as {uid, name, info, date, received}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UplinkServer
{
    public class Events
    {
        readonly List<JObject> events = new List<JObject>();

        /// <summary>A copy of every event received so far, oldest first, for tests.</summary>
        public JObject[] Recorded()
        {
            return events.Select(e => (JObject)e.DeepClone()).ToArray();
        }

        // register_event {uid, name, info} -> {count}
        public JObject RegisterOne(Call call)
        {
            Add(call.String("uid"), call.Request);
            return new JObject { ["count"] = 1 };
        }

        // register_events {uid, events: [{name, info, date}]} -> {count}
        public JObject RegisterMany(Call call)
        {
            if (!(call.Request["events"] is JArray batch) || batch.Any(e => !(e is JObject)))
                throw new RequestError(ErrorCodes.InvalidParam, "'events' must be an array of objects");
            string uid = call.String("uid");
            foreach (JObject e in batch) Add(uid, e);
            return new JObject { ["count"] = batch.Count };
        }

        void Add(string uid, JObject e)
        {
            string name = Json.Text(e["name"]);
            if (string.IsNullOrEmpty(name)) throw new RequestError(ErrorCodes.InvalidParam, "an event needs a 'name'");
            events.Add(new JObject
            {
                ["uid"] = uid,
                ["name"] = name,
                ["info"] = e["info"]?.DeepClone(),
                ["date"] = e["date"]?.DeepClone(),
                ["received"] = DateTime.Now.ToString("o"),
            });
        }
    }
}
