/*
 * Fourteen notification values, from HitGround as 0 to Stuck as 13, in declared order.
 */
namespace Scorched.Units.AI
{
  public enum Notification
  {
    HitGround,
    DestroyedBox,
    HitUnit,
    DestroyedUnit,
    UnitDestroyed,
    UnitHit,
    UnitCrash,
    Turning,
    TurningLeft,
    TurningRight,
    StartMoving,
    Moving,
    StopMoving,
    Stuck
  }
}
