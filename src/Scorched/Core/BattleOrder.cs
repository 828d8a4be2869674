/*
 * Four battle order values, with Random as 0 and the default.
 */
namespace Scorched.Core
{
  public enum BattleOrder
  {
    Random,
    Continuous,
    Timed,
    Sequential
  }
}
