/*
 * Two language values, English as 0 and Magyar as 1.
 */
namespace Scorched.Core
{
  public enum Language
  {
    English,
    Magyar
  }
}
