using System;
using System.Threading;
using Newtonsoft.Json;

namespace Wellaren.Uplink
{
  /// <summary>
  /// Wraps one request/reply exchange; T is the reply shape, and errors arrive as the same T.
  /// </summary>
  public class UplinkMessage<T> where T : UplinkResponse
  {
    private EventWaitHandle latch;

    public UplinkMessage() {}

    private T Response
    {
      get;
      set;
    }

    /// <summary>
    /// Blocks the calling thread until the reply arrives, so calling it on Unity's main thread
    /// freezes the frame for up to Uplink.Instance.Timeout seconds.
    /// </summary>
    protected T Send(UplinkRequest request, int timeout = -1)
    {
      // When the link is not open, it fails at once with a timeout-shaped error carrying an empty
      // echo, rather than queuing the request.
      if (Uplink.Instance.Status != Status.Opened)
        return CreateTimeoutError(string.Empty);

      // A fresh latch per call, disposed before Send returns once nothing can release it any more;
      // a second Send on the same instance replaces it, so one instance should carry one blocking
      // call at a time.
      this.latch = new ManualResetEvent(false);

      // Both result and error replies go to the same handler, so the latch is released either way.
      string requestId = Uplink.Instance.Send(request,
                                              new Handler(this.OnReply), timeout);
      // A null id means nothing was sent, so there is nothing to wait for.
      if (requestId == null)
      {
        this.latch.Dispose();
        return CreateTimeoutError(string.Empty);
      }

      // The wait always uses Uplink.Instance.Timeout in seconds; the timeout argument only goes to
      // Uplink.Instance.Send.
      if (this.latch.WaitOne(TimeSpan.FromSeconds(Uplink.Instance.Timeout)))
      {
        this.latch.Dispose();
        return this.Response;
      }
      else
      {
        // Hands the expired request id back to Uplink so it can drop or time out that pending
        // request. Only when it was still pending can no reply release the latch any more;
        // otherwise the reply that took it still sets the latch, which is then left to the GC.
        if (Uplink.Instance.ExecTimeout(requestId) != null)
          this.latch.Dispose();

        return CreateTimeoutError(requestId);
      }
    }

    /// <summary>
    /// Runs on whatever thread delivers the reply; Response is stored before Set so the waiting
    /// thread reads it after waking.
    /// </summary>
    private void OnReply(T response)
    {
      this.Response = response;
      this.latch.Set();
    }

    private class Handler : ResponseHandler
    {
      private readonly Action<T> resultHandler;
      private readonly Action<T> errorHandler;

      /// <summary>
      /// No callbacks: the reply is read and discarded.
      /// </summary>
      public Handler() : this(null, null) {}

      /// <summary>
      /// One callback receives both successes and errors, so it must check code or response itself.
      /// </summary>
      public Handler(Action<T> handler) : this(handler, handler) {}

      public Handler(Action<T> resultHandler, Action<T> errorHandler)
      {
        this.resultHandler = resultHandler;
        this.errorHandler = errorHandler;
      }

      public override void OnResponse(string requestType, string response)
      {
        if (this.resultHandler != null)
        {
          // Deserialization happens only when a callback exists; a reply that does not fit T
          // throws here, on the delivering thread.
          this.resultHandler(JsonConvert.DeserializeObject<T>(response));
        }
      }

      public override void OnError(int code, string response)
      {
        if (this.errorHandler != null)
        {
          this.errorHandler(JsonConvert.DeserializeObject<T>(response));
        }
      }
    }

    /// <summary>
    /// Builds the error as UplinkResponse JSON and reads it back as T, so any extra fields of T
    /// keep their defaults.
    /// </summary>
    private static T CreateTimeoutError(string requestId)
    {
      string json = JsonConvert.SerializeObject(new UplinkResponse {
        response = "error",
        code = Uplink.TimeoutError,
        echo = requestId,
        message = "Timeout Error",
      });

      return JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>
    /// Fire and forget; the reply, or a timeout, is ignored.
    /// </summary>
    protected void SendAsync(UplinkRequest request, int timeout = -1)
    {
      Uplink.Instance.Send(request, new Handler(), timeout);
    }

    protected void SendAsync(UplinkRequest request, Action<T> handler, int timeout = -1)
    {
      Uplink.Instance.Send(request, new Handler(handler), timeout);
    }

    protected void SendAsync(UplinkRequest request,
                             Action<T> resultHandler, Action<T> errorHandler, int timeout = -1)
    {
      Uplink.Instance.Send(request, new Handler(resultHandler, errorHandler), timeout);
    }
  }
}
