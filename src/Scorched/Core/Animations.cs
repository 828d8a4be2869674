/*
 * Two animation values; FeatureCardTurnIn is 0 and so the default.
 */
namespace Scorched.Core
{
  public enum Animations
  {
    FeatureCardTurnIn,
    FeatureCardTurnOut
  }
}
