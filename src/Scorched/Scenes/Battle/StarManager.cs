/*
 * Draws a night-sky starfield into a runtime texture shown by this object's SpriteRenderer. When
 * no star definition is given, StartManager hides the object. Otherwise it calls Init to build a
 * texture twice the given width and one camera view high, scatters random pixels column by column,
 * and uploads them with Apply.
 */
using UnityEngine;

namespace Scorched.Scenes.Battle
{
    using CyviLin.Util;
    using Scorched.Core.Battle;

    public class StarManager : MonoBehaviour
    {
        private Texture2D texture;

        private void Init(int width)
        {
            // The cast happens before doubling, so an orthographicSize of 5.5 gives 5 * 2 = 10
            // pixels of height.
            var height = (int)Camera.main.orthographicSize * 2;
            
            // create texture
            this.texture = new Texture2D(width, height, TextureFormat.ARGB32, false)
            {
                filterMode = FilterMode.Point
            };

            // create sprite for texture
            this.GetComponent<SpriteRenderer>().sprite = Sprite.Create(this.texture, new Rect(0f, 0f, width, height), new Vector2(0, 0), 1);

            // place starmanager to the middle of the screen
            var newPosition = this.transform.localPosition;
            // Sprite.Create uses a bottom-left pivot and 1 pixel per unit. With that, x = -width /
            // 2 centres the texture horizontally, and y puts its bottom edge Dashboard.Height
            // above the bottom of the camera view.
            newPosition.x = -width / 2;
            newPosition.y = -(Camera.main.orthographicSize - Dashboard.Height);
            this.transform.localPosition = newPosition;
        }

        public void StartManager(StarDef def, int width)
        {
            // A null definition leaves the object inactive and creates no texture.
            if (def == null)
            {
                // if day or evening set starManager as inactive object
                this.gameObject.SetActive(false);
                return;
            }

            this.Init(width * 2);

            // clear the texture
            TextureUtil.Clear(this.texture);

            // prepare real drawings:
            UnityEngine.Color32 color = def.Color;
            int starPosition;
            // Stars go in every ColumnFrequency-th column, StarsPerColumn of them at random
            // heights. ColumnFrequency must be positive, or the loop never advances.
            for (var column = 0; column < this.texture.width; column += def.ColumnFrequency)
            {
                for (var star = 0; star < def.StarsPerColumn; star++)
                {
                    // Each star gets a random alpha of at least 64, and that alpha also sets its
                    // size through the thresholds below.
                    color.a = (byte)Rnd.Range(64, 255);
                    starPosition = Rnd.Range(0, this.texture.height);
                    this.texture.SetPixel(column, starPosition, color);
                    // Above BigStarThreshold the star becomes a five-pixel plus. Above
                    // VeryBigStarThreshold the four diagonals are added too, making a 3×3 block
                    // when both thresholds are exceeded.
                    if (color.a > def.BigStarThreshold)
                    {
                        this.texture.SetPixel(column + 1, starPosition, color);
                        this.texture.SetPixel(column, starPosition + 1, color);
                        this.texture.SetPixel(column, starPosition - 1, color);
                        this.texture.SetPixel(column - 1, starPosition, color);
                    }

                    if (color.a > def.VeryBigStarThreshold)
                    {
                        this.texture.SetPixel(column + 1, starPosition + 1, color);
                        this.texture.SetPixel(column + 1, starPosition - 1, color);
                        this.texture.SetPixel(column - 1, starPosition + 1, color);
                        this.texture.SetPixel(column - 1, starPosition - 1, color);
                    }
                }
            }

            // live drawing. take immediate action
            this.texture.Apply();
        }
    }
}
