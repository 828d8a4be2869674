/*
 * Signs up under a name for a match via a "match_signup" request that passes rules, init and info
 * as raw JSON tokens. The reply gives back the name, a matchid, an init token and the parties.
 */
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class MatchSignup : UplinkMessage<MatchSignupResponse>
    {
        public MatchSignup()
         : base()
        {
        }

        /// <summary>
        /// All three tokens are forwarded unchanged. None is validated, and none has a default
        /// value, so each must be supplied.
        /// </summary>
        public void SendAsync(string name, global::Newtonsoft.Json.Linq.JToken rules,
            global::Newtonsoft.Json.Linq.JToken init, global::Newtonsoft.Json.Linq.JToken info,
            System.Action<MatchSignupResponse> success = null,
            System.Action<MatchSignupResponse> error = null)
        {
            MatchSignupRequest request = new MatchSignupRequest();
            request.name = name;
            request.rules = rules;
            request.init = init;
            request.info = info;

            // A null error callback routes to the base overload with success alone.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public MatchSignupResponse Send(string name, JToken rules, JToken init, JToken info)
        {
            MatchSignupRequest request = new MatchSignupRequest();
            request.name = name;
            request.rules = rules;
            request.init = init;
            request.info = info;
            return base.Send(request);
        }
    }

    class MatchSignupRequest : UplinkRequest
    {
        public MatchSignupRequest()
         : base()
        {
            request = "match_signup";
        }

        public string name { get; set; }
        public JToken rules { get; set; }
        public JToken init { get; set; }
        public JToken info { get; set; }
    }

    public class MatchSignupResponse : UplinkResponse
    {
        public MatchSignupResponse() { }

        public string name { get; set; }
        public string matchid { get; set; }
        /// <summary>
        /// Read from the reply, separately from the init token sent in the request.
        /// </summary>
        public JToken init { get; set; }
        public JToken parties { get; set; }
    }
}
