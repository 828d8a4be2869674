/*
 * Sends a "delete_docstore" request naming a store and a search string. The async form hands its
 * callbacks to the base message, while the blocking Send discards whatever base.Send returns.
 */
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class DeleteDocStore : UplinkMessage<DeleteDocStoreResponse>
    {
        public DeleteDocStore() : base()
        {
        }

        public void SendAsync(string store, string search,
            System.Action<DeleteDocStoreResponse> success = null,
            System.Action<DeleteDocStoreResponse> error = null)
        {
            DeleteDocStoreRequest request = new DeleteDocStoreRequest();
            request.store = store;
            request.search = search;

            // A null error picks the base overload that takes only the success callback.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public void Send(string store, string search)
        {
            DeleteDocStoreRequest request = new DeleteDocStoreRequest();
            request.store = store;
            request.search = search;
            // The result of base.Send is dropped, so callers of this overload get no response
            // object.
            base.Send(request);
        }
    }

    class DeleteDocStoreRequest : UplinkRequest
    {
        public DeleteDocStoreRequest()
         : base()
        {
            request = "delete_docstore";
        }

        public string store { get; set; }
        public string search { get; set; }
    }

    public class DeleteDocStoreResponse : UplinkResponse
    {
        public DeleteDocStoreResponse() { }
    }
}
