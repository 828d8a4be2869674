/*
 * Sends several events for one uid in a single "register_events" request, with all the events
 * given as one JToken, instead of one RegisterEvent call per event. Send returns nothing and drops
 * the base result.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class RegisterEvents : UplinkMessage<RegisterEventsResponse>
    {
        public RegisterEvents()
         : base()
        {
        }

        public void SendAsync(string uid, JToken events,
            Action<RegisterEventsResponse> success = null,
            Action<RegisterEventsResponse> error = null)
        {
            RegisterEventsRequest request = new RegisterEventsRequest();
            request.uid = uid;
            request.events = events;

            // A null error selects the base overload that takes only success.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public void Send(string uid, JToken events)
        {
            RegisterEventsRequest request = new RegisterEventsRequest();
            request.uid = uid;
            request.events = events;
            base.Send(request);
        }
    }

    class RegisterEventsRequest : UplinkRequest
    {
        public RegisterEventsRequest()
         : base()
        {
            request = "register_events";
        }

        public string uid { get; set; }

        /// <summary>
        /// The token's shape is not checked; whatever is passed goes into the request as it is.
        /// </summary>
        public JToken events { get; set; }
    }

    public class RegisterEventsResponse : UplinkResponse
    {
        public RegisterEventsResponse() { }
    }
}
