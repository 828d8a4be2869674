/*
 * Sends an "update_docstore" request carrying a store name, a search string, a JSON document and
 * an insert flag that defaults to true. The async and blocking forms build identical requests.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class UpdateDocStore : UplinkMessage<UpdateDocStoreResponse>
    {
        public UpdateDocStore()
         : base()
        {
        }

        /// <summary>
        /// insert comes before the callbacks, so positional callers must give it to pass success or
        /// error; if it is omitted, true is sent.
        /// </summary>
        public void SendAsync(string store, string search, JToken document, bool insert = true,
            Action<UpdateDocStoreResponse> success = null,
            Action<UpdateDocStoreResponse> error = null)
        {
            UpdateDocStoreRequest request = new UpdateDocStoreRequest();
            request.store = store;
            request.search = search;
            request.document = document;
            request.insert = insert;

            // A null error means only success reaches the base overload.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public UpdateDocStoreResponse Send(string store, string search, JToken document,
            bool insert = true)
        {
            UpdateDocStoreRequest request = new UpdateDocStoreRequest();
            request.store = store;
            request.search = search;
            request.document = document;
            request.insert = insert;
            return base.Send(request);
        }
    }


    class UpdateDocStoreRequest : UplinkRequest
    {
        public UpdateDocStoreRequest()
         : base()
        {
            request = "update_docstore";
        }

        public string store { get; set; }
        public string search { get; set; }
        public JToken document { get; set; }
        /// <summary>
        /// Set by both methods from their parameter: true unless the caller passes false.
        /// </summary>
        public bool insert { get; set; }
    }

    public class UpdateDocStoreResponse : UplinkResponse
    {
        public UpdateDocStoreResponse() { }
    }
}
