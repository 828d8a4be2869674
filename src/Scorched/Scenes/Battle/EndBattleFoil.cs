/*
 * Fades a full-screen overlay in at the end of a battle and then runs the given action.
 */
using Scorched.Core;
using CyviLin.Util;
using UnityEngine;

namespace Scorched.Scenes.Battle {
    public class EndBattleFoil : MonoBehaviour {

        private CanvasGroup Foil;
        private readonly AnimatonInt animShade = new AnimatonInt();

        private void Start() {
            Foil = GetComponent<CanvasGroup>();
            Foil.alpha = 0;
        }

        private void Update() {
            if (animShade.IsAnimating) animShade.SetTransparency(Foil);
        }

        public void FadeIn(System.Action endAction) {
            // If the overlay is already partly or fully shown, the action runs at once instead of
            // starting a second fade.
            if (Foil.alpha > 0) endAction();
            else animShade.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, 1f, endAction);
        }
    }
}
