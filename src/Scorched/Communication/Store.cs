/*
 * Three store values, device, register and persistent, numbered 0 to 2.
 */
namespace Scorched.Communication
{
  public enum Store
  {
    device,
    register,
    persistent
  }
}
