/*
 * Loads the landscape sprite named by the level, tints it, mirrors it horizontally when flagged,
 * and stores half its rendered width. If the sprite isn't found, nothing changes and Width keeps
 * its old value.
 */
using UnityEngine;

using Scorched.Core.Battle;
using Scorched.Communication;

namespace Scorched.Scenes.Battle {
  public class Landscape : MonoBehaviour {
    public int Width { get; set; }

    public void Init(Level level) {
      Sprite sprite = Resources.Load<Sprite>("Images/Landscape/" + level.Landscape.Landscape);
      if (sprite == null) {
        return;
      }

      SpriteRenderer renderer = this.gameObject.GetComponent<SpriteRenderer>();
      renderer.sprite = sprite;
      renderer.color = level.Landscape.Color;

      var flipped = transform.localScale;
      if (level.Landscape.Flipped) {
        flipped.x *= (-1);
      }
      transform.localScale = flipped;
      Width = Mathf.FloorToInt(renderer.bounds.size.x / 2);
    }
  }
}
