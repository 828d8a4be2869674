using CyviLin.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle {
  /// <summary>
  /// Simple control for the in-battle background overview panel
  /// </summary>
  public class OverviewPane : MonoBehaviour {
    Texture2D texture;

    public void Initialize(float orthographicSize) { 
      // Sized against 700, the ground texture height, so the pane spans the main camera's view at
      // that height.
      int width = (int)(Config.MaintainedGameAreaHeight * Camera.main.aspect);
      int height = (int)orthographicSize * 2;

      // Paint this thing at the right height, so that the breastwork
      // is located above the ground
      Vector3 pos = this.transform.localPosition;
      pos.x = - (width / 2);
      // Placed with the same vertical offset as the ground so both share one baseline.
      pos.y = - (Camera.main.orthographicSize - Dashboard.Height);
      this.transform.localPosition = pos;

      texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
      texture.filterMode = FilterMode.Point;
      this.GetComponent<SpriteRenderer>().sprite = Sprite.Create(
        this.texture, 
        new Rect(0.0f, 0.0f, width, height), 
        new Vector2(0.0f,0.0f), 
        1.0f
      );

      // A faint white fill marks the pane without hiding what is behind it.
      texture.FillUp(new Color(1, 1, 1, 0.15f));
      texture.Apply();
    }
	}
}
