/*
 * Two enums, GroundFill and GroundType, four values each; None and Line are 0.
 */
namespace Scorched.Core.Battle
{
  public enum GroundFill
  {
    None,
    Solid,
    Gradient,
    InverseGradient
  }

  public enum GroundType
  {
    Line,
    Bezier,
    BalancedBezier,
    Points
  }
}
