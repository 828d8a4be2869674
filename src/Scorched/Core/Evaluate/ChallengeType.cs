/*
 * Seven challenge kinds; None is 0, the default, and Multiplayer is 6.
 */
namespace Scorched.Core.Evaluate
{
  public enum ChallengeType
  {
    None,
    Time,
    Ammo,
    Collect,
    Destroy,
    Survive,
    Multiplayer
  }
}
