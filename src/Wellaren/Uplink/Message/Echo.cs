/*
 * Sends an "echo" request carrying a content string, either asynchronously with callbacks or
 * blocking, where Send unwraps the reply to just its content.
 */
namespace Wellaren.Uplink.Message
{
    public class Echo : UplinkMessage<EchoResponse>
    {
        public Echo() : base()
        {
        }

        public void SendAsync(string content,
            System.Action<EchoResponse> success = null,
            System.Action<EchoResponse> error = null)
        {
            EchoRequest request = new EchoRequest(content);
            // Without an error callback only success is passed to the base overload.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public string Send(string content)
        {
            EchoRequest request = new EchoRequest(content);
            EchoResponse response = base.Send(request);
            // Returns only the content field of the response, not the response object itself.
            return response.content;
        }
    }

    class EchoRequest : UplinkRequest
    {
        public EchoRequest(string content)
        {
            request = "echo";
            this.content = content;
        }

        public string content { get; set; }
    }

    public class EchoResponse : UplinkResponse
    {
        public EchoResponse() { }

        public string content { get; set; }
    }
}
