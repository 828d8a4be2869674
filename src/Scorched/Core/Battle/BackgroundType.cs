/*
 * Two background kinds; Solid is 0, so default(BackgroundType) is Solid.
 */
namespace Scorched.Core.Battle
{
  public enum BackgroundType
  {
    Solid,
    Gradient
  }
}
