/*
 * PickColor reads the pixel of HSVImage's sprite texture under the first touch, or under the mouse
 * when there is no touch, and logs both the coordinate and the colour.
 */
using UnityEngine;
using UnityEngine.UI;

using CyviLin.Util;
using Scorched.Core;
using Scorched.Core.Data;


namespace Scorched.UI
{
    public class ColorPicker : MonoBehaviour
    {
        public Image HSVImage;

        public void PickColor()
        {

            Texture2D tex = HSVImage.sprite.texture;
            Vector3 mousePos;

            if (Input.touchCount > 0)
            {
                mousePos = Input.GetTouch(0).position;
            }
            else
            {
                mousePos = Input.mousePosition;
            }

            Vector3 s = Camera.main.WorldToScreenPoint(this.transform.position);
            // The texture is treated as centered on this object at one texel per screen pixel. An
            // object at screen (400, 300) with a 256×256 texture puts the corner at (272, 172), so
            // a click at (300, 200) reads texel (28, 28).
            Vector3 v = new Vector3(s.x - tex.width / 2f, s.y - tex.height / 2f, 0);
            Vector2 pickCoordinate = mousePos - v;

            Debug.Log("CO: " + pickCoordinate);

            // The coordinates are truncated to whole texels before the lookup.
            Color c = tex.GetPixel((int)pickCoordinate.x, (int)pickCoordinate.y);
            Debug.Log("C: " + c);
        }
    }
}
