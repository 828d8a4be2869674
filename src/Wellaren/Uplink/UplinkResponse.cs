/*
 * Response shape with status text, echo, int code and message; Newtonsoft writes these lowercase
 * names unchanged as JSON keys.
 */
namespace Wellaren.Uplink
{
  public class UplinkResponse
  {
    public UplinkResponse() {}

    public string response
    {
      get;
      set;
    }

    public string echo
    {
      get;
      set;
    }

    public int code
    {
      get;
      set;
    }

    public string message
    {
      get;
      set;
    }
  }
}
