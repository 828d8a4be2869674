/*
 * Title text with a drop shadow that can be hidden and then faded back in. Awake records both
 * texts' inspector alpha and Hide sets both to zero. FadeIn animates the main text from zero to
 * its recorded alpha, with the shadow bound to the same timing, and fires finished at the end.
 * Update applies both values while the main animation runs.
 */
namespace Scorched.Scenes.Battle
{
    using System;
    using CyviLin.Util;
    using Scorched.Core;
    using UnityEngine;
    using UnityEngine.UI;

    public class TextTitle : MonoBehaviour
    {
        public Text Main;
        public Text Shadow;

        private int origTsp;
        private int origTspShadow;

        private readonly AnimatonInt animMain = new AnimatonInt();
        private readonly AnimatonInt animShadow = new AnimatonInt();

        private void Awake()
        {
            // Alphas are stored as Color32 bytes (0–255), the same scale FadeIn animates in.
            this.origTsp = ((Color32)this.Main.color).a;
            this.origTspShadow = ((Color32)this.Shadow.color).a;
        }

        public void SetText(string text)
        {
            this.Main.text = text;
            this.Shadow.text = text;

            // adjust font size - phone / tablet
            if (Session.Instance.IsPhone)
            {
                // On phones the whole title is squashed horizontally and stretched vertically,
                // instead of changing font size.
                this.transform.localScale = new Vector3(0.8f, 1.1f, 1);
            }
        }

        public void Hide()
        {
            Color color = this.Main.color;
            color.a = 0;
            this.Main.color = color;

            color = this.Shadow.color;
            color.a = 0;
            this.Shadow.color = color;
        }

        public void FadeIn(float time, Action finished)
        {
            // do text fade in
            this.animMain.StartAnimation(Animaton.AnimType.ConstantTime, 0, this.origTsp, time, finished);

            // bind shadow to the main
            this.animShadow.BindAnimation(this.animMain, 0, this.origTspShadow);
        }

        private void Update()
        {
            // The shadow is bound to the main animation, so checking only the main one covers
            // both.
            if (this.animMain.IsAnimating)
            {
                this.animMain.SetTransparency(this.Main);
                this.animShadow.SetTransparency(this.Shadow);
            }
        }
    }
}
