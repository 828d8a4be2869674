/*
 * Five overlay values; Glacier is 0 and thus the default value.
 */
namespace Scorched.Core.Battle
{
  public enum Overlay
  {
    Glacier,
    Grass,
    Rock,
    RockWall,
    Sand
  }
}
