/*
 * Reads documents from a named store that match a search string, optionally ordered, and returns a
 * count and the documents as raw JObjects. Both the async and blocking forms build a fresh
 * "read_docstore" request on each call.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class ReadDocStore : UplinkMessage<ReadDocStoreResponse>
    {
        public ReadDocStore()
         : base()
        {
        }

        /// <summary>
        /// order sits before the callbacks, so positional callers must pass it, or use named
        /// arguments, to supply success or error. It defaults to an empty string, not null.
        /// </summary>
        public void SendAsync(string store, string search, string order = "",
            Action<ReadDocStoreResponse> success = null,
            Action<ReadDocStoreResponse> error = null)
        {
            ReadDocStoreRequest request = new ReadDocStoreRequest();
            request.store = store;
            request.search = search;
            request.order = order;

            // A null error callback selects the base overload that takes success only.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public ReadDocStoreResponse Send(string store, string search, string order = "")
        {
            ReadDocStoreRequest request = new ReadDocStoreRequest();
            request.store = store;
            request.search = search;
            request.order = order;
            return base.Send(request);
        }
    }

    class ReadDocStoreRequest : UplinkRequest
    {
        public ReadDocStoreRequest()
         : base()
        {
            request = "read_docstore";
        }

        public string store { get; set; }
        public string search { get; set; }
        public string order { get; set; }
    }

    public class ReadDocStoreResponse : UplinkResponse
    {
        public ReadDocStoreResponse() { }

        public int count { get; set; }
        public JObject[] result { get; set; }
    }
}
