using UnityEngine;
using CyviLin.Util;

namespace CyviLin.UI

{    // A helper class to fit text meshes in the screen. Useful to contain long notes in Notepick
    /// <summary>
    /// Also runs in the editor, so the fitting is visible while editing.
    /// </summary>
    [ExecuteInEditMode]
    public class TextMeshFitter : MonoBehaviour
    {
        private TextMesh mesh;
        private float width;

        // Text area width
        public float textWidth = 100f;

        // The minimum character size to use before removing text
        public float minCharSize = 0.8f;

        // The ideal character size
        public float charSize = 1.2f;

        // The dynamic adjuster for the bounding point of the text
        public float meshDyna = 1.25f;

        // Initialize the mesh reference and calculate the mesh bounds
        private void Awake()
        {
            mesh = GetComponent<TextMesh>();
            // The 2% margin leaves room so that growing stops just before the full width.
            width = textWidth*0.98f;
        }

        // Loop over the text adjusting its character size until it fits properly
        private void Update()
        {
            // Don't bother if no mesh is available            
            if (mesh == null)
                return;

            // The loop is limited to 99 steps of 0.01 per frame. If fitting is not finished, it
            // carries on in the next frame.
            int i = 100;

            while (--i > 0)
            {
                float meshX = mesh.GetComponent<MeshRenderer>().bounds.extents.x*meshDyna;
                // Truncated to two decimals so that 0.01 steps can reach charSize exactly. Float
                // drift would otherwise skip past it.
                float size = MathUtil.Truncate(mesh.characterSize, 2);

                // Increase the character size until it touches the mesh
                if (width > meshX && !Mathf.Approximately(size, charSize))
                {
                    if (size < charSize)
                    {
                        mesh.characterSize += 0.01f;
                        continue;
                    }

                    // Or until it doesn't exceed the ideal size
                    if (size > charSize)
                    {
                        mesh.characterSize -= 0.01f;
                        continue;
                    }
                }

                // If it exceeds the mesh area
                if (meshX > textWidth)
                {
                    // Reduce the size of characters to fit the mesh area
                    if (size > minCharSize)
                    {
                        // Stops shrinking at minCharSize. Beyond that, the text itself is
                        // shortened.
                        mesh.characterSize -= 0.01f;
                    }
                    else
                    {
                        // If it still doesnt fit, help the game
                        ShortText();
                    }
                }
                else
                {
                    break;
                }
            }

            // Fewer than 10 steps left means the text did not settle within the step budget.
            if (i < 10)
                Debug.LogWarning("TextMeshFitter run out:"+i);
        }

        // Removes some text from the mesh
        private void ShortText()
        {
            // This is a crappy helper implementation
            var text = mesh.text;
            var begin = text;
            var end = string.Empty;
            var index = text.LastIndexOf(" ");

            if (index != -1)
            {
                // The last word is kept whole, and characters are cut from the middle of the rest.
                begin = text.Substring(0, index);
                end = text.Substring(index);
            }

            int mid = begin.Length/2;
            // Removes two characters before the midpoint. Example: "abcdefgh" gives mid 4, and
            // "ab"+"efgh" makes "abefgh". Text shorter than 4 characters loses what is before the
            // midpoint.
            begin = begin.Substring(0, Mathf.Max(mid-2, 0)) + begin.Substring(mid);

            mesh.text = begin + end;
        }
    }
}
