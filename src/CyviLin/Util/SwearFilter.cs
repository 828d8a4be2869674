using System;
using System.Linq;
using UnityEngine;

namespace CyviLin.Util
{
    // Checks texts against a list of rude words, one a line, read from a Resources text file
    public class SwearFilter
    {
        private readonly string[] words;

        public SwearFilter(string resourcePath)
        {
            TextAsset list = Resources.Load<TextAsset>(resourcePath);
            words = list == null ? new string[0] :
                list.text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                         .Select(w => w.Trim().ToLowerInvariant()).Where(w => w.Length > 0).ToArray();
        }

        // True when the text contains a listed word, in any letter case
        public bool IsRude(string text)
        {
            string lower = text.ToLowerInvariant();
            return words.Any(w => lower.Contains(w));
        }
    }
}
