/*
 * Fetches scores for a single board, limited by a day range and a count, through a "get_scores"
 * request. Callers can use the async form with callbacks, or the blocking form, which returns the
 * parsed response.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class GetScores : UplinkMessage<GetScoresResponse>
    {
        public GetScores() : base()
        {
        }

        public void SendAsync(string board, int days, int count,
            Action<GetScoresResponse> success = null,
            Action<GetScoresResponse> error = null)
        {
            GetScoresRequest request = new GetScoresRequest();

            request.board = board;
            request.days = days;
            request.count = count;

            // A null error callback routes to the base overload that takes success alone.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public GetScoresResponse Send(string board, int days, int count)
        {
            GetScoresRequest request = new GetScoresRequest();

            request.board = board;
            request.days = days;
            request.count = count;

            return base.Send(request);
        }
    }

    class GetScoresRequest : UplinkRequest
    {
        public GetScoresRequest()
         : base()
        {
            request = "get_scores";
        }

        /// <summary>
        /// A single board name here, unlike the list that GetMultiScoresRequest sends under the
        /// same request name.
        /// </summary>
        public string board { get; set; }

        public int days { get; set; }

        public int count { get; set; }
    }

    public class GetScoresResponse : UplinkResponse
    {
        public GetScoresResponse() { }

        /// <summary>
        /// Each score is kept as a raw JObject; GetTopScores also decodes its reply into this type.
        /// </summary>
        public JObject[] scores { get; set; }
    }
}
