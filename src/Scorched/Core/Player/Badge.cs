/*
 * Eight badge values, numbered from Leader as 0 to Lost50 as 7.
 */
namespace Scorched.Core.Player
{
  public enum Badge
  {
    Leader,
    Top10,
    Top50,
    Top100,
    Won50,
    Won25,
    Won10,
    Lost50
  }
}
