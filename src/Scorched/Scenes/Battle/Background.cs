/*
 * Builds a background sprite on the first draw and paints it from a level's background settings.
 * The texture is as tall as the config's maintained game area height and as wide as that height
 * times the main camera's aspect. Its pivot is the bottom-left corner, so the object is shifted
 * left by half the width and lifted to sit above the dashboard. Drawing either fills one color or
 * blends row by row between two colors.
 */
using System;
using CyviLin.Util;
using Scorched.Core.Battle;
using UnityEngine;

namespace Scorched.Scenes.Battle
{
    public class Background : MonoBehaviour
    {
        private Texture2D texture;

        private void Init()
        {
            var height = Config.MaintainedGameAreaHeight;
            // Width is truncated to an int; e.g. height 600 at aspect 1.5 gives 900.
            var width = (int) (height * Camera.main.aspect);

            var backgroundCollider = GetComponent<BoxCollider2D>();
            backgroundCollider.size = new Vector2(width, height);
            // Offset by half the size so the collider covers the sprite, whose pivot is its
            // bottom-left corner.
            backgroundCollider.offset = new Vector2(width / 2, height / 2);

            var position = transform.localPosition;
            position.x = -width / 2;
            // Raises the bottom edge from minus the orthographic size by Dashboard.Height in local
            // space.
            position.y = -(Camera.main.orthographicSize - Dashboard.Height);
            transform.localPosition = position;

            texture = new Texture2D(width, height, TextureFormat.RGBA32, false) {filterMode = FilterMode.Point};
            GetComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0f, 0f));
        }

        public void DrawBackground(Level level)
        {
            // The texture is made once, on the first draw, and later draws repaint the same
            // texture.
            if (texture == null)
                Init();

            switch (level.Background.Type)
            {
                case BackgroundType.Solid:
                    DrawSolid(level.Background.Color);
                    break;
                case BackgroundType.Gradient:
                    DrawGradient(level.Background.Begin, level.Background.End);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void DrawSolid(Color color)
        {
            TextureUtil.FillUp(texture, color);
            texture.Apply();
        }

        private void DrawGradient(Color top, Color bottom)
        {
            var topVector3 = new Vector3(top.r, top.g, top.b);
            var bottomVector3 = new Vector3(bottom.r, bottom.g, bottom.b);

            var colors = new Color[texture.width];

            for (var i = 0; i < texture.height; i++)
            {
                // Row 0 is the bottom, so part runs from 0 up to (height-1)/height and never quite
                // reaches the top color; e.g. height 4 gives 0, 0.25, 0.5, 0.75.
                var part = (float) i / texture.height;
                // Colors are blended as RGB vectors with a spherical rather than linear
                // interpolation, and alpha is left at 1.
                var v = Vector3.Slerp(bottomVector3, topVector3, part);
                colors.Populate(new Color(v.x, v.y, v.z));
                texture.SetPixels(0, i, texture.width, 1, colors);
            }

            texture.Apply();
        }
    }
}
