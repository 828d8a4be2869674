/*
 * Sends a "get_topscores" request for a list of boards and a count, and reuses
 * GetMultiScoresResponse for the reply. Only the async form takes a timeout, which it forwards to
 * the base overloads; the blocking Send has none.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class GetMultiTopScores : UplinkMessage<GetMultiScoresResponse>
    {
        public GetMultiTopScores() : base()
        {
        }

        public void SendAsync(List<string> board, int count,
            System.Action<GetMultiScoresResponse> success = null,
            System.Action<GetMultiScoresResponse> error = null,
            int timeout = -1)
        {
            GetMultiTopScoresRequest request = new GetMultiTopScoresRequest();

            request.board = board;
            request.count = count;

            // Both branches forward timeout; they differ only in whether the error callback is
            // passed.
            if (error == null)
            {
                base.SendAsync(request, success, timeout);
            }
            else
            {
                base.SendAsync(request, success, error, timeout);
            }
        }

        public GetMultiScoresResponse Send(List<string> board, int count)
        {
            GetMultiTopScoresRequest request = new GetMultiTopScoresRequest();

            request.board = board;
            request.count = count;
            return base.Send(request);
        }
    }

    class GetMultiTopScoresRequest : UplinkRequest
    {
        public GetMultiTopScoresRequest()
         : base()
        {
            request = "get_topscores";
        }

        public List<string> board { get; set; }

        public int count { get; set; }
    }
}
