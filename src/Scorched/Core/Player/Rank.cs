/*
 * Seventeen ranks in declared order, numbered from 0 for Private up to 16 for Field_Marshal.
 */
namespace Scorched.Core.Player
{
  public enum Rank
  {
    Private,
    Lance_Corporal,
    Corporal,
    Sergeant,
    Staff_Sergeant,
    Sergeant_Major,
    Second_Lieutenant,
    Lieutenant,
    Captain,
    Major,
    Lieutenant_Colonel,
    Colonel,
    Brigadier,
    Major_General,
    Lieutenant_General,
    General,
    Field_Marshal
  }
}
