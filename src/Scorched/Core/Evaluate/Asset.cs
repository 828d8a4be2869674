/*
 * Seven asset values; Asset.Ammo is 1 while BoxType.Ammo is 0.
 */
namespace Scorched.Core.Evaluate
{
  public enum Asset
  {
    Box,
    Ammo,
    Fuel,
    Parachute,
    Armour,
    Booty,
    Castle
  }
}
