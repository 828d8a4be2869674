/*
 * Draws a progress bar as a row of copies of a template Bit image, with the number of copies
 * scaled from Percent against MaximumBits, and can optionally fade the template's alpha along with
 * it. Setting Percent or calling SetPercent rebuilds the row at once. In the editor, Update
 * rebuilds it every frame so changes show without entering play mode.
 */
using CyviLin.Util;
using Scorched.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.UI
{
    [ExecuteInEditMode]
    public class Progress : MonoBehaviour
    {
        public Image Bit;
        public int MaximumBits;
        public float Gap;
        [SerializeField]
        private float percent;
        public bool ShowBit = true;
        public bool Transparency = false;

        public float Percent
        {
            get { return percent; }
            set
            {
                percent = value;
                Calculate();
            }
        }

        private void Awake()
        {
            Bit.gameObject.SetActive(false);
            // Removes copies already under the object, such as ones created and saved while
            // editing.
            CleanBits();
        }

        private void Update()
        {
            if (!Application.isPlaying)
            {
                Bit.gameObject.SetActive(ShowBit);
                Calculate();
            }
        }

        private void Calculate()
        {
            if (Transparency)
            {
                var color = (Color32)Bit.color;
                // Maps 0% to alpha 255 and 100% to alpha 100, so the template becomes more
                // transparent as progress rises.
                color.a = (byte)CalculatePercentage(255, 100, percent);
                Bit.color = color;
            }

            PopulateBits(CalculatePercentage(0, MaximumBits, percent));
        }

        public void SetPercent(float minimum, float maximum, float value)
        {
            // For example, minimum 0, maximum 200 and value 50 give 25.
            Percent = ((value - minimum) / (maximum - minimum)) * 100f;
        }

        private void PopulateBits(int value)
        {
            CleanBits();
            var nextX = Bit.transform.localPosition.x;
            for (int i = 0; i < value; i++)
            {
                var go = Instantiate(Bit.gameObject);
                go.SetActive(true);
                go.name = "Bit_" + (i + 1);
                go.transform.SetParent(Bit.transform.parent);
                go.transform.localScale = Bit.transform.localScale;
                go.transform.eulerAngles = Bit.transform.eulerAngles;
                go.transform.localPosition = new Vector3(nextX, Bit.transform.localPosition.y, Bit.transform.localPosition.z);
                nextX += Gap;
            }
        }

        private void CleanBits()
        {
            var images = GetComponentsInChildren<Image>();
            for (var i = 0; i < images.Length; i++)
            {
                if (images[i] == Bit) continue;
                // Edit mode cannot use the deferred Destroy, so DestroyImmediate is used there
                // instead.
                if (Application.isPlaying) Destroy(images[i].gameObject);
                else DestroyImmediate(images[i].gameObject);
            }
        }

        private int CalculatePercentage(float min, float max, float percentage)
        {
            var result = (int)System.Math.Round(((max - min) / 100 * percentage) + min);
            // Rounding sends halves to even, so 2.5 bits gives 2. Any nonzero percentage yields at
            // least 1, so 3% of 10 bits (0.3) still shows one bit.
            return (percentage == 0 || result >= 1) ? result : 1;
        }
    }
}
