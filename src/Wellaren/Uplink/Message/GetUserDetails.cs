/*
 * Looks up a user by userkey with a "get_user_details" request; the reply exposes the user's vault
 * as a raw JObject.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class GetUserDetails : UplinkMessage<GetUserDetailsResponse>
    {
        public GetUserDetails() : base()
        {
        }

        public void SendAsync(string userkey,
            Action<GetUserDetailsResponse> success = null,
            Action<GetUserDetailsResponse> error = null)
        {
            // The key is set through the request constructor rather than afterwards, so every
            // request built here carries it.
            GetUserDetailsRequest request = new GetUserDetailsRequest(userkey);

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

        public GetUserDetailsResponse Send(string userkey)
        {
            GetUserDetailsRequest request = new GetUserDetailsRequest(userkey);
            return base.Send(request);
        }
    }

    class GetUserDetailsRequest : UplinkRequest
    {
        public GetUserDetailsRequest(string userkey)
         : base()
        {
            request = "get_user_details";
            this.userkey = userkey;
        }

        public string userkey { get; set; }
    }

    public class GetUserDetailsResponse : UplinkResponse
    {
        public GetUserDetailsResponse() { }

        /// <summary>
        /// Left untyped so callers pick out whichever vault entries they need.
        /// </summary>
        public JObject vault { get; set; }
    }
}
