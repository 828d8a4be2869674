/*
 * Broadcasts an arbitrary JSON message to a match identified by id through a "match_broadcast"
 * request. Both the async and blocking forms build a new request on each call.
 */
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class MatchBroadcast : UplinkMessage<MatchBroadcastResponse>
    {
        public MatchBroadcast()
         : base()
        {
        }

        /// <summary>
        /// message may be any JToken and is placed on the request unchanged.
        /// </summary>
        public void SendAsync(string id, global::Newtonsoft.Json.Linq.JToken message,
            System.Action<MatchBroadcastResponse> success = null,
            System.Action<MatchBroadcastResponse> error = null)
        {
            MatchBroadcastRequest request = new MatchBroadcastRequest();
            request.id = id;
            request.message = message;

            // A null error picks the base overload that takes only success.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public MatchBroadcastResponse Send(string id, JToken message)
        {
            MatchBroadcastRequest request = new MatchBroadcastRequest();
            request.id = id;
            request.message = message;
            return base.Send(request);
        }
    }

    class MatchBroadcastRequest : UplinkRequest
    {
        public MatchBroadcastRequest()
         : base()
        {
            request = "match_broadcast";
        }

        public string id { get; set; }

        public JToken message { get; set; }
    }

    /// <summary>
    /// Declares no properties, so callers get nothing beyond what the base response carries.
    /// </summary>
    public class MatchBroadcastResponse : UplinkResponse
    {
        public MatchBroadcastResponse() { }
    }
}
