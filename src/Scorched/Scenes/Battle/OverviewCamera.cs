using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle {
  public class OverviewCamera : MonoBehaviour{

    public void SetCamera(OverviewPane overview, int width, int height) {
      var cam = GetComponent<Camera>();

      // If the AR is the same as the battlefield, then we need to readjust
      // the orthographic size; it will be width / 2 : height / 2.
      if (width / cam.aspect > height) {
        cam.orthographicSize = width / (cam.aspect * 2);
      } else {
        cam.orthographicSize = height / 2f;
      }

      // Set on top of battlefield
      Vector3 pos = cam.transform.localPosition;
      // Moves the view up and to the centre so its bottom-left meets the ground origin.
      pos.y = cam.orthographicSize;
      pos.x = width / 2;
      cam.transform.localPosition = pos;

      overview.Initialize(cam.orthographicSize);
    }
  }
}
