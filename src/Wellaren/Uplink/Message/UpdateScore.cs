/*
 * Sends an "update_score" request naming a board, an old uid and a new uid. Callers can use the
 * async form with optional callbacks or the blocking form, which returns the response.
 */
using System;

namespace Wellaren.Uplink.Message
{
    public class UpdateScore : UplinkMessage<UpdateScoreResponse>
    {
        public UpdateScore() : base()
        {
        }

        /// <summary>
        /// The order is board, then olduid, then newuid. All three are strings, so swapped
        /// arguments still compile.
        /// </summary>
        public void SendAsync(string board, string olduid, string newuid,
            Action<UpdateScoreResponse> success = null,
            Action<UpdateScoreResponse> error = null)
        {
            UpdateScoreRequest request = new UpdateScoreRequest();
            request.board = board;
            request.olduid = olduid;
            request.newuid = newuid;

            // With error null, the base overload receiving only success is used.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public UpdateScoreResponse Send(string board, string olduid, string newuid)
        {
            UpdateScoreRequest request = new UpdateScoreRequest();
            request.board = board;
            request.olduid = olduid;
            request.newuid = newuid;
            return base.Send(request);
        }
    }

    /// <summary>
    /// Holds only the three strings; the request name is fixed in the constructor.
    /// </summary>
    class UpdateScoreRequest : UplinkRequest
    {
        public UpdateScoreRequest()
         : base()
        {
            request = "update_score";
        }

        public string board { get; set; }

        public string olduid { get; set; }

        public string newuid { get; set; }
    }

    public class UpdateScoreResponse : UplinkResponse
    {
        public UpdateScoreResponse() { }
    }
}
