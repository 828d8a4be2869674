/*
 * Shows the uplink's connection state as a sprite on the Image of the same GameObject. Lost or
 * reconnecting links blink, and the image fades out after a set time. Uplink writes a Status into
 * the public field, possibly from a socket thread. Update takes that status once per frame and
 * passes it to ChangeStatus, which picks the sprite and color, starts blinking and restarts the
 * display timer. A blink is a chain of two animations whose completion callback starts the chain
 * again until the timer clears BlinkingActive, and then one final fade out runs. Each frame Update
 * also applies the animation's current value to the image's transparency.
 */
using CyviLin.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Wellaren.Uplink
{
    public class StatusIndicator : MonoBehaviour
    {
        /// <summary>
        /// Uplink's Status setter writes this, and that setter can run on a socket thread; Update
        /// swaps it back to Unknown after reading it.
        /// </summary>
        public Status Status = Wellaren.Uplink.Status.Unknown;
        public Sprite ConnectedImage = null;
        public Sprite ConnectingImage = null;
        public Sprite NoConnectionImage = null;
        public float BlinkingFrequency = 1f;   //seconds per animation cycle
        public float DisplayLength = 10f;
        public Color ConnectedColor    = new Color32(71, 133, 29,255);
        public Color ConnectingColor    = new Color32(204, 210, 49,255);
        public Color NoConnectionColor = new Color32(133, 29, 29,255);

        private AnimatonInt animBlink = new AnimatonInt();
        private Image Image;
        private Coroutine timer = null;
        /// <summary>
        /// True while a blink cycle may restart itself. StartTimer clears it, and ResetBlinking
        /// sets it again, so each new status starts with blinking allowed to repeat.
        /// </summary>
        private bool BlinkingActive = true;

        private void Awake()
        {
            // The indicator stays hidden until the first status arrives. This needs an Image
            // component on the same GameObject.
            Image = this.gameObject.GetComponent<Image>();
            Image.enabled = false;         
        }
        private void Start()
        {
            if (Uplink.Instance != null)
            {
                // Registering here lets Uplink's Status setter push each later state into this
                // component. If no Uplink instance exists at Start, this indicator receives no
                // status.
                Uplink.Instance.StatusIndicator = this;
            }  
        }

        private void ChangeStatus(Status status)
        {
            // Stops any running blink and restores full alpha, so the new sprite starts opaque
            // whatever fade it interrupted.
            ResetBlinking();
            // Connecting, and any value without a case, leaves the previous sprite as it is, yet
            // the timer below still restarts. A status whose sprite is unassigned returns early
            // and skips the timer as well.
            switch (status)
            {
                case Status.Unknown:
                    Image.enabled = false;
                    Image.sprite = null;
                    Image.color = Color.clear;
                    break;
                case Status.Error:
                case Status.Closed:
                    if(NoConnectionImage == null)
                    {
                        return;
                    }
                    Image.enabled = true;
                    Image.sprite = NoConnectionImage;
                    Image.color = NoConnectionColor;
                    StartBlinking();
                    break;
                case Status.Opened:

                    if (ConnectedImage == null)
                    {
                        return;
                    }
                    Image.enabled = true;
                    Image.sprite = ConnectedImage;
                    Image.color = ConnectedColor;
                    break;
                case Status.Reconnection:
                    if (ConnectingImage == null)
                    {
                        return;
                    }
                    Image.enabled = true;
                    Image.sprite = ConnectingImage;
                    Image.color = ConnectingColor;
                    StartBlinking();
                    break;

            }

            if (DisplayLength > 0.0f) // == disabled
            {
                // Stopping the previous timer keeps an older status's countdown from ending the
                // display of this one early.
                if (timer != null)
                {
                    this.StopCoroutine(this.timer);
                }
                this.timer = StartCoroutine(StartTimer());
            }
        }



        void StartBlinking()
        {
            // One blink is two animations of BlinkingFrequency seconds each, 255 to 0 and then 0
            // to 255. With the default value of 1, a full blink takes 2 seconds.
            animBlink.StartAnimation(CyviLin.Util.Animaton.AnimType.ConstantTime,
                               255,
                               0,
                               BlinkingFrequency,
                               () =>
                               {
                                   animBlink.StartAnimation(CyviLin.Util.Animaton.AnimType.ConstantTime, 0, 255, BlinkingFrequency,
                                        () => {
                                            if (BlinkingActive) //reentrancy inside cycle
                                            {
                                                StartBlinking();
                                            }
                                            else
                                            {
                                                FadeOut();
                                            }
                                        });
                               });
        }

        void ResetBlinking()
        {
            animBlink.StopAnimation();
            BlinkingActive = true;
            Color32 color = Image.color;
            color.a = 255;
            Image.color = color;
        }
        void Update()
        {
            // Taking the status and resetting it to Unknown in one step makes each status apply
            // once, and a status a socket thread writes meanwhile waits for the next frame. Unknown
            // itself never reaches ChangeStatus from here.
            Status status = System.Threading.Interlocked.Exchange(ref Status, Status.Unknown); //will react only once
            if (status != Status.Unknown)
            {
                ChangeStatus(status);
            }
            if (animBlink.IsAnimating)
            {
                animBlink.SetTransparency(Image);
            }
        }
        /// <summary>
        /// After DisplayLength seconds, a blinking image finishes its current cycle and then fades
        /// out through the callback in StartBlinking. A steady image, as for Opened, fades out at
        /// once.
        /// </summary>
        IEnumerator StartTimer()
        {
            yield return new WaitForSeconds(DisplayLength);
            if (this.animBlink.IsAnimating)
            {
                BlinkingActive = false; //again no reentrancy if stopping action active
            }
            else
            {
                FadeOut();
            }
        }

        void FadeOut()
        {
            animBlink.StartAnimation(CyviLin.Util.Animaton.AnimType.ConstantTime, 255, 0, BlinkingFrequency); //no complation handler => no reentrancy
        }

    }
}
