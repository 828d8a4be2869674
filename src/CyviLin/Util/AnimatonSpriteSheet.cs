/*
 * Plays a looping sprite animation: Awake loads every Sprite under SpritePath and hides the
 * object, Start shows it and sets Running, Stop does the reverse, and Update swaps frames on a
 * timer.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace CyviLin.Util {
    public class AnimatonSpriteSheet : MonoBehaviour {
        public string SpritePath;
        public bool Running;
        private Object[] sprites;
        private SpriteRenderer render;
        private int spriteIndex;
        private float animLastTime;
        /// <summary>
        /// Seconds between frames, so larger values animate slower; at 1 the frame changes about
        /// once per second.
        /// </summary>
        public float Speed = 1f;

        void Awake() {
            render = GetComponent<SpriteRenderer>();
            sprites = Resources.LoadAll(SpritePath, typeof (Sprite));

            this.gameObject.SetActive(false);
        }

        public void Start() {
            this.gameObject.SetActive(true);
            Running = true;
        }

        public void Stop() {
            Running = false;
            this.gameObject.SetActive(false);
        }

        void Update() {
            if (!Running) return;
            // Forces world rotation to zero on every running frame.
            transform.eulerAngles = Vector3.zero;
            if (Time.time - animLastTime > Speed) {
                animLastTime = Time.time;
                render.sprite = sprites[spriteIndex] as Sprite;
                spriteIndex++;
                // Wraps to the first frame; three sprites play 0, 1, 2, 0.
                if (spriteIndex == sprites.Length) {
                    spriteIndex = 0;
                }
            }

        }

    }
}
