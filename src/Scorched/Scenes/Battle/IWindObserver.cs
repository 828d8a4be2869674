/*
 * Callback contract: implementers receive a Wind value through WindChangeNotifiction.
 */
namespace Scorched.Scenes.Battle
{
  public interface IWindObserver
  {
    void WindChangeNotifiction(Wind wind);
  }
}
