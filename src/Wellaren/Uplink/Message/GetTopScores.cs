/*
 * Requests the top entries of one board with a count and no day range. It sends "get_topscores"
 * and decodes the reply into GetScoresResponse, the same type GetScores uses.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class GetTopScores : UplinkMessage<GetScoresResponse>
    {
        public GetTopScores() : base()
        {
        }

        public void SendAsync(string board, int count,
            Action<GetScoresResponse> success = null,
            Action<GetScoresResponse> error = null)
        {
            GetTopScoresRequest request = new GetTopScoresRequest();
            request.board = board;
            request.count = count;

            // With error null, the base overload without an error callback is chosen.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public GetScoresResponse Send(string board, int count)
        {
            GetTopScoresRequest request = new GetTopScoresRequest();
            request.board = board;
            request.count = count;
            return base.Send(request);
        }
    }

    class GetTopScoresRequest : UplinkRequest
    {
        public GetTopScoresRequest()
         : base()
        {
            // Same request name as GetMultiTopScoresRequest; this payload carries one board string
            // instead of a list.
            request = "get_topscores";
        }

        public string board { get; set; }

        public int count { get; set; }
    }
}
