/*
 * Records one named event for a uid, with an arbitrary JSON info token, through a "register_event"
 * request; RegisterEvents sends a batch instead. The blocking Send discards the response, so only
 * the async form passes the reply on to callers.
 */
using System;

namespace Wellaren.Uplink.Message
{
    public class RegisterEvent : UplinkMessage<RegisterEventResponse>
    {
        public RegisterEvent()
         : base()
        {
        }

        /// <summary>
        /// info is typed as any JToken, so an object, an array or a plain value is placed on the
        /// request unchanged.
        /// </summary>
        public void SendAsync(string uid, string name, global::Newtonsoft.Json.Linq.JToken info,
            Action<RegisterEventResponse> success = null,
            Action<RegisterEventResponse> error = null)
        {
            RegisterEventRequest request = new RegisterEventRequest();
            request.uid = uid;
            request.name = name;
            request.info = info;

            // With no error callback, the base overload taking only success is used.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public void Send(string uid, string name, global::Newtonsoft.Json.Linq.JToken info)
        {
            RegisterEventRequest request = new RegisterEventRequest();
            request.uid = uid;
            request.name = name;
            request.info = info;
            base.Send(request);
        }
    }

    class RegisterEventRequest : UplinkRequest
    {
        public RegisterEventRequest()
         : base()
        {
            request = "register_event";
        }

        public string uid { get; set; }

        public string name { get; set; }

        public global::Newtonsoft.Json.Linq.JToken info { get; set; }
    }

    public class RegisterEventResponse : UplinkResponse
    {
        public RegisterEventResponse() { }
    }
}
