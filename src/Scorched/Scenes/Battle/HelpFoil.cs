/*
 * Shows and hides a help overlay that pauses the game. OnHelpClick toggles it: opening activates
 * the object, sets the time scale to zero and fades the canvas in, while closing fades it out and
 * then deactivates it. Display stores a callback to run after the next close.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using CyviLin.Util;
using Scorched.Core;
using Scorched.Communication;

namespace Scorched.Scenes.Battle {
  public class HelpFoil : MonoBehaviour {
    private CanvasGroup canvas;
    private Action finished;
    AnimatonInt animTsp = new AnimatonInt();

    void Awake() {
      canvas = GetComponent<CanvasGroup>();
      this.gameObject.SetActive(false);
      canvas.alpha = 0;
    }

    public void OnHelpClick() {
      if (this.gameObject.activeSelf) {
        animTsp.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.5f, () => {
          // Time resumes only if no other form is still open, so closing help over an open form
          // leaves the game paused.
          if (!Core.SceneController.Base.IsAnyFormActive) {
            Time.timeScale = 1.0f;
          }

          if (finished != null) {
          
            finished();
            // Clearing the callback makes each Display callback run at most once.
            finished = null;
          }
          gameObject.SetActive(false);
        });
      } else {
        Events.ReportEvent("HelpFoil", Core.SceneController.Base.GetActiveScene().ToString());
        this.gameObject.SetActive(true);
        Time.timeScale = 0;
        animTsp.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, 0.5f, null);
      }
    }

    public void Display(System.Action finish) {
      finished = finish;
      // Starts the fade-in from fully transparent.
      canvas.alpha = 0;

      this.OnHelpClick();
    }

    void Update() {
      if (animTsp.IsAnimating) {
        animTsp.SetTransparency(canvas);
      }
    }
  }
}
