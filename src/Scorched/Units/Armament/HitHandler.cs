/*
 * Contract with one Hit method taking a unit, projectile and effectiveness.
 */
namespace Scorched.Units.Armament
{
  public interface HitHandler
  {
    void Hit(Unit unit, Projectile projectile, float effectiveness);
  }
}
