/*
 * Three owner values; None is 0, so default(Owner) is None.
 */
namespace Scorched.Core.Battle
{
  public enum Owner
  {
    None,
    Player,
    AI,
  }
}
