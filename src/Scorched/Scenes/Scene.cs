/*
 * Six scene values; Ads is 0 and so the default.
 */
namespace Scorched.Scenes
{
  public enum Scene
  {
    Ads,
    Title,
    Battle,
    Hangar,
    Credits,
    Map
  }
}
