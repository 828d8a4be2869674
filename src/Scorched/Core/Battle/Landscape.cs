/*
 * Three landscape values, Mountain01 to Mountain03, numbered 0 to 2 in order.
 */
namespace Scorched.Core.Battle
{
  public enum Landscape
  {
    Mountain01,
    Mountain02,
    Mountain03
  }
}
