using UnityEngine;

namespace Wellaren.Uplink
{
    /// <summary>
    /// Base for callbacks registered with Uplink. Code 0 means success; any other code, including
    /// LinkClosed and TimeoutError, goes to OnError.
    /// </summary>
    public abstract class ResponseHandler
    {
        // This is the response code from the server.
        public int Code { get; set; }
        // This is the request type of the response from the server.
        public string RequestType { get; set; }
        // This is the resoponse from the server.
        public string Response { get; set; }

        public abstract void OnResponse(string requestType, string response); 
        public abstract void OnError(int code, string response);

        /// <summary>
        /// Code -1 with a null Response means no reply is pending.
        /// </summary>
        public void ResetLink()
        {
            Code = -1;
            RequestType = null;
            Response = null;
        }

        private void Update()
        {
            if (Response == null)
            {
                return;
            }

            if (Code == 0)
            {
                OnResponse(RequestType, Response);
                Response = null;
            }
            else
            {
                OnError(Code, Response);
                Response = null;
            }
        }

    }
}
