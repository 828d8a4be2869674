/*
 * Five box kinds numbered 0 to 4, with Ammo as the default.
 */
namespace Scorched.Core.Battle
{
  public enum BoxType
  {
    Ammo,
    Fuel,
    Parachute,
    Armour,
    Booty
  }
}
