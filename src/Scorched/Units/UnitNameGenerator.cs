/*
 * Picks distinct squad names at random from a fixed list, redrawing any name already taken.
 */
using UnityEngine;
using CyviLin.Util;

namespace Scorched.Units
{
    public class UnitNameGenerator
    {
        static string[] names = {
            "The Titans", "The Guardians", "The Shepherds", "The Final Flock", "The Awelnach",
            "The Zodor", "The Forsaken Army", "The Peace Corps", "The Last Division",
            "The Prime Platoon", "The Ahikra", "The Ebon Wings", "The Retired", "The Horde",
            "The Flaming Army", "The Broken Brigade", "The Death Division", "The Death Formation",
            "The Texamp", "The Doom Corps"
        };

        /// <summary>
        /// Returns count names with no repeats. count must not exceed the list's length, since once
        /// every name is used the redraw loop finds none free.
        /// </summary>
        public static string[] GetNames(int count)
        {
            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                int n;
                do
                {
                    n = Rnd.Range(0, names.Length);
                } while (CheckName(result, names[n]));
                result[i] = names[n];
            }
            return result;
        }

        /// <summary>
        /// Unfilled slots are still null, so scanning the whole array only matches names already
        /// chosen.
        /// </summary>
        private static bool CheckName(string[] result, string name)
        {
            for (int i = 0; i < result.Length; i++)
                if (result[i] == name)
                    return true;
            return false;
        }
    }
}
