using UnityEngine;
using Scorched.Units;
using Scorched.Units.Armament;
using CyviLin.Util;

namespace Scorched.Units
{
    // Hit target for some bullets
    public class Target: MonoBehaviour, HitTarget
    {
        /// <summary>
        /// Must be assigned before any hit; every call forwards to it.
        /// </summary>
        public Unit Unit;

        public float GetDistance(Projectile projectile)
        {
            // Measures from this collider's transform and not from the unit root, so several
            // targets on one unit give different distances. The distance is taken in the plane:
            // a flying shell sits 30 nearer the camera, which must not count as distance.
            return Vector2.Distance(projectile.transform.position, transform.position);
        }

        public int GetUid()
        {
            return Unit.Uid;
        }

        public void Hit(Unit srcunit, Projectile projectile, float effectiveness)
        {
            Unit.Hit(srcunit, projectile, effectiveness);
        }
    }
}
