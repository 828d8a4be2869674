/*
 * Four strategy values, from DummyDefending as 0 to Runner as 3.
 */
namespace Scorched.Units.AI
{
  public enum StrategyType
  {
    DummyDefending,
    DummyAttacking,
    RandomAttacking,
    Runner
  }
}
