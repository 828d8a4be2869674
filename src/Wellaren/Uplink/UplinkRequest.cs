/*
 * Abstract base carrying the request name and echo string for every request.
 */
namespace Wellaren.Uplink
{
  public abstract class UplinkRequest
  {
    protected UplinkRequest() {}

    public string request
    {
      get;
      set;
    }

    public string echo
    {
      get;
      set;
    }
  }
}
