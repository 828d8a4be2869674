/*
 * Three unit kinds, Cannon, Tank and Rocket, numbered 0 to 2.
 */
namespace Scorched.Core.Battle
{
  public enum UnitType
  {
    Cannon,
    Tank,
    Rocket,
  }
}
