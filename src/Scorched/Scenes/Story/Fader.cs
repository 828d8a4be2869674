/*
 * Sets the alpha of the Text and Image components on this object from its vertical position in the
 * camera view. The object is clear near the bottom edge, fades in across a band, is opaque in the
 * middle, and fades out across a band near the top. Start turns the two percentages into four
 * world-y limits, and Update tests the object's y against the lower band and its y minus its
 * height against the upper band.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Story
{
    public class Fader : MonoBehaviour
    {
        private float FadingInTop;
        private float FadingInBottom;
        private float FadingOutTop;
        private float FadingOutBottom;

        private Text[] Texts;
        private Image[] Images;

        //percent of the half of the screen
        public int OpaqueZone = 40;
        /// <summary>
        /// Each value is a percentage of the camera's orthographic size, per the comment above
        /// OpaqueZone.
        /// </summary>
        public int FadeZone = 15;

        private void Start()
        {
            // Only components on this same object are collected, not on its children.
            Texts = GetComponents<Text>();
            Images = GetComponents<Image>();

            SetTransparency(0);

            // With orthographic size 10, OpaqueZone 40 and FadeZone 15, opaqueValue is 4 and
            // fadeValue is 1.5. That gives a fade-in from -8.5 to -6 and a fade-out from 6 to 8.5.
            float opaqueValue = (OpaqueZone / 100.0F) * Camera.main.orthographicSize;
            float fadeValue = (FadeZone / 100.0F) * Camera.main.orthographicSize;

            FadingInTop = -Camera.main.orthographicSize + opaqueValue;
            FadingInBottom = -Camera.main.orthographicSize + fadeValue;
            FadingOutTop = Camera.main.orthographicSize - fadeValue;
            FadingOutBottom = Camera.main.orthographicSize - opaqueValue;
        }

        private void Update()
        {
            float p = transform.position.y;
            // py is the object's y lowered by its RectTransform height; the fade-out tests use it
            // in place of p.
            float py = (transform.position.y - ((RectTransform)transform).sizeDelta.y);

            // The tests use strict comparisons, so a value landing exactly on a limit matches none
            // of them and the previous frame's alpha stays.
            if (p < FadingInBottom)
                SetTransparency(byte.MinValue);

            // Halfway through the band, for example p = -7.25 with the numbers above, gives
            // Math.Round(127.5), which rounds to even and yields 128.
            if (p > FadingInBottom && p < FadingInTop)
                SetTransparency((byte)Math.Round(((p - FadingInBottom) / (FadingInTop - FadingInBottom)) * 255));

            if (p > FadingInTop && py < FadingOutBottom)
                SetTransparency(byte.MaxValue);

            // The same ramp inverted: halfway through the top band gives 255 - 128 = 127.
            if (py > FadingOutBottom && py < FadingOutTop)
                SetTransparency((byte)((byte.MaxValue) - Math.Round(((py - FadingOutBottom) / (FadingOutTop - FadingOutBottom)) * 255)));

            if (py > FadingOutTop)
                SetTransparency(byte.MinValue);
        }

        private void SetTransparency(byte value)
        {
            for (int i = 0; i < Texts.Length; i++)
            {
                // Alpha is written through Color32, so the byte 0–255 maps directly and the RGB
                // values are kept.
                Color32 c = Texts[i].color;
                c.a = value;
                Texts[i].color = c;
            }

            for (int i = 0; i < Images.Length; i++)
            {
                Color32 c = Images[i].color;
                c.a = value;
                Images[i].color = c;
            }
        }
    }
}
