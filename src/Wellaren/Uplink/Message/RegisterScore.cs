/*
 * Posts a score for a uid on a board, with extra JObject details and a mode, through a
 * "register_score" request. The request is stamped with the local time at which it is built. The
 * Mode enum is written as its name, so the chosen mode travels as text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class RegisterScore : UplinkMessage<RegisterScoreResponse>
    {
        public RegisterScore() : base()
        {
        }

        /// <summary>
        /// details has no default and comes before mode and the callbacks, so it must always be
        /// passed.
        /// </summary>
        public void SendAsync(string uid, string board, float score,
            JObject details, Mode mode = Mode.NORMAL,
            Action<RegisterScoreResponse> success = null,
            Action<RegisterScoreResponse> error = null)
        {
            RegisterScoreRequest request = new RegisterScoreRequest();
            request.uid = uid;
            request.board = board;
            // DateTime.Now is local time, taken when the request is built rather than when it is
            // sent.
            request.date = DateTime.Now;
            request.score = score;
            request.details = details;
            request.mode = mode;

            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public RegisterScoreResponse Send(string uid, string board, float score,
         JObject details, Mode mode = Mode.NORMAL)
        {
            RegisterScoreRequest request = new RegisterScoreRequest();
            request.uid = uid;
            request.board = board;
            request.date = DateTime.Now;
            request.score = score;
            request.details = details;
            request.mode = mode;
            return base.Send(request);
        }

        /// <summary>
        /// StringEnumConverter writes the member name, so Mode.LOWEST becomes "LOWEST" rather than
        /// 2.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum Mode
        {
            /// <summary>
            /// The default mode for both SendAsync and Send.
            /// </summary>
            NORMAL,
            LATEST,
            LOWEST,
            HIGHEST,
            CUMULATIVE
        }
    }

    class RegisterScoreRequest : UplinkRequest
    {
        public RegisterScoreRequest()
         : base()
        {
            request = "register_score";
        }

        public string uid { get; set; }

        public string board { get; set; }

        public DateTime date { get; set; }

        public float score { get; set; }

        public JObject details { get; set; }

        public RegisterScore.Mode mode { get; set; }
    }

    public class RegisterScoreResponse : UplinkResponse
    {
        public RegisterScoreResponse() { }
    }
}
