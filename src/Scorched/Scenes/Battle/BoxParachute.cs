/*
 * Animates a box's parachute. Open snaps it back to a visible, upright state at 0.7 scale, and
 * Close shrinks it to nothing over half a second while fading it out and tipping it onto one side.
 * Update copies the three animated values onto the transform and sprite only while the closing
 * animation runs, and the transparency and rotation animations are bound to that one.
 */
using CyviLin.Util;
using Scorched.Audio;
using UnityEngine;

namespace Scorched.Scenes.Battle {
    public class BoxParachute : MonoBehaviour {

        private SpriteRenderer render;
        private readonly AnimatonVector3 animParachuteClosing = new AnimatonVector3();
        private readonly AnimatonVector3 animParachuteLaying = new AnimatonVector3();
        private readonly AnimatonInt animParachuteDisappearing = new AnimatonInt();

        private void Awake() {
            render = GetComponent<SpriteRenderer>();
        }


        public void Open() {
            // A reopen during a running close stops all three animations, so Update no longer
            // overwrites the reset values.
            if (animParachuteClosing.IsAnimating) {
                animParachuteClosing.StopAnimation();
                animParachuteLaying.StopAnimation();
                animParachuteDisappearing.StopAnimation();
            }
            transform.localScale = new Vector3(0.7f, 0.7f, 1f);
            transform.eulerAngles = new Vector3(0, 0, 0);
            render.SetTransparency(255);
        }


        public void Close() {
            animParachuteClosing.StartAnimation(Animaton.AnimType.ConstantTime, transform.localScale, new Vector3(0, 0, 0), 0.5f);
            animParachuteDisappearing.BindAnimation(animParachuteClosing, 255, 0);
            animParachuteLaying.BindAnimation(animParachuteClosing, transform.eulerAngles, CalculateEndLayingRotation());
            AudioController.Instance.PlaySound(Sound.parachute_close, 0f);
        }


        private Vector3 CalculateEndLayingRotation() {
            Vector3 rotation = transform.eulerAngles;
            rotation.z = 90f;
            // Rolls above 50 lay the parachute at 270 degrees; all others lay it at 90.
            if (Rnd.Range(0, 100) > 50) {
                rotation.z = 270f;
            }
            return rotation;
        }


        private void Update() {
            if (animParachuteClosing.IsAnimating) {
                transform.localScale = animParachuteClosing.Actual;
                transform.eulerAngles = animParachuteLaying.Actual;
                animParachuteDisappearing.SetTransparency(render);
            }
        }
    }
}
