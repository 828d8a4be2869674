/*
 * Six connection states; Unknown comes first, so a default Status is Unknown.
 */
namespace Wellaren.Uplink
{
  public enum Status
  {
    Unknown,
    Closed,
    Connecting,
    Opened,
    Reconnection,
    Error
  }
}
