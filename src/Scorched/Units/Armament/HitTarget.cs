/*
 * Contract for hit targets: Hit, distance to a projectile, an int id.
 */
using UnityEngine;

namespace Scorched.Units.Armament
{
  public interface HitTarget
  {
    void Hit(Unit unit, Projectile projectile, float effectiveness);

    float GetDistance(Projectile projectile);

    int GetUid();
  }
}
