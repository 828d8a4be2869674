/*
 * Writes a JSON document into a named store with a "write_docstore" request and reads back a count
 * from the reply. Unlike UpdateDocStore, it sends no search string and no insert flag.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class WriteDocStore : UplinkMessage<WriteDocStoreResponse>
    {
        public WriteDocStore()
         : base()
        {
        }

        public void SendAsync(string store, JToken document,
            Action<WriteDocStoreResponse> success = null,
            Action<WriteDocStoreResponse> error = null)
        {
            WriteDocStoreRequest request = new WriteDocStoreRequest();
            request.store = store;
            request.document = document;

            // A null error callback routes to the base overload with only success.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public WriteDocStoreResponse Send(string store, JToken document)
        {
            WriteDocStoreRequest request = new WriteDocStoreRequest();
            request.store = store;
            request.document = document;
            return base.Send(request);
        }
    }

    class WriteDocStoreRequest : UplinkRequest
    {
        public WriteDocStoreRequest()
         : base()
        {
            request = "write_docstore";
        }

        public string store { get; set; }
        /// <summary>
        /// Any JToken is accepted and placed on the request unchanged.
        /// </summary>
        public JToken document { get; set; }
    }

    public class WriteDocStoreResponse : UplinkResponse
    {
        public WriteDocStoreResponse() { }

        /// <summary>
        /// An integer read from the reply; ReadDocStoreResponse declares a count of the same type.
        /// </summary>
        public int count { get; set; }
    }
}
