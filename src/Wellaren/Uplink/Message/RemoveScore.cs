/*
 * Removes a uid's score from a board with a "remove_score" request. It is offered as an async call
 * with optional callbacks or as a blocking Send that returns the response.
 */
using System;

namespace Wellaren.Uplink.Message
{
    public class RemoveScore : UplinkMessage<RemoveScoreResponse>
    {
        public RemoveScore() : base()
        {
        }

        public void SendAsync(string uid, string board,
            Action<RemoveScoreResponse> success = null,
            Action<RemoveScoreResponse> error = null)
        {
            RemoveScoreRequest request = new RemoveScoreRequest();
            request.uid = uid;
            request.board = board;

            // A null error chooses the base overload that carries only success.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public RemoveScoreResponse Send(string uid, string board)
        {
            RemoveScoreRequest request = new RemoveScoreRequest();
            request.uid = uid;
            request.board = board;
            return base.Send(request);
        }
    }

    /// <summary>
    /// Carries only uid and board; no mode or date is sent, unlike RegisterScoreRequest.
    /// </summary>
    class RemoveScoreRequest : UplinkRequest
    {
        public RemoveScoreRequest()
         : base()
        {
            // Every instance gets this name in its constructor, so callers only fill in uid and
            // board.
            request = "remove_score";
        }

        public string uid { get; set; }

        public string board { get; set; }
    }

    public class RemoveScoreResponse : UplinkResponse
    {
        public RemoveScoreResponse() { }
    }
}
