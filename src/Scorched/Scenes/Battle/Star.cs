/*
 * Animates a rating star in two styles. DisplayBrightStar drops the star from above the screen
 * while it grows from zero and spins one turn, then plays a clink and sends the Shadow image
 * flying outward, growing and fading. DisplayDullStar swaps to the dull sprite and fades it in.
 * Four animators share one Update, which writes their current values to the star or its shadow
 * depending on shadowMove and on whether the Shadow object is active. The finished callback runs
 * when the drop ends (bright) or the fade ends (dull).
 */
namespace Scorched.Scenes.Battle
{
    using System;
    using CyviLin.Util;
    using Scorched.Audio;
    using UnityEngine;
    using UnityEngine.UI;

    public class Star : MonoBehaviour
    {
        public Sprite BrightStar;
        public Sprite DullStar;
        public Image Base;
        public Image Shadow;

        private bool shadowMove;
        private Vector3 origo;
        private float length;
        private readonly AnimatonVector3 animPos = new AnimatonVector3();
        private readonly AnimatonVector3 animScale = new AnimatonVector3();
        private readonly AnimatonVector3 animRotate = new AnimatonVector3();
        private readonly AnimatonInt animShade = new AnimatonInt();

        private void Awake()
        {
            // Base is replaced by this object's own Image, so any Image assigned in the inspector
            // is not used.
            this.Base = this.GetComponent<Image>();

            // hide star until star is displayed
            this.gameObject.SetActive(false);
        }

        public void DisplayBrightStar(float time, Action finished)
        {
            // The same duration is reused later for the shadow flight in RunShadow.
            this.length = time;

            this.Base.sprite = this.BrightStar;
            this.Shadow.sprite = this.BrightStar;

            // compute star origin
            this.origo = new Vector3(0, Screen.height / 2 + this.BrightStar.bounds.size.y / 2, this.transform.localPosition.z);

            // star spinning animation
            this.animPos.StartAnimation(Animaton.AnimType.ConstantTime, this.origo, this.transform.localPosition, this.length, () =>
            {
                this.RunShadow();
                finished();
            });
            // Scale is bound to the position animation, so it grows from zero to the current scale
            // over the same time.
            this.animScale.BindAnimation(this.animPos, Vector3.zero, this.transform.localScale);
            // Rotation starts 360 degrees behind the current angle, giving one full turn during
            // the fall.
            this.animRotate.StartAnimation(Animaton.AnimType.ConstantTime, new Vector3(0, 0, this.transform.localEulerAngles.z - 360), this.transform.localEulerAngles, this.length);

            // draw the star
            this.Update();

            // set origin to the place of tthe image. It will be the position of the shadow.
            this.origo = this.transform.position;
            // Update has already written the first animation frame, so the star appears at its
            // start position rather than at its final place. origo now holds the star's world
            // position after that frame, and RunShadow uses it as the centre of the outward
            // flight.
            this.gameObject.SetActive(true);
        }

        private void RunShadow()
        {
            // plays short clink sound
            SoundHandle handle = AudioController.Instance.PlaySound(Sound.clink);
            // A pitch of 1.75 raises the clink above its normal pitch.
            handle.Player.Source.pitch = 1.75f;

            // compute shadow end position. x, y represent target positon scaling and z takes z coordinate actual position
            var current = this.transform.position;
            const float Distance = 4f;
            // Each coordinate is origo + 4 × (current − origo), which extends the line from origo
            // through the star to four times its length. For example, origo (0, 0) and current
            // (10, 5) give (40, 20).
            var end = new Vector3((1 - Distance) * this.origo.x + Distance * current.x, (1 - Distance) * this.origo.y + Distance * current.y, current.z);
            // From here on, Update writes position and scale to the Shadow, so the star stays
            // where it landed. The flag is never cleared.
            this.shadowMove = true;

            // shadow moving animation
            this.animPos.StartAnimation(Animaton.AnimType.ConstantTime, current, end, this.length, () =>
            {
                this.RemoveShadow();
            });
            this.animScale.BindAnimation(this.animPos, this.transform.localScale, new Vector3(10, 10, 10));
            // Shadow alpha runs from 150 to 0 in step with the flight.
            this.animShade.BindAnimation(this.animPos, 150, 0);
            this.animRotate.UnBindAnimation();

            // draw shadow
            this.Update();

            // star shadow should appear now
            this.Shadow.gameObject.SetActive(true);
        }

        private void RemoveShadow()
        {
            // Only the Image component is disabled; the Shadow object itself stays active.
            this.Shadow.enabled = false;
        }

        public void DisplayDullStar(float time, Action finished)
        {
            // The Shadow object is deactivated before the Update call below, so Update's alpha
            // branch writes to Base and fades the dull star from 0 to 100.
            this.Base.sprite = this.DullStar;

            // star fading animation
            this.animShade.StartAnimation(Animaton.AnimType.ConstantTime, 0, 100, time, finished);

            // remove shadow form star
            this.Shadow.gameObject.SetActive(false);

            // draw star
            this.Update();

            // dull star display can start now
            this.gameObject.SetActive(true);
        }

        private void Update()
        {
            if (this.animPos.IsAnimating)
            {
                if (this.shadowMove)
                {
                    this.Shadow.transform.position = this.animPos.Actual;
                }
                else
                {
                    this.transform.localPosition = this.animPos.Actual;
                }
            }

            if (this.animScale.IsAnimating)
            {
                if (this.shadowMove)
                {
                    this.Shadow.transform.localScale = this.animScale.Actual;
                }
                else
                {
                    this.transform.localScale = this.animScale.Actual;
                }
            }

            if (this.animRotate.IsAnimating)
            {
                this.transform.localEulerAngles = this.animRotate.Actual;
            }

            if (this.animShade.IsAnimating)
            {
                // An active Shadow object receives the fade; otherwise Base does, which is how
                // DisplayDullStar reaches the star itself.
                if (this.Shadow.gameObject.activeSelf)
                {
                    var color = (Color32)this.Shadow.color;
                    // Alpha is cast to byte, so animated values are expected within 0–255.
                    color.a = (byte)this.animShade.Actual;
                    this.Shadow.color = color;
                }
                else
                {
                    var color = (Color32)this.Base.color;
                    color.a = (byte)this.animShade.Actual;
                    this.Base.color = color;
                }
            }
        }
    }
}
