/*
 * Turns pointer positions over a color-wheel image into colors by sampling its texture. Show
 * stores two callbacks and slides the form in; while dragging, each sampled color goes to the
 * first callback, and on selection it goes to the second. Awake must run before any sampling,
 * because it caches the rectangle and the texture-to-rect scale factors that GetColor uses.
 */
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core.Data;
using Scorched.Scenes;
using Scorched.Scenes.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    public class ColorPickerForm : Form
    {
        public Image PickerImage;
        public Texture2D PickerImageTexture;
        private System.Action<Color> Updater;
        private System.Action<Color> Saver;
        private RectTransform pickerRect;
        private float horModifier;
        private float verModifier;

        public ColorPickerForm() : base()
        {

        }

        /// <summary>
        /// If your picker image has any other sizes than what's on the screen, these formulas will do the calculations
        /// </summary>
        private void Awake()
        {
            pickerRect = (RectTransform)PickerImage.transform;
            // These are texels per local unit. A 512-pixel texture shown in a 256-unit rect gives
            // 2, so local x 100 samples texel 200.
            horModifier = PickerImageTexture.width / pickerRect.rect.width;
            verModifier = PickerImageTexture.height / pickerRect.rect.height;
        }

        public void Show(System.Action<Color> updater, System.Action<Color> saver)
        {
            Updater = updater;
            Saver = saver;
            CallIn();
            Events.ReportEvent("ColorPicker", "Open");
        }
        
        public void OnDrag()
        {
            var color = GetColor();
            // GetColor returns default(Color32) when the pointer cannot be mapped, so nothing is
            // passed on in that case.
            if (!color.Equals(default(Color32)))
            {
                Updater(color);
            }
        }

        public void OnSelected()
        {
            var color = GetColor();
            if (!color.Equals(default(Color32)))
            {
                Saver(color);
            }
        }

        private Color32 GetColor()
        {
            Vector2 localCursor;
            var pos = Input.mousePosition;
            // Converts the mouse position into the picker rect's local space, using the main
            // camera; false means the point could not be projected onto the rect's plane.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(pickerRect, pos, Camera.main, out localCursor))
                return default(Color32);
            var hor = localCursor.x * horModifier;
            var ver = localCursor.y * verModifier;
            return PickerImageTexture.GetPixel((int)hor, (int)ver);
        }
    }
}
