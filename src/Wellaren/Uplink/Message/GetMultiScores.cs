/*
 * Requests scores for several boards at once, limited by a day range and a count. It uses the same
 * "get_scores" request name as GetScores but sends board as a list, and the results arrive as one
 * JObject in boards.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class GetMultiScores : UplinkMessage<GetMultiScoresResponse>
    {
        public GetMultiScores() : base()
        {
        }

        public void SendAsync(List<string> board, int days,  int count,
            System.Action<GetMultiScoresResponse> success = null,
            System.Action<GetMultiScoresResponse> error = null)
        {
            GetMultiScoresRequest request = new GetMultiScoresRequest();

            request.board = board;
            request.days = days;
            request.count = count;

            // A null error chooses the base overload that carries only the success callback.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public GetMultiScoresResponse Send(List<string> board, int days, int count)
        {
            GetMultiScoresRequest request = new GetMultiScoresRequest();

            request.board = board;
            request.days = days;
            request.count = count;
            return base.Send(request);
        }
    }

    class GetMultiScoresRequest : UplinkRequest
    {
        public GetMultiScoresRequest()
         : base()
        {
            // Same request name as GetScoresRequest; only the type of board differs between the
            // two payloads.
            request = "get_scores";
        }

        public List<string> board { get; set; }

        public int days { get; set; }

        public int count { get; set; }
    }

    public class GetMultiScoresResponse : UplinkResponse
    {
        public GetMultiScoresResponse() { }
        /// <summary>
        /// Left as a raw JObject, so callers read each board's entries from it themselves.
        /// </summary>
        public JObject boards { get; set; }
    }
}
