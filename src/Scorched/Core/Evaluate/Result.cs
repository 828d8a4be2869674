/*
 * Three outcomes; Success is 0, so default(Result) is Success, not Ongoing.
 */
namespace Scorched.Core.Evaluate
{
  public enum Result
  {
    Success,
    Failed,
    Ongoing
  }
}
