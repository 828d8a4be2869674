/*
 * Defines one music value, industrial_cinematic, the only member of Music.
 */
namespace Scorched.Audio
{
  public enum Music
  {
    industrial_cinematic
  }
}
